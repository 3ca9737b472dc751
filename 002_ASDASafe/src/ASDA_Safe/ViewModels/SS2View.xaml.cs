using System.Windows.Controls;

namespace ASDA_Safe.ViewModels
{
    /// <summary>
    /// SS2 page of SS2ViewModel (enable, DI/DO assignment, monitoring type, restart, stop and error reaction, two parameter pages, jump to SOS).
    /// </summary>
    public partial class SS2View : UserControl
    {
        public SS2View()
        {
            // Builds the controls from the XAML; Caliburn.Micro binds them to SS2ViewModel.
            InitializeComponent();
        }
    }
}
