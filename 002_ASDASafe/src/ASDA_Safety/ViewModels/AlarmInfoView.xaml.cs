/*
 * Code-behind of the AlarmInfoView user control; InitializeComponent builds the controls declared
 * in its XAML.
 */
using System.Windows.Controls;

namespace ASDA_Safety.ViewModels
{
    /// <summary>
    /// AlarmInfoView.xaml 的互動邏輯
    /// </summary>
    public partial class AlarmInfoView : UserControl
    {
        public AlarmInfoView()
        {
            InitializeComponent();
        }
    }
}
