using System.Windows.Controls;

namespace ASDA_Safe.ViewModels
{
    /// <summary>
    /// SLS page of SLSViewModel (enable, two tabs with DI/DO assignment and parameters).
    /// </summary>
    public partial class SLSView : UserControl
    {
        public SLSView()
        {
            // Builds the controls from the XAML; Caliburn.Micro binds them to SLSViewModel.
            InitializeComponent();
        }
    }
}
