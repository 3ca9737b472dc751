/*
 * WPF window code-behind that only loads its XAML markup, beside an internal two-value enum.
 */
using System.Windows;

namespace ASDA_Safe.ViewModels
{
    internal enum ALARM_TAB
    {
        CURRENT_ALARM = 0,
        /// <summary>
        /// Implicitly numbered 1.
        /// </summary>
        ALARM_HISTORY
    }

    /// <summary>
    /// AlarmView.xaml 的互動邏輯
    /// </summary>
    public partial class AlarmView : Window
    {
        public AlarmView()
        {
            InitializeComponent();
        }
    }
}
