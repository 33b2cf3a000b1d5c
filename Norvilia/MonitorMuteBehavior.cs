/*
 * Forwards every Click of its ToggleButton to the bound CallbackClick delegate with the bound
 * ModelInfo as the argument, letting a shared view-model method act on whichever row was toggled.
 */
using System;          // for Action<T>
using System.Windows;  // for DependencyProperty, PropertyChangedCallback
using System.Windows.Controls;  // for UserControl
using System.Windows.Controls.Primitives;  // for ToggleButton
using Microsoft.Xaml.Behaviors;

namespace Norvilia {
    public class MonitorMuteBehavior : Behavior<ToggleButton> {
        /// <summary>
        /// Both default to null; ModelInfo is passed through untyped, and the receiving method
        /// casts it.
        /// </summary>
        public static readonly DependencyProperty ModelInfoProperty = DependencyProperty.Register(nameof(ModelInfo), typeof(object), typeof(MonitorMuteBehavior), new PropertyMetadata(null));
        public static readonly DependencyProperty CallbackClickProperty = DependencyProperty.Register(nameof(CallbackClick), typeof(Action<object>), typeof(MonitorMuteBehavior), new PropertyMetadata(null));
        public object ModelInfo {
            get => GetValue(ModelInfoProperty);
            set => SetValue(ModelInfoProperty, value);
        }
        public Action<object> CallbackClick {
            get => (Action<object>)GetValue(CallbackClickProperty);
            set => SetValue(CallbackClickProperty, value);
        }

        protected override void OnAttached() {
            // Attach and detach pair the subscription so the handler never outlives the behavior's
            // attachment.
            AssociatedObject.Click += Button_Click;
        }
        protected override void OnDetaching() {
            AssociatedObject.Click -= Button_Click;
        }
        private void Button_Click(object sender, RoutedEventArgs e) {
            // Skips the call while either binding is still null.
            if ((ModelInfo == null) || (CallbackClick == null))	{
                return;
            }
            CallbackClick(ModelInfo);
        }
    }
}
