using System.Windows;

namespace ASDA_Safe.ViewModels
{
    /// <summary>
    /// Login dialog of LogInViewModel.
    /// </summary>
    public partial class LogInView : Window
    {
        public LogInView()
        {
            // Builds the controls from the XAML; Caliburn.Micro binds them by their x:Name values.
            InitializeComponent();
        }
    }
}
