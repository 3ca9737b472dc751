/*
 * Code-behind of the ReportView window; the constructor only applies its XAML-declared layout.
 */
using System.Windows;

namespace ASDA_Safety.ViewModels
{
    /// <summary>
    /// ReportView.xaml 的互動邏輯
    /// </summary>
    public partial class ReportView : Window
    {
        public ReportView()
        {
            InitializeComponent();
        }
    }
}
