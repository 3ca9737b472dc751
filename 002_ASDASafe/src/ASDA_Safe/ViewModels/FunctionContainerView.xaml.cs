using System.Windows.Controls;

namespace ASDA_Safe.ViewModels
{
    /// <summary>
    /// Page tabs of one device (FunctionContainerViewModel) and the unit calculator side panel.
    /// </summary>
    public partial class FunctionContainerView : UserControl
    {
        public FunctionContainerView()
        {
            // Builds the controls from the XAML; Caliburn.Micro binds them by their x:Name values.
            InitializeComponent();
        }
    }
}
