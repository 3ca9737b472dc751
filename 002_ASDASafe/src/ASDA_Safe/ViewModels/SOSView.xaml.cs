using System.Windows.Controls;

namespace ASDA_Safe.ViewModels
{
    /// <summary>
    /// SOS page of SOSViewModel (enable, DI/DO assignment, parameters).
    /// </summary>
    public partial class SOSView : UserControl
    {
        public SOSView()
        {
            // Builds the controls from the XAML; Caliburn.Micro binds them to SOSViewModel.
            InitializeComponent();
        }
    }
}
