/*
 * Relays each Click of a ToggleButton to a bound Action<object> callback, passing along the bound
 * ModelInfo object, so per-row toggles can report which row they belong to.
 */
using System;          // for Action<T>
using System.Windows;  // for DependencyProperty, PropertyChangedCallback
using System.Windows.Controls;  // for UserControl
using System.Windows.Controls.Primitives;  // for ToggleButton
using Microsoft.Xaml.Behaviors;

namespace Norvilia {
    public class MonitorLedBehavior : Behavior<ToggleButton> {
        /// <summary>
        /// Registered with null defaults; until bindings supply values the click handler does
        /// nothing.
        /// </summary>
        public static readonly DependencyProperty ModelInfoProperty = DependencyProperty.Register(nameof(ModelInfo), typeof(object), typeof(MonitorLedBehavior), new PropertyMetadata(null));
        public static readonly DependencyProperty CallbackClickProperty = DependencyProperty.Register(nameof(CallbackClick), typeof(Action<object>), typeof(MonitorLedBehavior), new PropertyMetadata(null));
        public object ModelInfo {
            get => GetValue(ModelInfoProperty);
            set => SetValue(ModelInfoProperty, value);
        }
        public Action<object> CallbackClick {
            get => (Action<object>)GetValue(CallbackClickProperty);
            set => SetValue(CallbackClickProperty, value);
        }

        protected override void OnAttached() {
            // The Click subscription lasts exactly as long as the attachment and is removed again
            // in OnDetaching.
            AssociatedObject.Click += Button_Click;
        }
        protected override void OnDetaching() {
            AssociatedObject.Click -= Button_Click;
        }
        private void Button_Click(object sender, RoutedEventArgs e) {
            // Requires both values; a missing row object or callback makes the click a no-op
            // rather than an error.
            if ((ModelInfo == null) || (CallbackClick == null))	{
                return;
            }
            CallbackClick(ModelInfo);
        }
    }
}
