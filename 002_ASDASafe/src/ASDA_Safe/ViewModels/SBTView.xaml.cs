using System.Windows.Controls;

namespace ASDA_Safe.ViewModels
{
    /// <summary>
    /// SBT page of SBTViewModel (enable, DI/DO assignment, parameters, jump to SOS).
    /// </summary>
    public partial class SBTView : UserControl
    {
        public SBTView()
        {
            // Builds the controls from the XAML; Caliburn.Micro binds them to SBTViewModel.
            InitializeComponent();
        }
    }
}
