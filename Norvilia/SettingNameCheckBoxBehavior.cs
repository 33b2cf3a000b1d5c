/*
 * Attaches to a check box and, on each user click, passes the bound ModelInfo object to the bound
 * CallbackClick action. The callback receives only ModelInfo, not the checked state, so it must
 * read that state some other way. Both values come in as dependency properties, usually bound in
 * XAML, and the Click handler lives only between OnAttached and OnDetaching.
 */
using Microsoft.Xaml.Behaviors;
using System;
using System.Windows;
using System.Windows.Controls;

namespace Norvilia
{
    public class SettingNameCheckBoxBehavior : Behavior<CheckBox>
    {
        #region VALUE
        #region DP型
        public static readonly DependencyProperty ModelInfoProperty =
            DependencyProperty.Register("ModelInfo", typeof(object), typeof(SettingNameCheckBoxBehavior),
                new PropertyMetadata(null));
        public object ModelInfo
        {
            set { SetValue(ModelInfoProperty, value); }
            get { return GetValue(ModelInfoProperty); }
        }

        public static readonly DependencyProperty CallbackClickProperty =
            DependencyProperty.Register("CallbackClick", typeof(Action<object>), typeof(SettingNameCheckBoxBehavior),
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
            base.AssociatedObject.Click += CheckBox_Click;
        }

        protected override void OnDetaching()
        {
            base.AssociatedObject.Click -= CheckBox_Click;
        }
        #endregion //イベント

        #region メソッド
        private void CheckBox_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // Clicks are dropped without error until both ModelInfo and CallbackClick hold
            // non-null values.
            if (ModelInfo == null || CallbackClick == null)
            {
                return;
            }

            CallbackClick(ModelInfo);
        }
        #endregion //メソッド
    }
}
