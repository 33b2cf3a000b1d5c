/*
 * Attaches to a Button and, on each click, hands the bound ModelInfo to the bound CallbackClick
 * action. Both values come from bindable dependency properties. The click handler is added when
 * the behavior attaches and removed when it detaches, which stops the button from keeping the
 * behavior alive.
 */
using Microsoft.Xaml.Behaviors;
using System;
using System.Windows;
using System.Windows.Controls;

namespace Norvilia
{
    public class CalibrationSecondFlashBehavior : Behavior<Button>
    {
        public static readonly DependencyProperty ModelInfoProperty =
           DependencyProperty.Register(nameof(ModelInfo), typeof(object), typeof(CalibrationSecondFlashBehavior), new PropertyMetadata(null));
        public object? ModelInfo
        {
            get => GetValue(ModelInfoProperty);
            set => SetValue(ModelInfoProperty, value);
        }

        public static readonly DependencyProperty CallbackClickProperty =
            DependencyProperty.Register(nameof(CallbackClick), typeof(Action<object>), typeof(CalibrationSecondFlashBehavior), new PropertyMetadata(null));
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
            // A click is ignored when either value is unset, so the callback never receives null.
            if (ModelInfo is null || CallbackClick is null)
            {
                return;
            }

            CallbackClick.Invoke(ModelInfo);
        }
    }
}
