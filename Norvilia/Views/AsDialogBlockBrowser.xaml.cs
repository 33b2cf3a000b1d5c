using System.Windows.Controls;
using Norvilia.ViewModels;

namespace Norvilia.Views
{
    /// <summary>
    /// The "browser" dialog page: shows the device's page at the address the page that opened it
    /// put in MainPageDialogModel.WebUrl.
    /// </summary>
    public partial class AsDialogBlockBrowser : UserControl
    {
        public AsDialogBlockBrowser()
        {
            InitializeComponent();
            // WebBrowser.Source cannot be bound, so the page is opened once the view model is set.
            Loaded += (s, e) => Browser.Navigate(((AsDialogBlockBrowserViewModel)DataContext).WebUrl.Value);
        }
    }
}
