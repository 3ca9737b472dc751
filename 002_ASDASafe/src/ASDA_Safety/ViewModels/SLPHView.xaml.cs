using System.Windows.Controls;

namespace ASDA_Safety.ViewModels
{
    /// <summary>
    /// SLP page of SLPHViewModel (enable, homing method, safe home position, SLPH and home sensor DI/DO assignments, parameters).
    /// </summary>
    public partial class SLPHView : UserControl
    {
        public SLPHView()
        {
            // Builds the controls from the XAML; Caliburn.Micro binds them to SLPHViewModel.
            InitializeComponent();
        }
    }
}
