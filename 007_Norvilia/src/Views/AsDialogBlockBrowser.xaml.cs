using System.Windows.Controls;

namespace Norvilia.Views
{
    /// <summary>
    /// The "browser" dialog page: shows the address the page that opened it put in
    /// MainPageDialogModel.WebUrl.
    /// </summary>
    public partial class AsDialogBlockBrowser : UserControl
    {
        public AsDialogBlockBrowser()
        {
            InitializeComponent();
        }
    }
}
