/*
 * Code-behind of the UnitView user control; the constructor only loads its XAML-declared controls.
 */
using System.Windows.Controls;

namespace ASDA_Safe.ViewModels
{
    /// <summary>
    /// UnitView.xaml 的互動邏輯
    /// </summary>
    public partial class UnitView : UserControl
    {
        public UnitView()
        {
            InitializeComponent();
        }
    }
}
