/*
 * Code-behind for the message box host view; it only loads its XAML markup.
 */
using System.Reactive.Linq;
using System.Windows.Controls;

namespace Norvilia.Views {
    /// <summary>
    /// AsMessageBoxBlock.xaml の相互作用ロジック
    /// </summary>
    public partial class AsMessageBoxBlock : UserControl {
        public AsMessageBoxBlock() {
            InitializeComponent();
        }
    }
}
