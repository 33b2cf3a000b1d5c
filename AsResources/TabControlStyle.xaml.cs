/*
 * Code-behind for a tab strip style that shades each tab Border through three states: hover grey,
 * a darker pressed shade, and transparent. Pressing darkens the tab. Releasing picks hover or
 * clear depending on where the pointer ends up, and leaving always clears it. Senders must be
 * Borders.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace Norvilia
{
    public partial class AsTabControlStyle
    {
        readonly SolidColorBrush hoverColor_;
        readonly SolidColorBrush pressColor_;

        public AsTabControlStyle()
        {
            InitializeComponent();
            // Hover is #464646 and press is the darker #222222.
            hoverColor_ = (SolidColorBrush)(new BrushConverter().ConvertFrom("#464646"));
            pressColor_ = (SolidColorBrush)(new BrushConverter().ConvertFrom("#222222"));
        }

        private void TabItemBorder_MouseDown(object sender, MouseButtonEventArgs e)
        {
            var borderTabItem = sender as Border;
            borderTabItem.Background = pressColor_;
        }

        private void TabItemBorder_MouseUp(object sender, MouseButtonEventArgs e)
        {
            var borderTabItem = sender as Border;
            var position = e.GetPosition(borderTabItem);
            // The release point is hit-tested against the border. If it is still over the tab it
            // goes back to hover, and if it is outside it clears.
            var result = VisualTreeHelper.HitTest(borderTabItem, position);
            if (result != null)
            {
                borderTabItem.Background = hoverColor_;
            }
            else
            {
                borderTabItem.Background = Brushes.Transparent;
            }
        }

        private void TabItemBorder_MouseEnter(object sender, MouseEventArgs e)
        {
            var borderTabItem = sender as Border;

            // Entering with the button already down shows the pressed shade, so a drag back onto a
            // tab looks pressed.
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                borderTabItem.Background = pressColor_;
            }
            else
            {
                borderTabItem.Background = hoverColor_;
            }
        }

        private void TabItemBorder_MouseLeave(object sender, MouseEventArgs e)
        {
            var borderTabItem = sender as Border;
            // Leaving clears the tab whatever the button state, unlike the text box styles.
            borderTabItem.Background = Brushes.Transparent;
        }
    }
}
