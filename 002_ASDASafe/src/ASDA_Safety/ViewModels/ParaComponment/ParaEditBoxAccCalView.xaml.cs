/*
 * Code-behind of the ParaEditBoxAccCalView user control; it adds no logic beyond loading the
 * controls its XAML declares.
 */
using System.Windows.Controls;

namespace ASDA_Safety.ViewModels.ParaComponment
{
    /// <summary>
    /// ParaEditBoxAccCalView.xaml 的互動邏輯
    /// </summary>
    public partial class ParaEditBoxAccCalView : UserControl
    {
        public ParaEditBoxAccCalView()
        {
            InitializeComponent();
        }
    }
}
