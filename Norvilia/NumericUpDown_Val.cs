/*
 * Registers an attached string property named "Value" that defaults to "0", the same default as
 * NumberValue on both repeat buttons. The text is stored as given and is not checked as a number
 * here.
 */
namespace Norvilia
{
    public class NumericUpDown_Val
    {
        /// <summary>
        /// 表示依附屬性
        /// </summary>
        public static readonly System.Windows.DependencyProperty ValueProperty = System.Windows.DependencyProperty.RegisterAttached(
            "Value", typeof(string), typeof(NumericUpDown_Val), new System.Windows.PropertyMetadata("0"));

        /// <summary>
        /// 获取值
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public static string GetValue(System.Windows.DependencyObject obj)
        {
            return (string)obj.GetValue(ValueProperty);
        }

        /// <summary>
        /// 设置值
        /// </summary>
        /// <param name="obj"></param>
        /// <param name="value"></param>
        public static void SetValue(System.Windows.DependencyObject obj, string value)
        {
            obj.SetValue(ValueProperty, value);
        }
    }
}
