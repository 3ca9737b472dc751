using System.Windows.Controls;

namespace ASDA_Safe.ViewModels
{
    /// <summary>
    /// STO page of STOViewModel (enable, DI/DO assignment, restart and brake options, parameters).
    /// </summary>
    public partial class STOView : UserControl
    {
        public STOView()
        {
            // Builds the controls from the XAML; Caliburn.Micro binds them to STOViewModel.
            InitializeComponent();
        }
    }
}
