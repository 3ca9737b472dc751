using System.Windows;

namespace ASDA_Safe.ViewModels
{
    /// <summary>
    /// Project password dialog of PasswordConfirmViewModel.
    /// </summary>
    public partial class PasswordConfirmView : Window
    {
        public PasswordConfirmView()
        {
            // Builds the controls from the XAML; Caliburn.Micro binds them by their x:Name values.
            InitializeComponent();
        }
    }
}
