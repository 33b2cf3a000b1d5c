/*
 * Attaches to a Button and, on each click, hands the bound ModelInfo object to the bound
 * CallbackClick action. Both are dependency properties, so XAML can supply them through bindings.
 * OnAttached subscribes to the click and OnDetaching unsubscribes it, so the button keeps no
 * reference to the behavior after it is detached.
 */
using Microsoft.Xaml.Behaviors;
using System;
using System.Windows;
using System.Windows.Controls;

namespace Norvilia
{
    public class CalibrationFirstFlashBehavior : Behavior<Button>
    {
        public static readonly DependencyProperty ModelInfoProperty =
           DependencyProperty.Register(nameof(ModelInfo), typeof(object), typeof(CalibrationFirstFlashBehavior), new PropertyMetadata(null));
        public object? ModelInfo
        {
            get => GetValue(ModelInfoProperty);
            set => SetValue(ModelInfoProperty, value);
        }

        public static readonly DependencyProperty CallbackClickProperty =
            DependencyProperty.Register(nameof(CallbackClick), typeof(Action<object>), typeof(CalibrationFirstFlashBehavior), new PropertyMetadata(null));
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
            // A click is ignored when either value is unset, so the callback never receives null
            // and no null delegate is invoked.
            if (ModelInfo is null || CallbackClick is null)
            {
                return;
            }

            CallbackClick.Invoke(ModelInfo);
        }
    }
}
