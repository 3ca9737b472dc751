/*
 * Code-behind of the ParaErrorReactionView user control; it has no logic beyond loading its XAML
 * layout.
 */
using System.Windows.Controls;

namespace ASDA_Safe.ViewModels
{
    /// <summary>
    /// ParaErrorReactionView.xaml 的互動邏輯
    /// </summary>
    public partial class ParaErrorReactionView : UserControl
    {
        public ParaErrorReactionView()
        {
            InitializeComponent();
        }
    }
}
