/*
 * Turns each Click on its Button into a call of the bound CallbackClick delegate, supplying the
 * bound ModelInfo object so the handler knows which row the button sits in.
 */
using System;          // for Action<T>
using System.Windows;  // for DependencyProperty, PropertyChangedCallback
using System.Windows.Controls;  // for UserControl
using Microsoft.Xaml.Behaviors;

namespace Norvilia {
    public class MonitorPowerBehavior : Behavior<System.Windows.Controls.Button> {
        /// <summary>
        /// Both dependency properties start as null and are expected to be set through bindings.
        /// </summary>
        public static readonly DependencyProperty ModelInfoProperty = DependencyProperty.Register(nameof(ModelInfo), typeof(object), typeof(MonitorPowerBehavior), new PropertyMetadata(null));
        public static readonly DependencyProperty CallbackClickProperty = DependencyProperty.Register(nameof(CallbackClick), typeof(Action<object>), typeof(MonitorPowerBehavior), new PropertyMetadata(null));
        public object ModelInfo {
            get => GetValue(ModelInfoProperty);
            set => SetValue(ModelInfoProperty, value);
        }
        public Action<object> CallbackClick {
            get => (Action<object>)GetValue(CallbackClickProperty);
            set => SetValue(CallbackClickProperty, value);
        }

        protected override void OnAttached() {
            // Hooked on attach and unhooked on detach, keeping the handler tied to the attachment.
            AssociatedObject.Click += Button_Click;
        }
        protected override void OnDetaching() {
            AssociatedObject.Click -= Button_Click;
        }
        private void Button_Click(object sender, RoutedEventArgs e) {
            // Without both a row object and a callback, the click is silently ignored.
            if ((ModelInfo == null) || (CallbackClick == null))	{
                return;
            }
            CallbackClick(ModelInfo);
        }
    }
}
