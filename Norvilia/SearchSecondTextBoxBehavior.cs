/*
 * Attaches to a TextBox and calls CallbackLostFocus with the bound ModelInfo whenever the box
 * loses focus. This lets a view model act once editing of a field ends rather than on every
 * keystroke. The text itself is not passed, only ModelInfo. Subscribing and unsubscribing follow
 * the behavior's attach and detach.
 */
using Microsoft.Xaml.Behaviors;
using System;
using System.Windows;
using System.Windows.Controls;

namespace Norvilia
{
    /// <summary>
    /// YMS_SEARCH文字列検索TextBoxイベントビヘイビアー
    /// </summary>
    public class SearchSecondTextBoxBehavior : Behavior<TextBox>
    {
        public static readonly DependencyProperty ModelInfoProperty =
            DependencyProperty.Register(
                nameof(ModelInfo),
                typeof(object),
                typeof(SearchSecondTextBoxBehavior),
                new PropertyMetadata(null));

        public static readonly DependencyProperty CallbackLostFocusProperty =
            DependencyProperty.Register(
                nameof(CallbackLostFocus),
                typeof(Action<object>),
                typeof(SearchSecondTextBoxBehavior),
                new PropertyMetadata(null));


        /// <summary>
        /// 対象となるモデル情報
        /// </summary>
        public object ModelInfo
        {
            get { return GetValue(ModelInfoProperty) as object; }
            set { SetValue(ModelInfoProperty, value); }
        }
        /// <summary>
        /// 呼び出されるメソッド
        /// </summary>
        public Action<object> CallbackLostFocus
        {
            get { return GetValue(CallbackLostFocusProperty) as Action<object>; }
            set { SetValue(CallbackLostFocusProperty, value); }
        }

        protected override void OnAttached()
        {
            base.AssociatedObject.LostFocus += CheckBox_LostFocus;
        }

        protected override void OnDetaching()
        {
            base.AssociatedObject.LostFocus -= CheckBox_LostFocus;
        }

        /// <summary>
        /// The callback runs on every focus loss, whether or not the text changed. It is skipped
        /// when ModelInfo or the callback is unset.
        /// </summary>
        private void CheckBox_LostFocus(object sender, RoutedEventArgs e)
        {
            if (ModelInfo == null || CallbackLostFocus == null) return;
            CallbackLostFocus(ModelInfo);
        }
    }
}
