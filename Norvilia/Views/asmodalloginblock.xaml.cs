/*
 * Code-behind for the modal login window: each button copies the typed credentials into the view
 * model, then sets DialogResult to close the dialog.
 */
using System.Windows;
using Norvilia.ViewModels;

namespace Norvilia.Views
{
    /// <summary>
    /// AsModalLoginBlock.xaml の相互作用ロジック
    /// </summary>
    public partial class AsModalLoginBlock : Window
    {
        public AsModalLoginBlock()
        {
            InitializeComponent();
        }

        private void LoginClick(object sender, RoutedEventArgs e)
        {
            // Requires DataContext to be the view model and its Loaded command to have already
            // run, or Username is null.
            var asModalLoginBlockViewModel = DataContext as AsModalLoginBlockViewModel;
            asModalLoginBlockViewModel.Username.Value = UsernameBox.Text;
            asModalLoginBlockViewModel.Password.Value = PasswordBox.Password;
            DialogResult = true;
        }

        private void CancelClick(object sender, RoutedEventArgs e)
        {
            var asModalLoginBlockViewModel = DataContext as AsModalLoginBlockViewModel;
            asModalLoginBlockViewModel.Username.Value = UsernameBox.Text;
            asModalLoginBlockViewModel.Password.Value = PasswordBox.Password;
            // Cancel still writes the typed values, so the caller tells the two outcomes apart
            // only by the false result.
            DialogResult = false;
        }
    }
}
