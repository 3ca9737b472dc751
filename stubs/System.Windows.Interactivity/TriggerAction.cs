// Stand-in for System.Windows.Interactivity (the Blend behaviours library for WPF): TriggerAction and
// TriggerAction<T>, what a trigger does when it fires (the base of EventCommandAction).
namespace System.Windows.Interactivity
{
    /// <summary>
    /// An action run by a trigger; attached to the trigger's element. A Freezable, so that it takes
    /// the element's DataContext for bindings on its dependency properties.
    /// </summary>
    public abstract class TriggerAction : Freezable, IAttachable
    {
        private DependencyObject associatedObject;

        internal TriggerAction()
        {
        }

        internal virtual Type AssociatedType
        {
            get { return typeof(DependencyObject); }
        }

        void IAttachable.Attach(DependencyObject obj)
        {
            Attachment.Check(this, associatedObject, obj, AssociatedType);
            associatedObject = obj;
        }

        void IAttachable.Detach()
        {
            associatedObject = null;
        }

        internal void CallInvoke(object parameter)
        {
            Invoke(parameter);
        }

        /// <summary>
        /// Runs the action; parameter is what the trigger passes (EventTrigger: the event args).
        /// </summary>
        protected abstract void Invoke(object parameter);

        protected override Freezable CreateInstanceCore()
        {
            return (Freezable)Activator.CreateInstance(GetType());
        }

        protected override bool FreezeCore(bool isChecking)
        {
            return false;
        }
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

    internal static class Attachment
    {
        /// <summary>
        /// An object is attached to one element at a time, of the type it is written for.
        /// </summary>
        public static void Check(object attachable, DependencyObject current, DependencyObject obj, Type associatedType)
        {
            if (current != null && !ReferenceEquals(current, obj))
            {
                throw new InvalidOperationException(attachable.GetType().Name + " is already attached to another element.");
            }
            if (!associatedType.IsInstanceOfType(obj))
            {
                throw new InvalidOperationException(attachable.GetType().Name + " can only be attached to a " + associatedType.Name + ".");
            }
        }
    }
}
