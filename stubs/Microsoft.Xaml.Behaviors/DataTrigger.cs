// A small stand-in for Microsoft.Xaml.Behaviors.Wpf, which NuGet does not serve here, holding only the members this program uses.
using System;
using System.Globalization;
using System.Windows;

namespace Microsoft.Xaml.Behaviors.Core
{
    /// <summary>
    /// Fires its actions whenever the bound <see cref="Binding"/> value changes (or the trigger is
    /// attached) and equals <see cref="Value"/>. Values are compared as equal objects or, failing
    /// that, as invariant strings, so "True" matches true.
    /// </summary>
    public class DataTrigger : TriggerBase<DependencyObject>
    {
        public static readonly DependencyProperty BindingProperty = DependencyProperty.Register(
            nameof(Binding), typeof(object), typeof(DataTrigger), new PropertyMetadata(null, OnChanged));

        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register(
            nameof(Value), typeof(object), typeof(DataTrigger), new PropertyMetadata(null, OnChanged));

        public object Binding
        {
            get => GetValue(BindingProperty);
            set => SetValue(BindingProperty, value);
        }

        public object Value
        {
            get => GetValue(ValueProperty);
            set => SetValue(ValueProperty, value);
        }

        protected override void OnAttached()
        {
            Evaluate();
        }

        private static void OnChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((DataTrigger)d).Evaluate();
        }

        private void Evaluate()
        {
            if (AssociatedObject != null && Matches(Binding, Value)) InvokeActions(Binding);
        }

        private static bool Matches(object actual, object expected)
        {
            if (Equals(actual, expected)) return true;
            if (actual == null || expected == null) return false;
            return string.Equals(
                Convert.ToString(actual, CultureInfo.InvariantCulture),
                Convert.ToString(expected, CultureInfo.InvariantCulture),
                StringComparison.OrdinalIgnoreCase);
        }
    }
}
