/*
 * Forwards a TextBox's focus changes to delegates supplied from outside. On attach, the behavior
 * subscribes to GotFocus and LostFocus, and each handler calls its callback with ModelInfo as the
 * first argument. On losing focus, the callback also receives the Min and Max set on the behavior,
 * unchanged and possibly null. Any range check or correction of the text therefore happens inside
 * that callback, not here. OnDetaching removes both handlers again.
 */
using Microsoft.Xaml.Behaviors;
using System;
using System.Windows;
using System.Windows.Controls;

namespace Norvilia
{
    public class NumericUpDownTextBoxBehavior : Behavior<TextBox>
    {
        /// <summary>
        /// 表示依附屬性
        /// </summary>
        /// <returns></returns>
        public static readonly DependencyProperty ModelInfoProperty = DependencyProperty.Register(
            "ModelInfo", typeof(object), typeof(NumericUpDownTextBoxBehavior));
        /// <summary>
        /// 获取或设置模型信息
        /// </summary>
        public object ModelInfo
        {
            get
            {
                return GetValue(ModelInfoProperty);
            }
            set
            {
                SetValue(ModelInfoProperty, value);
            }
        }
        /// <summary>
        /// 表示依附属性
        /// </summary>
        /// <returns></returns>
        public static readonly DependencyProperty CallbackGotFocusProperty = DependencyProperty.Register(
            "CallbackGotFocus", typeof(Action<object>), typeof(NumericUpDownTextBoxBehavior));
        /// <summary>
        /// 获取所依附的对象的回调函数
        /// </summary>
        public Action<object> CallbackGotFocus
        {
            get
            {
                return (Action<object>)GetValue(CallbackGotFocusProperty);
            }
            set
            {
                SetValue(CallbackGotFocusProperty, value);
            }
        }
        /// <summary>
        /// 表示依附属性
        /// </summary>
        /// <returns></returns>
        public static readonly DependencyProperty CallbackLostFocusProperty = DependencyProperty.Register(
            "CallbackLostFocus", typeof(Action<object, int?, int?>), typeof(NumericUpDownTextBoxBehavior));
        /// <summary>
        /// 获取所依附的对象的回调函数
        /// </summary>
        public Action<object, int?, int?> CallbackLostFocus
        {
            get
            {
                return (Action<object, int?, int?>)GetValue(CallbackLostFocusProperty);
            }
            set
            {
                SetValue(CallbackLostFocusProperty, value);
            }
        }
        /// <summary>
        /// 表示依附属性
        /// </summary>
        /// <returns></returns>
        public static readonly DependencyProperty MinProperty = DependencyProperty.Register(
            "Min", typeof(int?), typeof(NumericUpDownTextBoxBehavior));
        /// <summary>
        /// 获取值的最小值
        /// </summary>
        public int? Min
        {
            // No default is given in the registration, so Min stays null until it is set, and null
            // is then what the LostFocus callback receives.
            get
            {
                return (int?)GetValue(MinProperty);
            }
            set
            {
                SetValue(MinProperty, value);
            }
        }
        /// <summary>
        /// 表示依附属性
        /// </summary>
        /// <returns></returns>
        public static readonly DependencyProperty MaxProperty = DependencyProperty.Register(
            "Max", typeof(int?), typeof(NumericUpDownTextBoxBehavior));
        /// <summary>
        /// 获取值的最大值
        /// </summary>
        public int? Max
        {
            get
            {
                return (int?)GetValue(MaxProperty);
            }
            set
            {
                SetValue(MaxProperty, value);
            }
        }
        /// <summary>
        /// 当附加到 Microsoft.Xaml.Behaviors.IAttachedObject 对象时调用。
        /// </summary>
        protected override void OnAttached()
        {
            // Both events are subscribed here and nowhere else, so the callbacks fire only while
            // the behavior is attached to a TextBox.
            AssociatedObject.GotFocus += TextBox_GotFocus;
            AssociatedObject.LostFocus += TextBox_LostFocus;
        }
        /// <summary>
        /// 当与 Microsoft.Xaml.Behaviors.IAttachedObject 对象解除关联时调用。
        /// </summary>
        protected override void OnDetaching()
        {
            // Removes exactly the two handlers added in OnAttached. Leaving either one would keep
            // the TextBox calling into this behavior after it is detached.
            AssociatedObject.GotFocus -= TextBox_GotFocus;
            AssociatedObject.LostFocus -= TextBox_LostFocus;
        }
        /// <summary>
        /// 文本框获取焦点
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void TextBox_GotFocus(object sender, RoutedEventArgs e)
        {
            // With no ModelInfo or no GotFocus callback, the focus change is ignored. ModelInfo is
            // the only argument, so the callback gets no text or limits here.
            if (ModelInfo == null || CallbackGotFocus == null)
            {
                return;
            }
            CallbackGotFocus(ModelInfo);
        }
        /// <summary>
        /// 文本框失去焦点
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void TextBox_LostFocus(object sender, RoutedEventArgs e)
        {
            // Only ModelInfo and the callback are checked, so a null Min or Max does not stop the
            // call.
            if (ModelInfo == null || CallbackLostFocus == null)
            {
                return;
            }
            // The limits are read at the moment focus leaves, so a Min or Max changed by binding
            // during editing is the one passed. For example, with Min 1 and Max 10 the callback
            // receives (ModelInfo, 1, 10), and with Max unset it receives (ModelInfo, 1, null).
            CallbackLostFocus(ModelInfo, Min, Max);
        }
    }
}
