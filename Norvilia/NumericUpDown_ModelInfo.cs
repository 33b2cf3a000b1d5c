/*
 * Registers an attached property named "Value" of type object that stays null until set. Its type
 * matches ModelInfo on the three behaviors, and each of those skips its callback while ModelInfo
 * is null.
 */
namespace Norvilia
{
    public class NumericUpDown_ModelInfo
    {
        /// <summary>
        /// 表示依附屬性
        /// </summary>
        public static readonly System.Windows.DependencyProperty ValueProperty = System.Windows.DependencyProperty.RegisterAttached(
            "Value", typeof(object), typeof(NumericUpDown_ModelInfo), new System.Windows.PropertyMetadata());

        /// <summary>
        /// 获取值
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public static object GetValue(System.Windows.DependencyObject obj)
        {
            return obj.GetValue(ValueProperty);
        }

        /// <summary>
        /// 设置值
        /// </summary>
        /// <param name="obj"></param>
        /// <param name="value"></param>
        public static void SetValue(System.Windows.DependencyObject obj, object value)
        {
            obj.SetValue(ValueProperty, value);
        }
    }
}
