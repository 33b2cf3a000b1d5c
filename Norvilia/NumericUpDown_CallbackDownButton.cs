/*
 * Registers an attached property named "Value" that holds an Action<object>, and it defaults to
 * null because the metadata gives no value. Its type matches CallbackPreviewMouseUp on both button
 * behaviors, so a delegate stored on an element can be assigned to either one.
 */
using System;

namespace Norvilia
{
    public class NumericUpDown_CallbackDownButton
    {
        /// <summary>
        /// 表示依附屬性
        /// </summary>
        public static readonly System.Windows.DependencyProperty ValueProperty = System.Windows.DependencyProperty.RegisterAttached(
            "Value", typeof(Action<object>), typeof(NumericUpDown_CallbackDownButton), new System.Windows.PropertyMetadata());

        /// <summary>
        /// 获取值
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public static Action<object> GetValue(System.Windows.DependencyObject obj)
        {
            return (Action<object>)obj.GetValue(ValueProperty);
        }

        /// <summary>
        /// 设置值
        /// </summary>
        /// <param name="obj"></param>
        /// <param name="value"></param>
        public static void SetValue(System.Windows.DependencyObject obj, Action<object> value)
        {
            obj.SetValue(ValueProperty, value);
        }
    }
}
