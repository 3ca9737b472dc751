/*
 * Code-behind of the DeviceOverviewView user control; it has no logic beyond loading its XAML
 * layout.
 */
using System.Windows.Controls;

namespace ASDA_Safe.ViewModels
{
    /// <summary>
    /// DeviceOverviewView.xaml 的互動邏輯
    /// </summary>
    public partial class DeviceOverviewView : UserControl
    {
        public DeviceOverviewView()
        {
            InitializeComponent();
        }
    }
}
