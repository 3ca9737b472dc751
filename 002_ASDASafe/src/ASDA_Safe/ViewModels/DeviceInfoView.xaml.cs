/*
 * Code-behind of the DeviceInfoView user control; InitializeComponent builds the controls declared
 * in its XAML.
 */
using System.Windows.Controls;

namespace ASDA_Safe.ViewModels
{
    /// <summary>
    /// DeviceInfoView.xaml 的互動邏輯
    /// </summary>
    public partial class DeviceInfoView : UserControl
    {
        public DeviceInfoView()
        {
            InitializeComponent();
        }
    }
}
