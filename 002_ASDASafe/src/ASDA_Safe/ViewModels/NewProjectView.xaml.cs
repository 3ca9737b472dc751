using System.Windows;

namespace ASDA_Safe.ViewModels
{
    /// <summary>
    /// Project name and password dialog of NewProjectViewModel.
    /// </summary>
    public partial class NewProjectView : Window
    {
        public NewProjectView()
        {
            // Builds the controls from the XAML; Caliburn.Micro binds them by their x:Name values.
            InitializeComponent();
        }
    }
}
