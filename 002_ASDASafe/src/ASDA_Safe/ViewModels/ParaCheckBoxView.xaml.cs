/*
 * Code-behind of the ParaCheckBoxView user control; InitializeComponent builds the controls
 * declared in its XAML.
 */
using System.Windows.Controls;

namespace ASDA_Safe.ViewModels
{
    /// <summary>
    /// ParaCheckBoxView.xaml 的互動邏輯
    /// </summary>
    public partial class ParaCheckBoxView : UserControl
    {
        public ParaCheckBoxView()
        {
            InitializeComponent();
        }
    }
}
