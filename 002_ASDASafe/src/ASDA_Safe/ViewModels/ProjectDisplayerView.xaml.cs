using System.Windows.Controls;

namespace ASDA_Safe.ViewModels
{
    /// <summary>
    /// Project pane of ProjectDisplayerViewModel (project tree and the device tabs).
    /// </summary>
    public partial class ProjectDisplayerView : UserControl
    {
        public ProjectDisplayerView()
        {
            // Builds the controls from the XAML; Caliburn.Micro binds them by their x:Name values.
            InitializeComponent();
        }
    }
}
