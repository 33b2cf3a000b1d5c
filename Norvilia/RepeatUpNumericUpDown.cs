/*
 * A RepeatButton that counts up a number kept as text in its attached NumberValue, which defaults
 * to "0". Each Click, including the repeats raised while the button is held, parses the text and
 * raises it by one unless it is already at or above the optional attached Max. The result is
 * written back as a string, so bindings on NumberValue see every step.
 */
using System.Windows;
using System.Windows.Controls.Primitives;

namespace Norvilia
{
    public class RepeatUpNumericUpDown : RepeatButton
    {
        /// <summary>
        /// 单击按钮时调用，值加一
        /// </summary>
        protected override void OnClick()
        {
            // Text that does not parse as an integer, such as "" or "abc", is left unchanged, but
            // the click still reaches base.OnClick below.
            if (int.TryParse(GetNumberValue(this), out int result))
            {
                int? max = GetMax(this);
                // Increments only while the value is strictly below Max, so it stops at Max: "9"
                // with Max 10 becomes "10", and then "10" stays "10". A value already above Max,
                // such as "12" with Max 10, is not changed, and a null Max removes the limit.
                if (!max.HasValue || (result < max.Value))
                {
                    result++;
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
            DependencyProperty.RegisterAttached("NumberValue", typeof(string), typeof(RepeatUpNumericUpDown), new PropertyMetadata("0"));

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
        public static readonly DependencyProperty MaxProperty =
            DependencyProperty.RegisterAttached("Max", typeof(int?), typeof(RepeatUpNumericUpDown));

        /// <summary>
        /// 获取最大值
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public static int? GetMax(DependencyObject obj)
        {
            return (int?)obj.GetValue(MaxProperty);
        }
        /// <summary>
        /// 设置最大值
        /// </summary>
        /// <param name="obj"></param>
        /// <param name="value"></param>
        public static void SetMax(DependencyObject obj, int? value)
        {
            obj.SetValue(MaxProperty, value);
        }
    }
}
