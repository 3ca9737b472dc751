/*
 * Code-behind of the ParaMonitorView user control; the constructor only loads its XAML-declared
 * controls.
 */
using System.Windows.Controls;

namespace ASDA_Safe.ViewModels
{
    /// <summary>
    /// ParaMonitorView.xaml 的互動邏輯
    /// </summary>
    public partial class ParaMonitorView : UserControl
    {
        public ParaMonitorView()
        {
            InitializeComponent();
        }
    }
}
