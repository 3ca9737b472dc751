/*
 * Code-behind of the CompareResultView window; its constructor only applies the layout declared in
 * XAML.
 */
using System.Windows;

namespace ASDA_Safe.ViewModels
{
    /// <summary>
    /// CompareResultView.xaml 的互動邏輯
    /// </summary>
    public partial class CompareResultView : Window
    {
        public CompareResultView()
        {
            InitializeComponent();
        }
    }
}
