/*
 * Code-behind of the ParaRadioView user control; InitializeComponent loads the controls its XAML
 * declares.
 */
using System.Windows.Controls;

namespace ASDA_Safe.ViewModels
{
    /// <summary>
    /// ParaRadioView.xaml 的互動邏輯
    /// </summary>
    public partial class ParaRadioView : UserControl
    {
        public ParaRadioView()
        {
            InitializeComponent();
        }
    }
}
