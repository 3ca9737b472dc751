/*
 * Holds a reason text and a handling text, and raises PropertyChanged with the property's name
 * whenever either is set.
 */
using System.ComponentModel;
using System.Linq.Expressions;

namespace ASDA_Safety.ViewModels
{
    public class TroubleShootingItem : INotifyPropertyChanged
    {
        private string _reasonStr;
        public string ReasonStr
        {
            get
            {
                return _reasonStr;
            }
            set
            {
                // A change is raised even when the new value equals the old one.
                _reasonStr = value;
                OnPropertyChanged(() => ReasonStr);
            }
        }

        private string _handleStr;
        public string HandleStr
        {
            get
            {
                return _handleStr;
            }
            set
            {
                _handleStr = value;
                OnPropertyChanged(() => HandleStr);
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Takes the property name from the lambda body, so () =&gt; ReasonStr raises "ReasonStr";
        /// a body that is not a member access raises nothing.
        /// </summary>
        public void OnPropertyChanged<T>(Expression<System.Func<T>> propertyName)
        {
            if (PropertyChanged != null)
            {
                if (propertyName.Body is MemberExpression memberExpression)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs(memberExpression.Member.Name));
                }
            }
        }
    }
}
