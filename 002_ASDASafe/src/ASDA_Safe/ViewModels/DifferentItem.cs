/*
 * DifferentItem is a bindable row that pairs a title with two text values, one for A and one for
 * B. Each setter stores its value and raises PropertyChanged with the property's name.
 */
using Caliburn.Micro;
using ASDA_Safety;
using ValvoRix;
using System;
using System.ComponentModel;
using System.Linq.Expressions;
using BindableCollection = Caliburn.Micro.BindableCollection<ASDA_Safe.ViewModels.DifferentItem>;
using System.Windows;
using System.Windows.Controls;
using ASDA_Safety.ViewModels;
using System.Windows.Threading;
using ValvoRix.Models;

namespace ASDA_Safe.ViewModels
{
    public class DifferentItem : INotifyPropertyChanged
    {
        /// <summary>
        /// Parameterless, so rows can be built with object initializers.
        /// </summary>
        public DifferentItem()
        {
        }

        #region Properties

        private string _itemTitle;
        private string _diff_Info_A;
        private string _diff_Info_B;

        public string ItemTitle
        {
            get
            {
                return this._itemTitle;
            }
            set
            {
                this._itemTitle = value;
                OnPropertyChanged(() => ItemTitle);
            }
        }

        public string DiffInfoA
        {
            get
            {
                return this._diff_Info_A;
            }
            set
            {
                this._diff_Info_A = value;
                OnPropertyChanged(() => DiffInfoA);
            }
        }

        public string DiffInfoB
        {
            get
            {
                return this._diff_Info_B;
            }
            set
            {
                this._diff_Info_B = value;
                OnPropertyChanged(() => DiffInfoB);
            }
        }

        #endregion

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Takes the name from a lambda such as () =&gt; DiffInfoA. Nothing is raised when there
        /// are no subscribers or when the body is not a member access.
        /// </summary>
        public void OnPropertyChanged<T>(Expression<Func<T>> propertyName)
        {
            if (this.PropertyChanged != null)
            {
                MemberExpression memberExpression = propertyName.Body as MemberExpression;
                if (memberExpression != null)
                    this.PropertyChanged.Invoke(this, new PropertyChangedEventArgs(memberExpression.Member.Name));
            }
        }
    }

}
