/*
 * A RepeatButton that counts down a number kept as text in its attached NumberValue, which
 * defaults to "0". Each Click, including the repeats raised while the button is held, parses the
 * text and lowers it by one unless it is already at or below the optional attached Min. The result
 * is written back as a string, so bindings on NumberValue see every step.
 */
using System.Windows;
using System.Windows.Controls.Primitives;

namespace Norvilia
{
    public class RepeatDownNumericUpDown : RepeatButton
    {
        /// <summary>
        /// 单击按钮时调用，值减一
        /// </summary>
        protected override void OnClick()
        {
            // Text that does not parse as an integer, such as "" or "abc", is left unchanged, but
            // the click still reaches base.OnClick below.
            if (int.TryParse(GetNumberValue(this), out int result))
            {
                int? min = GetMin(this);
                // Decrements only while the value is strictly above Min, so it stops at Min: "6"
                // with Min 5 becomes "5", and then "5" stays "5". A value already below Min, such
                // as "3" with Min 5, is not changed, and a null Min removes the limit.
                if (!min.HasValue || (result > min.Value))
                {
                    result--;
                    SetNumberValue(this, result.ToString());
                }
            }
            // This runs after the write-back, so Click handlers and any Command see the new value.
            base.OnClick();
        }

        /// <summary>
        /// 表示依附屬性
        /// </summary>
        public static readonly DependencyProperty NumberValueProperty =
            DependencyProperty.RegisterAttached("NumberValue", typeof(string), typeof(RepeatDownNumericUpDown), new PropertyMetadata("0"));

        /// <summary>
        /// 获取值
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public static string GetNumberValue(DependencyObject obj)
        {
            return (string)obj.GetValue(NumberValueProperty);
        }
        /// <summary>
        /// 设置值
        /// </summary>
        /// <param name="obj"></param>
        /// <param name="value"></param>
        public static void SetNumberValue(DependencyObject obj, string value)
        {
            obj.SetValue(NumberValueProperty, value);
        }

        /// <summary>
        /// 表示依附屬性
        /// </summary>
        public static readonly DependencyProperty MinProperty =
            DependencyProperty.RegisterAttached("Min", typeof(int?), typeof(RepeatDownNumericUpDown));

        /// <summary>
        /// 获取最小值
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public static int? GetMin(DependencyObject obj)
        {
            return (int?)obj.GetValue(MinProperty);
        }
        /// <summary>
        /// 设置最小值
        /// </summary>
        /// <param name="obj"></param>
        /// <param name="value"></param>
        public static void SetMin(DependencyObject obj, int? value)
        {
            obj.SetValue(MinProperty, value);
        }
    }
}
