/*
 * Registers an attached integer property named "Value" that any DependencyObject can carry, and it
 * reads as 0 until something sets it. The static GetValue and SetValue pair read and write it
 * through the WPF property system, and XAML uses that pair for attached-property syntax.
 */
namespace Norvilia
{
    public class LevelMeter_Width
    {
        /// <summary>
        /// 表示依附屬性
        /// </summary>
        public static readonly System.Windows.DependencyProperty ValueProperty = System.Windows.DependencyProperty.RegisterAttached(
            "Value", typeof(int), typeof(LevelMeter_Width), new System.Windows.PropertyMetadata(0)
        );
        /// <summary>
        /// 获取值
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public static int GetValue(System.Windows.DependencyObject obj)
        {
            return (int)obj.GetValue(ValueProperty);
        }
        /// <summary>
        /// 设置值
        /// </summary>
        /// <param name="obj"></param>
        /// <param name="value"></param>
        public static void SetValue(System.Windows.DependencyObject obj,int value)
        {
            obj.SetValue(ValueProperty, value);
        }
    }
}
