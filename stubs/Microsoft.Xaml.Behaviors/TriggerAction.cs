// A small stand-in for Microsoft.Xaml.Behaviors.Wpf, which NuGet does not serve here, holding only the members this program uses.
using System;
using System.Windows;

namespace Microsoft.Xaml.Behaviors
{
    /// <summary>An action that a trigger runs, with the trigger's parameter (an event's args, for EventTrigger).</summary>
    public abstract class TriggerAction : AttachableObject
    {
        internal TriggerAction(Type associatedType) : base(associatedType)
        {
        }

        /// <summary>Runs the action, if it is attached.</summary>
        internal void CallInvoke(object parameter)
        {
            if (AssociatedObject != null) Invoke(parameter);
        }

        protected abstract void Invoke(object parameter);
    }

    public abstract class TriggerAction<T> : TriggerAction where T : DependencyObject
    {
        protected TriggerAction() : base(typeof(T)) { }

        protected new T AssociatedObject => (T)base.AssociatedObject;
    }
}
