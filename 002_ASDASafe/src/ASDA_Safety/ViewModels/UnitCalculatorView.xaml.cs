/*
 * Code-behind of the UnitCalculatorView user control; it has no logic beyond loading the controls
 * its XAML declares.
 */
using System.Windows.Controls;

namespace ASDA_Safety.ViewModels
{
    /// <summary>
    /// UnitCalculatorView.xaml 的互動邏輯
    /// </summary>
    public partial class UnitCalculatorView : UserControl
    {
        public UnitCalculatorView()
        {
            InitializeComponent();
        }
    }
}
