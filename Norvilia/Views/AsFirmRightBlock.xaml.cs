/*
 * WPF UserControl whose constructor only calls InitializeComponent for its XAML.
 */
using System.Windows.Controls;

namespace Norvilia.Views
{
    /// <summary>
    /// AsFirmRightBlock.xaml の相互作用ロジック
    /// </summary>
    public partial class AsFirmRightBlock : UserControl
    {
        public AsFirmRightBlock()
        {
            InitializeComponent();
        }
    }
}
