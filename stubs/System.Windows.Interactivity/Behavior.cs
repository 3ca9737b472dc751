// Stand-in for System.Windows.Interactivity (the Blend behaviours library for WPF): Behavior and
// Behavior<T>, added to an element through <i:Interaction.Behaviors> (the base of
// TextBoxEnterKeyUpdateBehavior and EnterKeyUpdateBehavior).
namespace System.Windows.Interactivity
{
    /// <summary>
    /// Added behaviour of one element.
    /// </summary>
    public abstract class Behavior : AttachedObject
    {
        internal Behavior()
        {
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
