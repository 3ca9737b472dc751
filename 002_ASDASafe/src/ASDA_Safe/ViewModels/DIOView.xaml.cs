/*
 * Code-behind of the DIOView user control; the constructor only loads its XAML-declared controls.
 */
using System.Windows.Controls;

namespace ASDA_Safe.ViewModels
{
    /// <summary>
    /// DIOView.xaml 的互動邏輯
    /// </summary>
    public partial class DIOView : UserControl
    {
        public DIOView()
        {
            InitializeComponent();
        }
    }
}
