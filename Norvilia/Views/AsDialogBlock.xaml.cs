using System.Windows.Controls;

namespace Norvilia.Views
{
    /// <summary>
    /// ダイアログブロックの GUI ロジック
    /// </summary>
    public partial class AsDialogBlock : UserControl
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public AsDialogBlock()
        {
            // Builds the ContentControl named DialogContentArea, whose name matches the region the
            // view model navigates into.
            InitializeComponent();
        }
    }
}
