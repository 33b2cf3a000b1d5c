/*
 * Attaches to a Button and, on each Click, hands the bound ModelInfo object to the bound
 * CallbackClick delegate, so the view model learns which row's button was pressed.
 */
using System;          // for Action<T>
using System.Windows;  // for DependencyProperty, PropertyChangedCallback
using System.Windows.Controls;  // for UserControl
using Microsoft.Xaml.Behaviors;

namespace Norvilia {
    public class MonitorFlashBehavior : Behavior<System.Windows.Controls.Button> {
        /// <summary>
        /// Both properties default to null and are filled by binding.
        /// </summary>
        public static readonly DependencyProperty ModelInfoProperty = DependencyProperty.Register(nameof(ModelInfo), typeof(object), typeof(MonitorFlashBehavior), new PropertyMetadata(null));
        public static readonly DependencyProperty CallbackClickProperty = DependencyProperty.Register(nameof(CallbackClick), typeof(Action<object>), typeof(MonitorFlashBehavior), new PropertyMetadata(null));
        public object ModelInfo {
            get => GetValue(ModelInfoProperty);
            set => SetValue(ModelInfoProperty, value);
        }
        public Action<object> CallbackClick {
            get => (Action<object>)GetValue(CallbackClickProperty);
            set => SetValue(CallbackClickProperty, value);
        }

        protected override void OnAttached() {
            // Subscribed on attach and removed on detach so a detached button stops calling back.
            AssociatedObject.Click += Button_Click;
        }
        protected override void OnDetaching() {
            AssociatedObject.Click -= Button_Click;
        }
        private void Button_Click(object sender, RoutedEventArgs e) {
            // Clicks arriving before both bindings have values are dropped instead of calling a
            // null delegate.
            if ((ModelInfo == null) || (CallbackClick == null))	{
                return;
            }
            CallbackClick(ModelInfo);
        }
    }
}
