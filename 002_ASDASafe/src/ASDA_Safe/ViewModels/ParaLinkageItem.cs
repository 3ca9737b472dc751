/*
 * Exposes the wrapped parameter item's alias name and word color for binding, falling back to an
 * empty string and black while no item is attached.
 */
using Caliburn.Micro;
using System.Windows;
using System.Windows.Media;

namespace ASDA_Safe.ViewModels
{
    public class ParaLinkageItem : Screen
    {
        public ParaItemBase pParaItemBase;

        public string ItemAliasName
        {
            get
            {
                return (pParaItemBase != null) ? pParaItemBase.ParaAliasName : string.Empty;
            }
        }

        public Brush ItemColor
        {
            get
            {
                return (pParaItemBase != null) ? pParaItemBase.WordColor : Brushes.Black;
            }
        }
    }
}
