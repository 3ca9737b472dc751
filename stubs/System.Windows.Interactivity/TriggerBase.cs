// Stand-in for System.Windows.Interactivity (the Blend behaviours library for WPF): TriggerBase and
// EventTrigger, which run their actions when an event of the element is raised, e.g.
// <i:EventTrigger EventName="Loaded"><vm:EventCommandAction Command="{Binding LoadedCommand}"/></i:EventTrigger>
using System.Reflection;
using System.Windows.Markup;

namespace System.Windows.Interactivity
{
    /// <summary>
    /// A trigger with its actions (the XAML content), attached to one element.
    /// </summary>
    [ContentProperty("Actions")]
    public abstract class TriggerBase : AttachedObject
    {
        private static readonly DependencyPropertyKey ActionsPropertyKey =
            DependencyProperty.RegisterReadOnly("Actions", typeof(TriggerActionCollection), typeof(TriggerBase), new PropertyMetadata(null));

        internal TriggerBase()
        {
            // Held in a dependency property, so that the actions share the trigger's inheritance context.
            SetValue(ActionsPropertyKey, new TriggerActionCollection());
        }

        public TriggerActionCollection Actions
        {
            get { return (TriggerActionCollection)GetValue(ActionsPropertyKey.DependencyProperty); }
        }

        /// <summary>
        /// The actions are attached to the trigger's element before a derived trigger's OnAttached runs.
        /// </summary>
        protected override void OnAttached()
        {
            ((IAttachable)Actions).Attach(AssociatedObject);
        }

        /// <summary>
        /// The actions are detached after a derived trigger's OnDetaching has run.
        /// </summary>
        protected override void OnDetaching()
        {
            ((IAttachable)Actions).Detach();
        }

        /// <summary>
        /// Runs every action in order with the parameter.
        /// </summary>
        protected void InvokeActions(object parameter)
        {
            foreach (TriggerAction action in Actions)
            {
                action.CallInvoke(parameter);
            }
        }
    }

    /// <summary>
    /// Runs its actions, with the event args as parameter, each time the element raises the event
    /// named EventName (any public event whose handler takes (object, an EventArgs type)).
    /// </summary>
    public class EventTrigger : TriggerBase
    {
        public static readonly DependencyProperty EventNameProperty =
            DependencyProperty.Register("EventName", typeof(string), typeof(EventTrigger), new PropertyMetadata(null, OnEventNameChanged));

        private EventInfo hookedEvent;
        private DependencyObject hookedObject;
        private Delegate handler;

        public string EventName
        {
            get { return (string)GetValue(EventNameProperty); }
            set { SetValue(EventNameProperty, value); }
        }

        protected override void OnAttached()
        {
            base.OnAttached();
            Hook();
        }

        protected override void OnDetaching()
        {
            Unhook();
            base.OnDetaching();
        }

        private static void OnEventNameChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            EventTrigger trigger = (EventTrigger)d;
            trigger.Unhook();
            trigger.Hook();
        }

        private void Hook()
        {
            if (AssociatedObject == null || string.IsNullOrEmpty(EventName))
            {
                return;
            }
            hookedEvent = AssociatedObject.GetType().GetEvent(EventName);
            if (hookedEvent == null)
            {
                throw new InvalidOperationException(AssociatedObject.GetType().Name + " has no event " + EventName + ".");
            }
            MethodInfo onEvent = typeof(EventTrigger).GetMethod("OnEvent", BindingFlags.NonPublic | BindingFlags.Instance);
            handler = Delegate.CreateDelegate(hookedEvent.EventHandlerType, this, onEvent);
            hookedObject = AssociatedObject;
            hookedEvent.AddEventHandler(hookedObject, handler);
        }

        private void Unhook()
        {
            if (hookedEvent != null)
            {
                hookedEvent.RemoveEventHandler(hookedObject, handler);
                hookedEvent = null;
                hookedObject = null;
                handler = null;
            }
        }

        private void OnEvent(object sender, EventArgs e)
        {
            InvokeActions(e);
        }
    }
}
