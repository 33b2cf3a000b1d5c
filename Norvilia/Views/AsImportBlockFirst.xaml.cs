/*
 * Code-behind for the first import page; it only builds the controls its markup declares.
 */
using System.Windows.Controls;

namespace Norvilia.Views
{
    /// <summary>
    /// AsImportBlockFirst.xaml の相互作用ロジック
    /// </summary>
    public partial class AsImportBlockFirst : UserControl
    {
        public AsImportBlockFirst()
        {
            InitializeComponent();
        }
    }
}
