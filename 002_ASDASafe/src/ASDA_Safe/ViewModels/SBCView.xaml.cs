using System.Windows.Controls;

namespace ASDA_Safe.ViewModels
{
    /// <summary>
    /// SBC page of SBCViewModel (enable, DI/DO assignment, parameter).
    /// </summary>
    public partial class SBCView : UserControl
    {
        public SBCView()
        {
            // Builds the controls from the XAML; Caliburn.Micro binds them to SBCViewModel.
            InitializeComponent();
        }
    }
}
