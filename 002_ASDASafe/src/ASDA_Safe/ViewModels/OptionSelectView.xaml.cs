/*
 * Code-behind of the OptionSelectView window; its constructor only applies the layout declared in
 * XAML.
 */
using System.Windows;

namespace ASDA_Safe.ViewModels
{
    /// <summary>
    /// OptionSelectView.xaml 的互動邏輯
    /// </summary>
    public partial class OptionSelectView : Window
    {
        public OptionSelectView()
        {
            InitializeComponent();
        }
    }
}
