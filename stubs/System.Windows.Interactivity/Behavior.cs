// Stand-in for System.Windows.Interactivity (the Blend behaviours library for WPF): Behavior and
// Behavior<T>, added to an element through <i:Interaction.Behaviors> (the base of
// TextBoxEnterKeyUpdateBehavior and EnterKeyUpdateBehavior).
namespace System.Windows.Interactivity
{
    /// <summary>
    /// Added behaviour of one element: OnAttached runs when it is attached (AssociatedObject is
    /// set), OnDetaching before it is removed (AssociatedObject still set).
    /// </summary>
    public abstract class Behavior : Freezable, IAttachable
    {
        private DependencyObject associatedObject;

        internal Behavior()
        {
        }

        protected DependencyObject AssociatedObject
        {
            get { return associatedObject; }
        }

        internal virtual Type AssociatedType
        {
            get { return typeof(DependencyObject); }
        }

        void IAttachable.Attach(DependencyObject obj)
        {
            Attachment.Check(this, associatedObject, obj, AssociatedType);
            if (associatedObject != null)
            {
                return;
            }
            associatedObject = obj;
            OnAttached();
        }

        void IAttachable.Detach()
        {
            if (associatedObject == null)
            {
                return;
            }
            OnDetaching();
            associatedObject = null;
        }

        protected virtual void OnAttached()
        {
        }

        protected virtual void OnDetaching()
        {
        }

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
    /// A behaviour for elements of type T.
    /// </summary>
    public abstract class Behavior<T> : Behavior where T : DependencyObject
    {
        protected Behavior()
        {
        }

        protected new T AssociatedObject
        {
            get { return (T)base.AssociatedObject; }
        }

        internal override Type AssociatedType
        {
            get { return typeof(T); }
        }
    }
}
