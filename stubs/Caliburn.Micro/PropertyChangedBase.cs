// Stand-in for Caliburn.Micro 3 (WPF MVVM framework): PropertyChangedBase, the change-notifying base
// of every screen. Written from the application's calls; the package itself is not available.
using System;
using System.ComponentModel;
using System.Linq.Expressions;

namespace Caliburn.Micro
{
    /// <summary>
    /// Base class that raises INotifyPropertyChanged for a property named by a lambda.
    /// </summary>
    public class PropertyChangedBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises PropertyChanged for the property the lambda reads, e.g. () => Name.
        /// Bindings pick the change up from any thread.
        /// </summary>
        public void NotifyOfPropertyChange<TProperty>(Expression<Func<TProperty>> property)
        {
            Expression body = property.Body;
            UnaryExpression conversion = body as UnaryExpression;
            if (conversion != null)
            {
                body = conversion.Operand;
            }
            MemberExpression member = body as MemberExpression;
            if (member == null)
            {
                throw new ArgumentException("The expression must read a property, e.g. () => Name.", "property");
            }
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(member.Member.Name));
            }
        }
    }
}
