/*
 * Represents one radio-button option for binding: its label is looked up in application resources
 * by group name and index, falling back to a locally set string, and only WordColor raises change
 * notifications.
 */
using System.ComponentModel;
using System.Linq.Expressions;
using System.Windows;
using System.Windows.Media;

namespace ASDA_Safe.ViewModels
{
    public class RadioItem : INotifyPropertyChanged
    {
        private string defaultItenStr = string.Empty;
        public Brush _wordColor = Brushes.Gray;

        public string GroupName { get; set; }

        public int index { get; set; }
        public long itemVal { get; set; }
        public bool IsChecked { get; set; }

        public string ItemName
        {
            get
            {
                // For GroupName "Mode" and index 2 the key is "rdoMode_2".
                var vKeyStr = "rdo" + GroupName + "_" + index;
                if (Application.Current.Resources[vKeyStr] == null)
                {
                    return defaultItenStr;
                }
                return (string)Application.Current.Resources[vKeyStr];
            }
            // Only stores the fallback; a matching resource still takes precedence, and no
            // notification is raised.
            set { defaultItenStr = value; }
        }

        public Brush WordColor
        {
            get { return _wordColor; }
            set
            {
                _wordColor = value;
                OnPropertyChanged(() => WordColor);
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public void OnPropertyChanged<T>(Expression<System.Func<T>> propertyName)
        {
            if (PropertyChanged != null)
            {
                // Only a member access such as () => WordColor yields a name; any other lambda
                // body raises nothing.
                var memberExpression = propertyName.Body as MemberExpression;
                if (memberExpression != null)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs(memberExpression.Member.Name));
                }
            }
        }
    }
}
