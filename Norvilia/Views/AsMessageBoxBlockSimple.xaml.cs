using System.Windows.Controls;

namespace Norvilia.Views {
    /// <summary>
    /// The message shown inside AsMessageBoxBlock, whose OK button closes it.
    /// </summary>
    public partial class AsMessageBoxBlockSimple : UserControl {
        public AsMessageBoxBlockSimple() {
            InitializeComponent();
        }
    }
}
