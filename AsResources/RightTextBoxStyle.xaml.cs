/*
 * Code-behind for a right-aligned text box style that shades its container while the mouse is over
 * it. The Grid turns grey on entry and transparent on exit. Neither happens while the left button
 * is pressed. Only Grid senders are expected.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace Norvilia
{
    public partial class AsRightTextBoxStyle
    {
        readonly SolidColorBrush hoverColor_;
        readonly SolidColorBrush pressColor_;

        public AsRightTextBoxStyle()
        {
            InitializeComponent();
            // The two brushes are created once and reused for every styled container.
            hoverColor_ = (SolidColorBrush)(new BrushConverter().ConvertFrom("#464646"));
            pressColor_ = (SolidColorBrush)(new BrushConverter().ConvertFrom("#222222"));
        }

        private void TextContainer_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            var textContainer = sender as Grid;
        }

        private void TextContainer_PreviewMouseUp(object sender, MouseButtonEventArgs e)
        {
            var textContainer = sender as Grid;
        }

        private void TextContainer_MouseEnter(object sender, MouseEventArgs e)
        {
            // A press-and-drag entry leaves the background untouched instead of showing hover.
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                return;
            }

            var textContainer = sender as Grid;
            textContainer.Background = hoverColor_;
        }

        private void TextContainer_MouseLeave(object sender, MouseEventArgs e)
        {
            // A leave during a drag is ignored, so any hover shade stays in place until a later
            // leave without the button held.
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                return;
            }

            var textContainer = sender as Grid;
            textContainer.Background = Brushes.Transparent;
        }
    }
}
