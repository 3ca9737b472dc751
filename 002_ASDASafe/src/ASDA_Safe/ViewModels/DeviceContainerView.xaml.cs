using System.Windows.Controls;

namespace ASDA_Safe.ViewModels
{
    /// <summary>
    /// Device tabs of DeviceContainerViewModel; each tab shows the device's FunctionContainerViewModel.
    /// </summary>
    public partial class DeviceContainerView : UserControl
    {
        public DeviceContainerView()
        {
            // Builds the controls from the XAML; Caliburn.Micro binds them by their x:Name values.
            InitializeComponent();
        }
    }
}
