using System.Windows.Controls;

namespace ASDA_Safe.ViewModels
{
    /// <summary>
    /// SMS page of SMSViewModel (enable, DI/DO assignment, parameters).
    /// </summary>
    public partial class SMSView : UserControl
    {
        public SMSView()
        {
            // Builds the controls from the XAML; Caliburn.Micro binds them to SMSViewModel.
            InitializeComponent();
        }
    }
}
