using System.Windows.Controls;

namespace ASDA_Safe.ViewModels
{
    /// <summary>
    /// SLS page of SLSRViewModel (enable, two tabs with DI/DO assignment, monitoring type and parameters).
    /// </summary>
    public partial class SLSRView : UserControl
    {
        public SLSRView()
        {
            // Builds the controls from the XAML; Caliburn.Micro binds them to SLSRViewModel.
            InitializeComponent();
        }
    }
}
