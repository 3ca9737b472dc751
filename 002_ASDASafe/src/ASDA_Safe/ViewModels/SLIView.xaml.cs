using System.Windows.Controls;

namespace ASDA_Safe.ViewModels
{
    /// <summary>
    /// SLI page of SLIViewModel (enable, DI/DO assignment, parameters).
    /// </summary>
    public partial class SLIView : UserControl
    {
        public SLIView()
        {
            // Builds the controls from the XAML; Caliburn.Micro binds them to SLIViewModel.
            InitializeComponent();
        }
    }
}
