/*
 * Code-behind of the ParaListView user control; InitializeComponent builds the controls declared
 * in its XAML.
 */
using System.Windows.Controls;

namespace ASDA_Safe.ViewModels
{
    /// <summary>
    /// ParaListView.xaml 的互動邏輯
    /// </summary>
    public partial class ParaListView : UserControl
    {
        public ParaListView()
        {
            InitializeComponent();
        }
    }
}
