using System.Windows;

namespace ASDA_Safe.ViewModels
{
    /// <summary>
    /// About window of AboutViewModel (application title and version).
    /// </summary>
    public partial class AboutView : Window
    {
        public AboutView()
        {
            // Builds the controls from the XAML; Caliburn.Micro binds them by their x:Name values.
            InitializeComponent();
        }
    }
}
