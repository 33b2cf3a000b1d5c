// A small stand-in for Microsoft.Xaml.Behaviors.Wpf, which NuGet does not serve here, holding only the members this program uses.
using System;
using System.Windows;
using System.Windows.Media.Animation;

namespace Microsoft.Xaml.Behaviors
{
    /// <summary>
    /// Base of behaviours, triggers and actions: a Freezable, so that they can declare
    /// DependencyProperties and bind them against the host element's DataContext, attached to one
    /// element of the given type at a time.
    /// </summary>
    public abstract class AttachableObject : Animatable, IAttachedObject
    {
        private readonly Type _associatedType;

        internal AttachableObject(Type associatedType)
        {
            _associatedType = associatedType;
        }

        protected DependencyObject AssociatedObject { get; private set; }

        DependencyObject IAttachedObject.AssociatedObject => AssociatedObject;

        public void Attach(DependencyObject dependencyObject)
        {
            if (dependencyObject == AssociatedObject) return;
            if (AssociatedObject != null) throw new InvalidOperationException($"{GetType().Name} is already attached to another object.");
            if (dependencyObject != null && !_associatedType.IsInstanceOfType(dependencyObject))
                throw new InvalidOperationException($"{GetType().Name} can only be attached to a {_associatedType.Name}, not to a {dependencyObject.GetType().Name}.");
            AssociatedObject = dependencyObject;
            AttachParts(dependencyObject);
            OnAttached();
        }

        public void Detach()
        {
            if (AssociatedObject == null) return;
            OnDetaching();
            DetachParts();
            AssociatedObject = null;
        }

        /// <summary>Attaches what this object holds (a trigger's actions) before OnAttached.</summary>
        internal virtual void AttachParts(DependencyObject dependencyObject) { }

        /// <summary>Detaches what this object holds, after OnDetaching.</summary>
        internal virtual void DetachParts() { }

        protected virtual void OnAttached() { }

        protected virtual void OnDetaching() { }

        protected override Freezable CreateInstanceCore() => (Freezable)Activator.CreateInstance(GetType());

        protected override bool FreezeCore(bool isChecking) => false;
    }
}
