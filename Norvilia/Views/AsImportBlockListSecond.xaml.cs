using System.Windows.Controls;
using Norvilia.Models;

namespace Norvilia.Views
{
    public partial class AsImportBlockListSecond : UserControl
    {
        public AsImportBlockListSecond()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The box shows bullets; the typed password (PasswordTextBox.Password) goes to its row.
        /// </summary>
        private void Password_TextChanged(object sender, TextChangedEventArgs e)
        {
            var box = (PasswordTextBox)sender;
            ((ImportListSecondInfo)box.DataContext).Password.Password.Value = box.Password;
        }
    }
}
