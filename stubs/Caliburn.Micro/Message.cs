// Stand-in for Caliburn.Micro 3 (WPF MVVM framework): the attached property Message.Attach, which
// lets a view event call a view model method, e.g.
//   cal:Message.Attach="[Event TextChanged] = [Action ParVal_TextChanged($source, $eventArgs)]"
// Written from the application's views and handler methods.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Media3D;

namespace Caliburn.Micro
{
    /// <summary>
    /// Message.Attach holds one or more messages separated by ';':
    ///   [Event E] = [Action M(arg, ...)]   when the element raises E, call M
    ///   M(arg, ...) or M                   the same for the element's Click event
    /// Arguments: $source (this element), $eventArgs (the event's arguments) or $dataContext (this
    /// element's DataContext). The method is a public method with that many parameters on the DataContext
    /// of this element or, failing that, of the nearest element above it (through a ContextMenu to
    /// the element it opened on). An argument that does not fit the parameter type is passed as
    /// null (or the type's default).
    /// </summary>
    public static class Message
    {
        public static readonly DependencyProperty AttachProperty =
            DependencyProperty.RegisterAttached("Attach", typeof(string), typeof(Message), new PropertyMetadata(null, OnAttachChanged));

        private static readonly DependencyProperty HandlersProperty =
            DependencyProperty.RegisterAttached("AttachedHandlers", typeof(List<MessageHandler>), typeof(Message), new PropertyMetadata(null));

        private static readonly Regex LongForm = new Regex(@"^\[\s*Event\s+(?<event>\w+)\s*\]\s*=\s*\[\s*Action\s+(?<action>.+)\]$", RegexOptions.IgnoreCase | RegexOptions.Singleline);
        private static readonly Regex ActionForm = new Regex(@"^(?<method>\w+)\s*(\((?<args>.*)\))?$", RegexOptions.Singleline);

        public static string GetAttach(DependencyObject d)
        {
            return (string)d.GetValue(AttachProperty);
        }

        public static void SetAttach(DependencyObject d, string value)
        {
            d.SetValue(AttachProperty, value);
        }

        private static void OnAttachChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            List<MessageHandler> old = (List<MessageHandler>)d.GetValue(HandlersProperty);
            if (old != null)
            {
                old.ForEach(handler => handler.Unhook());
            }
            List<MessageHandler> handlers = new List<MessageHandler>();
            foreach (string message in Split((string)e.NewValue ?? "", ';'))
            {
                string eventName = "Click";
                string action = message;
                Match match = LongForm.Match(message);
                if (match.Success)
                {
                    eventName = match.Groups["event"].Value;
                    action = match.Groups["action"].Value.Trim();
                }
                Match call = ActionForm.Match(action);
                if (!call.Success)
                {
                    throw new FormatException("Message.Attach: cannot read \"" + message + "\".");
                }
                string[] args = Split(call.Groups["args"].Value, ',').ToArray();
                handlers.Add(MessageHandler.Hook(d, eventName, call.Groups["method"].Value, args));
            }
            d.SetValue(HandlersProperty, handlers);
        }

