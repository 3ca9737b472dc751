using System.Windows;

namespace ASDA_Safe.ViewModels
{
    /// <summary>
    /// Splash window of SplashViewModel, shown while the main window starts.
    /// </summary>
    public partial class SplashView : Window
    {
        public SplashView()
        {
            // Builds the controls from the XAML; Caliburn.Micro binds them by their x:Name values.
            InitializeComponent();
        }
    }
}
