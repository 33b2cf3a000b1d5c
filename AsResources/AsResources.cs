/*
 * Supplies the helpers that XAML styles bind to. Attached string properties hold per-element
 * values with built-in defaults: watermark texts, an icon fill and a menu offset. BindingProxy is
 * a Freezable that carries one bindable object. Three one-way converters turn a level into a meter
 * width, a path into a file name, and a tree item into an indent. PasswordTextBox keeps the real
 * typed text in a private field and shows only bullet characters. Its stored password is rebuilt
 * solely inside OnTextChanged, so every edit, including the Password setter, must pass through
 * Text.
 */
using System;
using System.Globalization;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;

namespace Norvilia
{
    public class AsResources
    {
        public AsResources()
        {
        }
    }

    public class PasswordWatermark_Str
    {
        /// <summary>
        /// Elements that never set this read the default "Password" through GetValue.
        /// </summary>
        public static readonly DependencyProperty ValueProperty =
            DependencyProperty.RegisterAttached("Value", typeof(string), typeof(PasswordWatermark_Str), new PropertyMetadata("Password"));

        public static string GetValue(DependencyObject obj)
        {
            return (string)obj.GetValue(ValueProperty);
        }

        public static void SetValue(DependencyObject obj, string value)
        {
            obj.SetValue(ValueProperty, value);
        }
    }

    public class UsernameWatermark_Str
    {
        /// <summary>
        /// Same pattern as the password watermark, with the default "Username".
        /// </summary>
        public static readonly DependencyProperty ValueProperty =
            DependencyProperty.RegisterAttached("Value", typeof(string), typeof(UsernameWatermark_Str), new PropertyMetadata("Username"));

        public static string GetValue(DependencyObject obj)
        {
            return (string)obj.GetValue(ValueProperty);
        }

        public static void SetValue(DependencyObject obj, string value)
        {
            obj.SetValue(ValueProperty, value);
        }
    }

    /// <summary>
    /// Deriving from Freezable lets an instance declared as a resource take part in bindings, so
    /// Data can hand a value to elements that cannot reach it directly.
    /// </summary>
    public class BindingProxy : System.Windows.Freezable
    {
        /// <summary>
        /// Freezable needs this factory whenever it creates copies of the proxy.
        /// </summary>
        protected override System.Windows.Freezable CreateInstanceCore()
        {
            return new BindingProxy();
        }

        public object Data
        {
            get { return GetValue(DataProperty); }
            set { SetValue(DataProperty, value); }
        }

        public static readonly System.Windows.DependencyProperty DataProperty =
            System.Windows.DependencyProperty.Register("Data", typeof(object), typeof(BindingProxy), new System.Windows.UIPropertyMetadata(null));
    }

    public class OutputLevelConverter : IValueConverter
    {
        /// <summary>
        /// The bound level is multiplied by this, so 0.5 gives 49 and 1.0 gives 98.
        /// </summary>
        private const int OUTPUT_LEVEL_METER_WIDTH = 98;

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Null input yields -1 rather than a width. A non-null value must be a boxed double,
            // because unboxing an int or float as double throws.
            double ret = -1;

            if (value != null)
            {
                ret = (double)value * OUTPUT_LEVEL_METER_WIDTH;
            }

            return ret;
        }

        /// <summary>
        /// All three converters are one-way, and a binding that writes back through one throws.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }

    public class PathToFilenameConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // For "C:\data\song.wav" this returns "song.wav". Null, empty or whitespace input
            // returns null.
            string ret = null;

            if (value != null)
            {
                string filepath = value.ToString();

                if (!string.IsNullOrWhiteSpace(filepath))
                {
                    ret = Path.GetFileName(filepath);
                }
            }

            return ret;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }

    public class TreeItemMarginConverter : IValueConverter
    {
        /// <summary>
        /// Indent per nesting level, multiplied by the depth of the item.
        /// </summary>
        public double Length { get; set; }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Anything that is not a TreeViewItem gets zero thickness. Otherwise the left margin
            // is Length times depth, so Length 19 at depth 2 gives 38.
            var item = value as TreeViewItem;
            if (item == null)
                return new Thickness(0);

            return new Thickness(Length * GetDepth(item), 0, 0, 0);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        private int GetDepth(TreeViewItem item)
        {
            TreeViewItem parent;
            // The body returns on its first pass, so this acts as an if: depth is one more than
            // the parent's, and a top-level item is 0.
            while ((parent = GetParent(item)) != null)
            {
                return GetDepth(parent) + 1;
            }

            return 0;
        }

        private TreeViewItem GetParent(TreeViewItem item)
        {
            var parent = VisualTreeHelper.GetParent(item);

            // Skips the template elements between items until it reaches a TreeViewItem or the
            // TreeView. Reaching the TreeView yields null, which ends the depth count.
            while (!(parent is TreeViewItem || parent is TreeView))
            {
                parent = VisualTreeHelper.GetParent(parent);
            }

            return parent as TreeViewItem;
        }
    }

    public class Icon_Fill
    {
        /// <summary>
        /// The default "#E0E0E0" is stored as a string, not a brush.
        /// </summary>
        public static readonly DependencyProperty ValueProperty =
            DependencyProperty.RegisterAttached("Value", typeof(string), typeof(Icon_Fill), new PropertyMetadata("#E0E0E0"));

        public static string GetValue(DependencyObject obj)
        {
            return (string)obj.GetValue(ValueProperty);
        }

        public static void SetValue(DependencyObject obj, string value)
        {
            obj.SetValue(ValueProperty, value);
        }
    }

    public class MenuItem_HorizontalOffset
    {
        /// <summary>
        /// The offset is stored as the string "0", not as a number.
        /// </summary>
        public static readonly DependencyProperty ValueProperty =
            DependencyProperty.RegisterAttached("Value", typeof(string), typeof(MenuItem_HorizontalOffset), new PropertyMetadata("0"));

        public static string GetValue(DependencyObject obj)
        {
            return (string)obj.GetValue(ValueProperty);
        }

        public static void SetValue(DependencyObject obj, string value)
        {
            obj.SetValue(ValueProperty, value);
        }
    }

    public class PasswordTextBox : TextBox
    {
        /// <summary>
        /// Holds the real text, while Text only ever holds bullets of the same length.
        /// </summary>
        private string _cryptokey = string.Empty;
        /// <summary>
        /// Set while this method writes the bullets, so the TextChanged raised by that write is
        /// ignored instead of merging bullets into the password.
        /// </summary>
        private bool _onChanged = false;

        protected override void OnTextChanged(TextChangedEventArgs e)
        {
            if (_onChanged)
            {
                return;
            }

            int newpos = 0;
            string password = _cryptokey;
            // Each change is replayed onto the stored text. For stored "ab" and a typed "c" at
            // offset 2, this gives "ab" + "c" + "" = "abc", and the caret lands at 3.
            foreach (var change in e.Changes)
            {
                password = password.Substring(0, change.Offset) + Text.Substring(change.Offset, change.AddedLength) + password.Substring(change.Offset + change.RemovedLength);
                newpos = change.Offset + change.AddedLength;
            }

            _cryptokey = password;
            _onChanged = true;
            Text = new string('\u2022', password.Length);
            _onChanged = false;
            // Replacing Text resets the caret, so it is put back right after the last inserted
            // text.
            Select(newpos, 0);
            base.OnTextChanged(e);
        }

        public string Password
        {
            get
            {
                return _cryptokey;
            }
            set
            {
                // Assigning Text raises a change that removes all the old bullets and adds the
                // whole new value, so the merge above makes the stored password equal to the
                // value.
                Text = value;
            }
        }
    }
}
