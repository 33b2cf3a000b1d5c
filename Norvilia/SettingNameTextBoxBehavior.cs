/*
 * Attaches to a text box and calls the bound CallbackTextChanged action with the bound ModelInfo
 * object each time the text changes. The callback receives ModelInfo only, never the new text, so
 * it has to read the text from its own binding. Both inputs are dependency properties meant for
 * XAML binding. The TextChanged handler exists only between OnAttached and OnDetaching.
 */
using Microsoft.Xaml.Behaviors;
using System;
using System.Windows;
using System.Windows.Controls;

namespace Norvilia
{
    public class SettingNameTextBoxBehavior : Behavior<TextBox>
    {
        #region VALUE
        #region DP型
        public static readonly DependencyProperty ModelInfoProperty =
            DependencyProperty.Register("ModelInfo", typeof(object), typeof(SettingNameTextBoxBehavior),
                new PropertyMetadata(null));
        public object ModelInfo
        {
            set { SetValue(ModelInfoProperty, value); }
            get { return GetValue(ModelInfoProperty); }
        }

        public static readonly DependencyProperty CallbackTextChangedProperty =
            DependencyProperty.Register("CallbackTextChanged", typeof(Action<object>), typeof(SettingNameTextBoxBehavior),
                new PropertyMetadata(null));
        public Action<object> CallbackTextChanged
        {
            set { SetValue(CallbackTextChangedProperty, value); }
            get { return (Action<object>)GetValue(CallbackTextChangedProperty); }
        }
        #endregion //DP型
        #endregion //VALUE

        #region イベント
        protected override void OnAttached()
        {
            base.AssociatedObject.TextChanged += TextBox_TextChanged;
        }

        protected override void OnDetaching()
        {
            base.AssociatedObject.TextChanged -= TextBox_TextChanged;
        }
        #endregion //イベント

        #region メソッド
        private void TextBox_TextChanged(object sender, System.Windows.RoutedEventArgs e)
        {
            // Text changes that arrive before both bindings hold non-null values are ignored and
            // not replayed later.
            if (ModelInfo == null || CallbackTextChanged == null)
            {
                return;
            }

            CallbackTextChanged(ModelInfo);
        }
        #endregion //メソッド
    }
}
