// A small stand-in for Microsoft.Xaml.Behaviors.Wpf, which NuGet does not serve here, holding only the members this program uses.
using System;
using System.Linq;
using System.Linq.Expressions;
using Expression = System.Linq.Expressions.Expression;
using System.Reflection;
using System.Windows;

namespace Microsoft.Xaml.Behaviors
{
    /// <summary>
    /// Fires its actions when the associated object raises the event named by
    /// <see cref="EventName"/> (default "Loaded"), passing the event's args as the parameter.
    /// </summary>
    public class EventTrigger : TriggerBase<DependencyObject>
    {
        public static readonly DependencyProperty EventNameProperty = DependencyProperty.Register(
            nameof(EventName), typeof(string), typeof(EventTrigger),
            new PropertyMetadata("Loaded", (d, e) => ((EventTrigger)d).OnEventNameChanged((string)e.OldValue)));

        private static readonly MethodInfo OnEventMethod =
            typeof(EventTrigger).GetMethod(nameof(OnEvent), BindingFlags.Instance | BindingFlags.NonPublic);

        private EventInfo _event;
        private Delegate _handler;
        private object _source;

        public EventTrigger() { }

        public EventTrigger(string eventName)
        {
            EventName = eventName;
        }

        public string EventName
        {
            get => (string)GetValue(EventNameProperty);
            set => SetValue(EventNameProperty, value);
        }

        protected override void OnAttached()
        {
            Subscribe();
        }

        protected override void OnDetaching()
        {
            Unsubscribe();
        }

        private void OnEventNameChanged(string oldName)
        {
            if (AssociatedObject == null) return;
            Unsubscribe();
            Subscribe();
        }

        private void Subscribe()
        {
            var source = AssociatedObject;
            if (source == null || string.IsNullOrEmpty(EventName)) return;
            var eventInfo = source.GetType().GetEvent(EventName, BindingFlags.Instance | BindingFlags.Public);
            if (eventInfo == null)
                throw new ArgumentException($"{source.GetType().Name} has no public event named \"{EventName}\".");

            // Build a handler of the event's own delegate type that forwards its last argument.
            var invoke = eventInfo.EventHandlerType.GetMethod("Invoke");
            var parameters = invoke.GetParameters().Select(p => Expression.Parameter(p.ParameterType, p.Name)).ToArray();
            // Any event is accepted here, whatever its delegate shape: with no parameters null is
            // passed, and any last parameter is forwarded even if it is not an EventArgs. The
            // library instead throws an ArgumentException for an event whose handler is not
            // (object, EventArgs-derived).
            Expression args = parameters.Length > 0
                ? Expression.Convert(parameters[parameters.Length - 1], typeof(object))
                : Expression.Constant(null, typeof(object));
            var body = Expression.Call(Expression.Constant(this), OnEventMethod, args);
            _handler = Expression.Lambda(eventInfo.EventHandlerType, body, parameters).Compile();
            eventInfo.AddEventHandler(source, _handler);
            _event = eventInfo;
            _source = source;
        }

        private void Unsubscribe()
        {
            if (_event != null && _source != null) _event.RemoveEventHandler(_source, _handler);
            _event = null;
            _handler = null;
            _source = null;
        }

        private void OnEvent(object eventArgs)
        {
            InvokeActions(eventArgs);
        }
    }
}
