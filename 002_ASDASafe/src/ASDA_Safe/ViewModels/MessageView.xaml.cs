using System.Windows.Controls;

namespace ASDA_Safe.ViewModels
{
    /// <summary>
    /// Message pane of MessageViewModel (the log text of the main window).
    /// </summary>
    public partial class MessageView : UserControl
    {
        public MessageView()
        {
            // Builds the controls from the XAML; Caliburn.Micro binds them by their x:Name values.
            InitializeComponent();
        }
    }
}
