// A small stand-in for Microsoft.Xaml.Behaviors.Wpf, which NuGet does not serve here, holding only the members this program uses.
using System;
using System.Windows;
using System.Windows.Media.Animation;

namespace Microsoft.Xaml.Behaviors
{
    /// <summary>An action that a trigger runs, with the trigger's parameter (an event's args, for EventTrigger).</summary>
    public abstract class TriggerAction : Animatable, IAttachedObject
    {
        private readonly Type _associatedType;

        internal TriggerAction(Type associatedType)
        {
            _associatedType = associatedType;
        }

        protected DependencyObject AssociatedObject { get; private set; }

        DependencyObject IAttachedObject.AssociatedObject => AssociatedObject;

        public void Attach(DependencyObject dependencyObject)
        {
            if (dependencyObject == AssociatedObject) return;
            if (AssociatedObject != null) throw new InvalidOperationException("The action is already attached to another object.");
            if (dependencyObject != null && !_associatedType.IsInstanceOfType(dependencyObject))
                throw new InvalidOperationException($"{GetType().Name} can only be attached to a {_associatedType.Name}, not to a {dependencyObject.GetType().Name}.");
            AssociatedObject = dependencyObject;
            OnAttached();
        }

        public void Detach()
        {
            if (AssociatedObject == null) return;
            OnDetaching();
            AssociatedObject = null;
        }

        protected virtual void OnAttached() { }

        protected virtual void OnDetaching() { }

        /// <summary>Runs the action, if it is attached.</summary>
        internal void CallInvoke(object parameter)
        {
            if (AssociatedObject != null) Invoke(parameter);
        }

        protected abstract void Invoke(object parameter);

        protected override Freezable CreateInstanceCore() => (Freezable)Activator.CreateInstance(GetType());

        protected override bool FreezeCore(bool isChecking) => false;
    }

    public abstract class TriggerAction<T> : TriggerAction where T : DependencyObject
    {
        protected TriggerAction() : base(typeof(T)) { }

        protected new T AssociatedObject => (T)base.AssociatedObject;
    }
}
