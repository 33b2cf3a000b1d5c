/*
 * Code-behind for a user control whose content comes wholly from its XAML markup.
 */
using System.Windows.Controls;

namespace Norvilia.Views
{
    /// <summary>
    /// AsCalBottomBlockFirst.xaml の相互作用ロジック
    /// </summary>
    public partial class AsCalBottomBlockFirst : UserControl
    {
        public AsCalBottomBlockFirst()
        {
            InitializeComponent();
        }
    }
}
