/*
 * Registers an attached nullable integer property named "Value" that stays null until set. Its
 * type matches Min on RepeatDownNumericUpDown and on NumericUpDownTextBoxBehavior, where null
 * means no lower bound is applied or passed on.
 */
namespace Norvilia
{
    public class NumericUpDown_Min
    {
        /// <summary>
        /// 表示依附屬性
        /// </summary>
        public static readonly System.Windows.DependencyProperty ValueProperty = System.Windows.DependencyProperty.RegisterAttached(
            "Value", typeof(int?), typeof(NumericUpDown_Min), new System.Windows.PropertyMetadata());

        /// <summary>
        /// 获取值
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public static int? GetValue(System.Windows.DependencyObject obj)
        {
            return (int?)obj.GetValue(ValueProperty);
        }

        /// <summary>
        /// 设置值
        /// </summary>
        /// <param name="obj"></param>
        /// <param name="value"></param>
        public static void SetValue(System.Windows.DependencyObject obj, int? value)
        {
            obj.SetValue(ValueProperty, value);
        }
    }
}
