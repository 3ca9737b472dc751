using System.Windows;

namespace ASDA_Safe.ViewModels
{
    /// <summary>
    /// Communication setting dialog of CommViewModel (IP, port, station, connect and disconnect).
    /// </summary>
    public partial class CommView : Window
    {
        public CommView()
        {
            // Builds the controls from the XAML; Caliburn.Micro binds them by their x:Name values.
            InitializeComponent();
        }
    }
}
