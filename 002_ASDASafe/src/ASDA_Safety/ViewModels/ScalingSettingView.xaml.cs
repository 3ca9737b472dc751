/*
 * Code-behind of the ScalingSettingView window; its constructor only applies the layout declared
 * in XAML.
 */
using System.Windows;

namespace ASDA_Safety.ViewModels
{
    /// <summary>
    /// ScalingSettingView.xaml 的互動邏輯
    /// </summary>
    public partial class ScalingSettingView : Window
    {
        public ScalingSettingView()
        {
            InitializeComponent();
        }
    }
}
