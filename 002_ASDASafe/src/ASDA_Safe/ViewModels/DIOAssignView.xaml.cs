/*
 * Code-behind of the DIOAssignView user control; InitializeComponent loads the controls declared
 * in its XAML.
 */
using System.Windows.Controls;

namespace ASDA_Safe.ViewModels
{
    /// <summary>
    /// DIOAssignView.xaml 的互動邏輯
    /// </summary>
    public partial class DIOAssignView : UserControl
    {
        public DIOAssignView()
        {
            InitializeComponent();
        }
    }
}
