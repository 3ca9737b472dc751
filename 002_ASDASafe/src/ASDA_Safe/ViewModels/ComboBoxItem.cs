/*
 * Bindable item carrying a display name, a numeric ID, a visibility and an enabled flag. Each set
 * of Name, Visible or IsEnable raises PropertyChanged, even when the value is unchanged, so bound
 * controls refresh; ID changes raise nothing.
 */
using System;
using System.Linq.Expressions;
using System.Windows;
using System.ComponentModel;

namespace ASDA_Safe.ViewModels
{
    public class ComboBoxItem : INotifyPropertyChanged
    {
        private string _name;
        public string Name
        {
            get { return _name; }
            set
            {
                _name = value;
                OnPropertyChanged(() => Name);
            }
        }
        public ushort ID { get; set; }
        private Visibility _visible;
        public Visibility Visible
        {
            get { return _visible; }
            set
            {
                _visible = value;
                OnPropertyChanged(() => Visible);
            }
        }
        /// <summary>
        /// Starts true, so a new item is enabled until set otherwise.
        /// </summary>
        private bool _isEnable = true;
        public bool IsEnable
        {
            get { return _isEnable; }
            set
            {
                _isEnable = value;
                OnPropertyChanged(() => IsEnable);
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Takes a lambda such as () =&gt; Name and reports the accessed member's name, so the
        /// string follows renames. A lambda whose body is not a member access raises nothing.
        /// </summary>
        public void OnPropertyChanged<T>(Expression<Func<T>> propertyName)
        {
            PropertyChangedEventHandler handler = this.PropertyChanged;
            if (handler != null)
            {
                System.Linq.Expressions.MemberExpression body = propertyName.Body as System.Linq.Expressions.MemberExpression;
                if (body != null)
                {
                    handler(this, new System.ComponentModel.PropertyChangedEventArgs(body.Member.Name));
                }
            }
        }
    }
}
