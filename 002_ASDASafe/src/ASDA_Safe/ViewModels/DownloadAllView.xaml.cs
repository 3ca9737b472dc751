/*
 * Code-behind of the DownloadAllView window; the constructor only applies the layout declared in
 * XAML.
 */
using System.Windows;

namespace ASDA_Safe.ViewModels
{
    /// <summary>
    /// DownloadAllView.xaml 的互動邏輯
    /// </summary>
    public partial class DownloadAllView : Window
    {
        public DownloadAllView()
        {
            InitializeComponent();
        }
    }
}
