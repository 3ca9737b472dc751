using System.Windows;

namespace ASDA_Safe.ViewModels
{
    /// <summary>
    /// Password setting dialog of PasswordSettingViewModel.
    /// </summary>
    public partial class PasswordSettingView : Window
    {
        public PasswordSettingView()
        {
            // Builds the controls from the XAML; Caliburn.Micro binds them by their x:Name values.
            InitializeComponent();
        }
    }
}
