// Stand-in for System.Windows.Interactivity (the Blend behaviours library for WPF): TriggerAction and
// TriggerAction<T>, what a trigger does when it fires (the base of EventCommandAction).
namespace System.Windows.Interactivity
{
    /// <summary>
    /// An action run by a trigger; attached to the trigger's element.
    /// </summary>
    public abstract class TriggerAction : AttachedObject
    {
        internal TriggerAction()
        {
        }

        internal void CallInvoke(object parameter)
        {
            Invoke(parameter);
        }

        /// <summary>
        /// Runs the action; parameter is what the trigger passes (EventTrigger: the event args).
        /// </summary>
        protected abstract void Invoke(object parameter);
    }

    /// <summary>
    /// A trigger action for elements of type T.
    /// </summary>
    public abstract class TriggerAction<T> : TriggerAction where T : DependencyObject
    {
        protected TriggerAction()
        {
        }

        internal override Type AssociatedType
        {
            get { return typeof(T); }
        }
    }
}
