/*
 * Attaches to a ToggleButton and, on each click, passes the bound ModelInfo object to the bound
 * CallbackClick action. Both are dependency properties that XAML can supply through bindings. WPF
 * toggles IsChecked before it raises Click, so the callback runs after the new checked state is
 * set. Detaching removes the click handler.
 */
using Microsoft.Xaml.Behaviors;
using System;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Controls;

namespace Norvilia 
{
    public class CalibrationFirstSignalBehavior : Behavior<System.Windows.Controls.Primitives.ToggleButton>
    {
        public static readonly DependencyProperty ModelInfoProperty =
           DependencyProperty.Register(nameof(ModelInfo), typeof(object), typeof(CalibrationFirstSignalBehavior), new PropertyMetadata(null));
        public object? ModelInfo
        {
            get => GetValue(ModelInfoProperty);
            set => SetValue(ModelInfoProperty, value);
        }

        public static readonly DependencyProperty CallbackClickProperty =
            DependencyProperty.Register(nameof(CallbackClick), typeof(Action<object>), typeof(CalibrationFirstSignalBehavior), new PropertyMetadata(null));
        public Action<object> CallbackClick
        {
            get => (Action<object>)GetValue(CallbackClickProperty);
            set => SetValue(CallbackClickProperty, value);
        }

        protected override void OnAttached()
        {
            AssociatedObject.Click += Button_Click;
        }

        protected override void OnDetaching()
        {
            AssociatedObject.Click -= Button_Click;
        }

        /// <summary>
        /// Button_Clickイベント
        /// </summary>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // A click is skipped when either value is missing, so the callback is never called
            // with null.
            if (ModelInfo is null || CallbackClick is null)
            {
                return;
            }

            CallbackClick.Invoke(ModelInfo);
        }
    }
}
