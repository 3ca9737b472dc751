using System.Windows.Controls;

namespace ASDA_Safe.ViewModels
{
    /// <summary>
    /// SSM page of SSMViewModel (enable, DI/DO assignment, parameters).
    /// </summary>
    public partial class SSMView : UserControl
    {
        public SSMView()
        {
            // Builds the controls from the XAML; Caliburn.Micro binds them to SSMViewModel.
            InitializeComponent();
        }
    }
}
