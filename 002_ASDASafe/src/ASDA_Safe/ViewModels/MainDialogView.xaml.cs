using System.Windows;

namespace ASDA_Safe.ViewModels
{
    /// <summary>
    /// Main window of MainDialogViewModel (menu, tool bar, project pane and message pane).
    /// </summary>
    public partial class MainDialogView : Window
    {
        public MainDialogView()
        {
            // Builds the controls from the XAML; Caliburn.Micro binds them by their x:Name values.
            InitializeComponent();
        }
    }
}
