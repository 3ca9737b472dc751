/*
 * Hooks an event trigger from System.Windows.Interactivity to a bindable ICommand, so a view can
 * route an event into a view model without code-behind.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using System.Windows.Interactivity;


namespace ASDA_Safe.ViewModels
{
    public class EventCommandAction : TriggerAction<DependencyObject>
    {
        #region Public Properties
        public ICommand Command
        {
            get { return (ICommand)GetValue(CommandProperty); }
            set { SetValue(CommandProperty, value); }
        }
        #endregion

        #region Static Fields
        /// <summary>
        /// Registering the property as a dependency property lets XAML bind Command; the null
        /// metadata gives it no default value and no change callback.
        /// </summary>
        public static readonly DependencyProperty CommandProperty = DependencyProperty.Register("Command", typeof(ICommand), typeof(EventCommandAction), null);
        #endregion


        #region Protected Methods
        /// <summary>
        /// The trigger passes its argument here, which becomes the command parameter; nothing runs
        /// when no command is bound or CanExecute refuses.
        /// </summary>
        protected override void Invoke(object parameter)
        {
            if (Command != null && Command.CanExecute(parameter))
                Command.Execute(parameter);
        }
        #endregion
    }
}
