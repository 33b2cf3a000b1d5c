/*
 * Lets XAML attach a click handler to a Button that passes one bound object to a bound callback.
 * OnAttached subscribes to Click and OnDetaching unsubscribes. Each click calls CallbackClick with
 * ModelInfo, and does nothing when either of them is unset.
 */
using System;
using Microsoft.Xaml.Behaviors;
using System.Windows;
using System.Windows.Controls;

namespace Norvilia
{
    /// <summary>
    /// YMS_SEARCHボタンイベントビヘイビアー
    /// </summary>
    public class SearchSecondButtonBehavior : Behavior<Button>
    {
        /// <summary>
        /// ModelInfo is a dependency property so that it can be data-bound. Its default is null,
        /// which stops the callback from running.
        /// </summary>
        public static readonly DependencyProperty ModelInfoProperty =
         DependencyProperty.Register(
             nameof(ModelInfo),
             typeof(object),
             typeof(SearchSecondButtonBehavior),
             new PropertyMetadata(null));

        public static readonly DependencyProperty CallbackClickProperty =
            DependencyProperty.Register(
                nameof(CallbackClick),
                typeof(Action<object>),
                typeof(SearchSecondButtonBehavior),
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
        public Action<object> CallbackClick
        {
            get { return GetValue(CallbackClickProperty) as Action<object>; }
            set { SetValue(CallbackClickProperty, value); }
        }

        protected override void OnAttached()
        {            
            base.AssociatedObject.Click += Button_Click;
        }

        protected override void OnDetaching()
        {
            base.AssociatedObject.Click -= Button_Click;
        }

        /// <summary>
        /// The sender and event arguments are not passed on. The callback receives only ModelInfo,
        /// so it can tell which item was clicked only from the bound object.
        /// </summary>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            if (ModelInfo == null || CallbackClick == null) return;
            CallbackClick(ModelInfo);
        }
    }
}
