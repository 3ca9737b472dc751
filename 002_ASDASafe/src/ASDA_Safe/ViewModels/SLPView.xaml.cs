using System.Windows.Controls;

namespace ASDA_Safe.ViewModels
{
    /// <summary>
    /// SLP page of SLPViewModel (enable, SLP and home sensor DI/DO assignments, parameters).
    /// </summary>
    public partial class SLPView : UserControl
    {
        public SLPView()
        {
            // Builds the controls from the XAML; Caliburn.Micro binds them to SLPViewModel.
            InitializeComponent();
        }
    }
}
