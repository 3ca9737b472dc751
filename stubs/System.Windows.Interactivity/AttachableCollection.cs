// Stand-in for System.Windows.Interactivity (the Blend behaviours library for WPF): the collections
// behind Interaction.Triggers, Interaction.Behaviors and a trigger's actions. Being Freezable
// collections, they pass the host element's inheritance context (and so its DataContext) on to their
// items, so that {Binding} works on an action's properties.
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;

namespace System.Windows.Interactivity
{
    /// <summary>
    /// Something that is attached to one element at a time.
    /// </summary>
    internal interface IAttachable
    {
        void Attach(DependencyObject obj);

        void Detach();
    }

    /// <summary>
    /// The base of behaviours, triggers and actions: attached to one element at a time, of the type it
    /// is written for. OnAttached runs when it is attached (AssociatedObject is set), OnDetaching before
    /// it is removed (AssociatedObject still set). A Freezable, so that it takes the element's
    /// DataContext for bindings on its dependency properties.
    /// </summary>
    public abstract class AttachedObject : Freezable, IAttachable
    {
        private DependencyObject associatedObject;

        internal AttachedObject()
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
            if (associatedObject != null && !ReferenceEquals(associatedObject, obj))
            {
                throw new InvalidOperationException(GetType().Name + " is already attached to another element.");
            }
            if (!AssociatedType.IsInstanceOfType(obj))
            {
                throw new InvalidOperationException(GetType().Name + " can only be attached to a " + AssociatedType.Name + ".");
            }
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
    /// A collection that attaches its items to the element it is attached to, also items added or
    /// removed later.
    /// </summary>
    public abstract class AttachableCollection<T> : FreezableCollection<T>, IAttachable where T : DependencyObject
    {
        private readonly List<T> attached = new List<T>();
        private DependencyObject associatedObject;

        internal AttachableCollection()
        {
            ((INotifyCollectionChanged)this).CollectionChanged += OnItemsChanged;
        }

        void IAttachable.Attach(DependencyObject obj)
        {
            if (ReferenceEquals(obj, associatedObject))
            {
                return;
            }
            if (associatedObject != null)
            {
                throw new InvalidOperationException("The collection is already attached to another element.");
            }
            associatedObject = obj;
            Synchronize();
        }

        void IAttachable.Detach()
        {
            foreach (T item in attached)
            {
                ((IAttachable)item).Detach();
            }
            attached.Clear();
            associatedObject = null;
        }

        private void OnItemsChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (associatedObject != null)
            {
                Synchronize();
            }
        }

        private void Synchronize()
        {
            foreach (T item in attached.Where(item => !Contains(item)).ToList())
            {
                ((IAttachable)item).Detach();
                attached.Remove(item);
            }
            foreach (T item in this)
            {
                if (!attached.Contains(item))
                {
                    ((IAttachable)item).Attach(associatedObject);
                    attached.Add(item);
                }
            }
        }

        protected override bool FreezeCore(bool isChecking)
        {
            return false;
        }
    }

    public sealed class TriggerCollection : AttachableCollection<TriggerBase>
    {
        protected override Freezable CreateInstanceCore()
        {
            return new TriggerCollection();
        }
    }

    public sealed class TriggerActionCollection : AttachableCollection<TriggerAction>
    {
        protected override Freezable CreateInstanceCore()
        {
            return new TriggerActionCollection();
        }
    }

    public sealed class BehaviorCollection : AttachableCollection<Behavior>
    {
        protected override Freezable CreateInstanceCore()
        {
            return new BehaviorCollection();
        }
    }
}