        /// <summary>
        /// The trimmed, non-empty parts of text between separators outside brackets and parentheses.
        /// </summary>
        private static IEnumerable<string> Split(string text, char separator)
        {
            StringBuilder part = new StringBuilder();
            int depth = 0;
            foreach (char c in text + separator)
            {
                if (c == '(' || c == '[')
                {
                    depth++;
                }
                else if (c == ')' || c == ']')
                {
                    depth--;
                }
                else if (c == separator && depth == 0)
                {
                    string trimmed = part.ToString().Trim();
                    part.Clear();
                    if (trimmed.Length > 0)
                    {
                        yield return trimmed;
                    }
                    continue;
                }
                part.Append(c);
            }
        }
    }

    /// <summary>
    /// One message: a handler on the element's event that calls the method.
    /// </summary>
    internal sealed class MessageHandler
    {
        private readonly DependencyObject source;
        private readonly string methodName;
        private readonly string[] args;
        private EventInfo eventInfo;
        private Delegate handler;
        private bool ownClickOnly;

        private MessageHandler(DependencyObject source, string methodName, string[] args)
        {
            this.source = source;
            this.methodName = methodName;
            this.args = args;
        }

        public static MessageHandler Hook(DependencyObject source, string eventName, string methodName, string[] args)
        {
            MessageHandler message = new MessageHandler(source, methodName, args);
            message.eventInfo = source.GetType().GetEvent(eventName);
            if (message.eventInfo == null)
            {
                throw new InvalidOperationException(source.GetType().Name + " has no event " + eventName + " (Message.Attach for " + methodName + ").");
            }
            // A MenuItem also sees the Click of its sub-items (a bubbling event); only its own counts.
            message.ownClickOnly = source is MenuItem && eventName == "Click";
            MethodInfo onEvent = typeof(MessageHandler).GetMethod("OnEvent", BindingFlags.NonPublic | BindingFlags.Instance);
            message.handler = Delegate.CreateDelegate(message.eventInfo.EventHandlerType, message, onEvent);
            message.eventInfo.AddEventHandler(source, message.handler);
            return message;
        }

        public void Unhook()
        {
            eventInfo.RemoveEventHandler(source, handler);
        }

        private void OnEvent(object sender, EventArgs e)
        {
            if (ownClickOnly && !ReferenceEquals(((RoutedEventArgs)e).Source, source))
            {
                return;
            }
            object[] values = args.Select(arg => Resolve(arg, e)).ToArray();
            object target;
            MethodInfo method = FindTarget(values.Length, out target);
            if (method == null)
            {
                throw new InvalidOperationException("No target found for method " + methodName + " with " + values.Length + " parameter(s).");
            }
            ParameterInfo[] parameters = method.GetParameters();
            object[] callArgs = new object[parameters.Length];
            for (int i = 0; i < parameters.Length; i++)
            {
                callArgs[i] = Coerce(values[i], parameters[i].ParameterType);
            }
            try
            {
                method.Invoke(target, callArgs);
            }
            catch (TargetInvocationException ex)
            {
                ExceptionDispatchInfo.Capture(ex.InnerException).Throw();
            }
        }

        private object Resolve(string arg, EventArgs e)
        {
            if (string.Equals(arg, "$source", StringComparison.OrdinalIgnoreCase))
            {
                return source;
            }
            if (string.Equals(arg, "$eventArgs", StringComparison.OrdinalIgnoreCase))
            {
                return e;
            }
            if (string.Equals(arg, "$dataContext", StringComparison.OrdinalIgnoreCase))
            {
                return DataContextOf(source);
            }
            throw new FormatException("Message.Attach: unknown argument " + arg + " for " + methodName + ".");
        }

        private static object Coerce(object value, Type type)
        {
            if (value != null && type.IsInstanceOfType(value))
            {
                return value;
            }
            return type.IsValueType ? Activator.CreateInstance(type) : null;
        }

        /// <summary>
        /// The method on the DataContext of the source or of the nearest element above it.
        /// </summary>
        private MethodInfo FindTarget(int parameterCount, out object target)
        {
            object checkedContext = null;
            for (DependencyObject node = source; node != null; node = ParentOf(node))
            {
                object context = DataContextOf(node);
                if (context != null && !ReferenceEquals(context, checkedContext))
                {
                    MethodInfo method = Members.FindMethod(context.GetType(), methodName, parameterCount);
                    if (method != null)
                    {
                        target = context;
                        return method;
                    }
                    checkedContext = context;
                }
            }
            target = null;
            return null;
        }

        private static object DataContextOf(DependencyObject node)
        {
            FrameworkElement element = node as FrameworkElement;
            if (element != null)
            {
                return element.DataContext;
            }
            FrameworkContentElement contentElement = node as FrameworkContentElement;
            return contentElement == null ? null : contentElement.DataContext;
        }

        private static DependencyObject ParentOf(DependencyObject node)
        {
            ContextMenu menu = node as ContextMenu;
            if (menu != null)
            {
                return menu.PlacementTarget;
            }
            DependencyObject parent = null;
            if (node is Visual || node is Visual3D)
            {
                parent = VisualTreeHelper.GetParent(node);
            }
            return parent ?? LogicalTreeHelper.GetParent(node);
        }
    }
}
