/*
 * Code-behind of the ParaEditBoxView user control; the constructor only loads the controls its
 * XAML declares.
 */
using System.Windows.Controls;

namespace ASDA_Safe.ViewModels
{
    /// <summary>
    /// ParaEditBoxView.xaml 的互動邏輯
    /// </summary>
    public partial class ParaEditBoxView : UserControl
    {
        public ParaEditBoxView()
        {
            InitializeComponent();
        }
    }
}
