using System.Windows.Controls;

namespace ASDA_Safe.ViewModels
{
    /// <summary>
    /// SDI page of SDIViewModel (enable, two DI/DO assignments, parameters).
    /// </summary>
    public partial class SDIView : UserControl
    {
        public SDIView()
        {
            // Builds the controls from the XAML; Caliburn.Micro binds them to SDIViewModel.
            InitializeComponent();
        }
    }
}
