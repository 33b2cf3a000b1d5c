/*
 * Registers an attached property named "Value" that holds an Action<object, int?, int?>, and it
 * defaults to null. Its type matches CallbackLostFocus on NumericUpDownTextBoxBehavior, which
 * invokes such a delegate with ModelInfo, Min and Max in that order.
 */
using System;

namespace Norvilia
{
    public class NumericUpDown_CallbackLostFocus
    {
        /// <summary>
        /// 表示依附屬性
        /// </summary>
        public static readonly System.Windows.DependencyProperty ValueProperty = System.Windows.DependencyProperty.RegisterAttached(
            "Value", typeof(Action<object, int?, int?>), typeof(NumericUpDown_CallbackLostFocus), new System.Windows.PropertyMetadata());

        /// <summary>
        /// 获取值
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public static Action<object, int?, int?> GetValue(System.Windows.DependencyObject obj)
        {
            return (Action<object, int?, int?>)obj.GetValue(ValueProperty);
        }

        /// <summary>
        /// 设置值
        /// </summary>
        /// <param name="obj"></param>
        /// <param name="value"></param>
        public static void SetValue(System.Windows.DependencyObject obj, Action<object, int?, int?> value)
        {
            obj.SetValue(ValueProperty, value);
        }
    }
}
