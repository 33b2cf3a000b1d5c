// A small stand-in for Microsoft.Xaml.Behaviors.Wpf, which NuGet does not serve here, holding only the members this program uses.
using System;
using System.Windows;
using System.Windows.Markup;

namespace Microsoft.Xaml.Behaviors
{
    /// <summary>
    /// A trigger holds actions (its XAML content) and runs them when it fires. The action
    /// collection is the value of a DependencyProperty, so the actions share the trigger's
    /// inheritance context and their bindings see the host element's DataContext.
    /// </summary>
    [ContentProperty("Actions")]
    public abstract class TriggerBase : AttachableObject
    {
        private static readonly DependencyPropertyKey ActionsPropertyKey = DependencyProperty.RegisterReadOnly(
            "Actions", typeof(TriggerActionCollection), typeof(TriggerBase), new PropertyMetadata(null));

        public static readonly DependencyProperty ActionsProperty = ActionsPropertyKey.DependencyProperty;

        internal TriggerBase(Type associatedType) : base(associatedType)
        {
            SetValue(ActionsPropertyKey, new TriggerActionCollection());
        }

        public TriggerActionCollection Actions => (TriggerActionCollection)GetValue(ActionsProperty);

        internal override void AttachParts(DependencyObject dependencyObject) => Actions.Attach(dependencyObject);

        internal override void DetachParts() => Actions.Detach();

        /// <summary>Runs every action in order with the given parameter.</summary>
        protected void InvokeActions(object parameter)
        {
            foreach (var action in Actions) action.CallInvoke(parameter);
        }
    }

    public abstract class TriggerBase<T> : TriggerBase where T : DependencyObject
    {
        protected TriggerBase() : base(typeof(T)) { }

        protected new T AssociatedObject => (T)base.AssociatedObject;
    }
}
