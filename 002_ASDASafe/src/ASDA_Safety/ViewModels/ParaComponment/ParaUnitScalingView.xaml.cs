/*
 * Code-behind of the ParaUnitScalingView user control; it adds no logic beyond loading the
 * controls its XAML declares.
 */
using System.Windows.Controls;

namespace ASDA_Safety.ViewModels.ParaComponment
{
    /// <summary>
    /// ParaUnitScalingView.xaml 的互動邏輯
    /// </summary>
    public partial class ParaUnitScalingView : UserControl
    {
        public ParaUnitScalingView()
        {
            InitializeComponent();
        }
    }
}
