/*
 * Code-behind for a WPF window whose constructor only loads its markup-defined layout through
 * InitializeComponent.
 */
using System.Windows;
using System.Windows.Controls;
using Caliburn.Micro;

namespace ASDA_Safe.ViewModels
{
    /// <summary>
    /// AddDeviceView.xaml 的互動邏輯
    /// </summary>
    /// 
    public partial class AddDeviceView : Window
    {
        public AddDeviceView()
        {
            InitializeComponent();
        }
    } 
}
