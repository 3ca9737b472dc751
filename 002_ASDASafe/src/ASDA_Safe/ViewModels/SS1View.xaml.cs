using System.Windows.Controls;

namespace ASDA_Safe.ViewModels
{
    /// <summary>
    /// SS1 page of SS1ViewModel (enable, DI/DO assignment, monitoring type, stop and SBC options, two parameter pages).
    /// </summary>
    public partial class SS1View : UserControl
    {
        public SS1View()
        {
            // Builds the controls from the XAML; Caliburn.Micro binds them to SS1ViewModel.
            InitializeComponent();
        }
    }
}
