/*
 * Code-behind for a window that draws its own title bar. Routed-command handlers minimize,
 * maximize, restore and close it, and a mouse handler lets the title bar drag it. On load, the
 * window is sized and centered within the desktop work area. Two buttons swap visibility so that
 * either the maximize control or the normalize control shows.
 */
using System.Windows;
using System.Windows.Input;

namespace Norvilia.Views
{
    /// <summary>
    /// MainWindow.xaml の相互作用ロジック
    /// </summary>
    public partial class MainWindow : Window
    {
        public MainWindow()
        {
            InitializeComponent();
        }

        public Visibility CanMaximize
        {
            get
            {
                // A minimized window yields Collapsed here and in CanRestore.
                return WindowState == WindowState.Normal ? Visibility.Visible : Visibility.Collapsed;
            }
        }

        public Visibility CanRestore
        {
            get
            {
                return WindowState == WindowState.Maximized ? Visibility.Visible : Visibility.Collapsed;
            }
        }

        private void CloseWindow(object sender, ExecutedRoutedEventArgs e)
        {
            // Shuts down the whole application, not only this window.
            System.Windows.Application.Current.Shutdown();
        }

        private void CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }

        private void MinimizeWindow(object sender, ExecutedRoutedEventArgs e)
        {
            WindowState = System.Windows.WindowState.Minimized;
        }

        private void MaximizeWindow(object sender, ExecutedRoutedEventArgs e)
        {
            WindowState = System.Windows.WindowState.Maximized;
        }

        private void RestoreWindow(object sender, ExecutedRoutedEventArgs e)
        {
            WindowState = System.Windows.WindowState.Normal;
        }

        private void TitleBar_MouseMove(object sender, MouseEventArgs e)
        {
            // DragMove needs the left button held, and IsMouseDirectlyOver is true only when the
            // pointer is on TitleBar itself, not on a child element such as a button.
            if (Mouse.LeftButton == MouseButtonState.Pressed && TitleBar.IsMouseDirectlyOver)
            {
                this.DragMove();
            }
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // A 1920 by 1040 work area gives a 1760 by 950 window at left 80 and top 45.
            this.Width = SystemParameters.WorkArea.Width - 160;
            this.Height = SystemParameters.WorkArea.Height - 90;

            this.Left = (SystemParameters.WorkArea.Width - this.Width) / 2;
            this.Top = (SystemParameters.WorkArea.Height - this.Height) / 2;
            // Only swaps button visibility so that the normalize button shows; WindowState stays
            // unchanged.
            MaximizeWindowButton_Click(sender, e);
        }

        private void NormalizeWindowButton_Click(object sender, RoutedEventArgs e)
        {
            NormalizeWindowButton.Visibility = Visibility.Hidden;
            MaximizeWindowButton.Visibility = Visibility.Visible;
        }

        private void MaximizeWindowButton_Click(object sender, RoutedEventArgs e)
        {
            NormalizeWindowButton.Visibility = Visibility.Visible;
            MaximizeWindowButton.Visibility = Visibility.Hidden;
        }
    }
}
