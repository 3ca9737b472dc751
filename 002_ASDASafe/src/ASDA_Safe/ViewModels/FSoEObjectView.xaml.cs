/*
 * Code-behind of the FSoEObjectView user control; InitializeComponent loads the controls its XAML
 * declares.
 */
using System.Windows.Controls;

namespace ASDA_Safe.ViewModels
{
    /// <summary>
    /// FSoEObjectView.xaml 的互動邏輯
    /// </summary>
    public partial class FSoEObjectView : UserControl
    {
        public FSoEObjectView()
        {
            InitializeComponent();
        }
    }
}
