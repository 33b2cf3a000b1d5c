/*
 * Registers an attached boolean property named "Value" whose default is true, so any element that
 * never sets it reads as true. GetValue unboxes the stored value and SetValue writes it through
 * the WPF property system.
 */
namespace Norvilia
{
    public class NumericUpDown_IsEnabled
    {
        /// <summary>
        /// 表示依附屬性
        /// </summary>
        public static readonly System.Windows.DependencyProperty ValueProperty = System.Windows.DependencyProperty.RegisterAttached(
            "Value", typeof(bool), typeof(NumericUpDown_IsEnabled), new System.Windows.PropertyMetadata(true));

        /// <summary>
        /// 获取值
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public static bool GetValue(System.Windows.DependencyObject obj)
        {
            return (bool)obj.GetValue(ValueProperty);
        }

        /// <summary>
        /// 设置值
        /// </summary>
        /// <param name="obj"></param>
        /// <param name="value"></param>
        public static void SetValue(System.Windows.DependencyObject obj, bool value)
        {
            obj.SetValue(ValueProperty, value);
        }
    }
}
