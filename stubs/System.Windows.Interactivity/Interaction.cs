// Stand-in for System.Windows.Interactivity (the Blend behaviours library for WPF): the attached
// collections Interaction.Triggers and Interaction.Behaviors. Written from the application's
// behaviours, trigger actions and views; the library itself is not available.
using System.Windows;
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://schemas.microsoft.com/expression/2010/interactivity", "System.Windows.Interactivity")]

namespace System.Windows.Interactivity
{
    /// <summary>
    /// &lt;i:Interaction.Triggers&gt; and &lt;i:Interaction.Behaviors&gt; on any element: the
    /// collection is created on first use and attached to the element; what is added to it is
    /// attached as well.
    /// </summary>
    public static class Interaction
    {
        // Registered under names other than Triggers/Behaviors, so that XAML does not set them
        // directly but goes through GetTriggers/GetBehaviors, which create the collection.
        private static readonly DependencyProperty TriggersProperty =
            DependencyProperty.RegisterAttached("ShadowTriggers", typeof(TriggerCollection), typeof(Interaction), new PropertyMetadata(null, OnCollectionChanged));

        private static readonly DependencyProperty BehaviorsProperty =
            DependencyProperty.RegisterAttached("ShadowBehaviors", typeof(BehaviorCollection), typeof(Interaction), new PropertyMetadata(null, OnCollectionChanged));

        public static TriggerCollection GetTriggers(DependencyObject obj)
        {
            TriggerCollection triggers = (TriggerCollection)obj.GetValue(TriggersProperty);
            if (triggers == null)
            {
                triggers = new TriggerCollection();
                obj.SetValue(TriggersProperty, triggers);
            }
            return triggers;
        }

        public static BehaviorCollection GetBehaviors(DependencyObject obj)
        {
            BehaviorCollection behaviors = (BehaviorCollection)obj.GetValue(BehaviorsProperty);
            if (behaviors == null)
            {
                behaviors = new BehaviorCollection();
                obj.SetValue(BehaviorsProperty, behaviors);
            }
            return behaviors;
        }

        private static void OnCollectionChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            IAttachable oldCollection = e.OldValue as IAttachable;
            if (oldCollection != null)
            {
                oldCollection.Detach();
            }
            IAttachable newCollection = e.NewValue as IAttachable;
            if (newCollection != null)
            {
                newCollection.Attach(obj);
            }
        }
    }
}
