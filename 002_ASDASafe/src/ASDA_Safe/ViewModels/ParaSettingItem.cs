/*
 * Holds per-item UI state for a parameter setting: a bindable visibility list, a model visibility
 * that starts collapsed, a settings object and a focus image.
 */
using ValvoRix;
using ValvoRix.Models;
using Caliburn.Micro;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using System.Resources;


namespace ASDA_Safe.ViewModels
{
    public class ParaSettingItem
    {
        public BindableCollection<Visibility> TabImgParaFocusList { get; set; } = new BindableCollection<Visibility>();//main image exclue error block
        public Visibility ModelVis = Visibility.Collapsed;
        public ParaItemBase UISetting;
        public Image FocusImg;
    }

   
}
