/*
 * Attaches to a button and, on each click, hands the bound ModelInfo object to the bound
 * CallbackClick action, so a view model receives the click together with the item it belongs to.
 * Both values arrive through dependency properties, normally set by XAML binding. The click
 * handler is hooked in OnAttached and unhooked in OnDetaching, so the behavior holds no
 * subscription on the button once detached.
 */
using Microsoft.Xaml.Behaviors;
using System;
using System.Windows;
using System.Windows.Controls;

namespace Norvilia
{
    public class SettingAudioSetupBehavior : Behavior<Button>
    {
        #region VALUE
        #region DP型
        public static readonly DependencyProperty ModelInfoProperty =
            DependencyProperty.Register("ModelInfo", typeof(object), typeof(SettingAudioSetupBehavior),
                new PropertyMetadata(null));
        public object ModelInfo
        {
            set { SetValue(ModelInfoProperty, value); }
            get { return GetValue(ModelInfoProperty); }
        }

        public static readonly DependencyProperty CallbackClickProperty =
            DependencyProperty.Register("CallbackClick", typeof(Action<object>), typeof(SettingAudioSetupBehavior),
                new PropertyMetadata(null));
        public Action<object> CallbackClick
        {
            set { SetValue(CallbackClickProperty, value); }
            get { return (Action<object>)GetValue(CallbackClickProperty); }
        }
        #endregion //DP型
        #endregion //VALUE

        #region イベント
        protected override void OnAttached()
        {
            base.AssociatedObject.Click += Button_Click;
        }

        protected override void OnDetaching()
        {
            base.AssociatedObject.Click -= Button_Click;
        }
        #endregion //イベント

        #region メソッド
        private void Button_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // A click does nothing while either property is unset or bound to null; no error is
            // raised.
            if (ModelInfo == null || CallbackClick == null)
            {
                return;
            }

            CallbackClick(ModelInfo);
        }
        #endregion //メソッド
    }
}
