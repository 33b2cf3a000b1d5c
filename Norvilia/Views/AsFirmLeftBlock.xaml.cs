/*
 * WPF UserControl whose constructor only calls InitializeComponent for its XAML.
 */
using System.Windows.Controls;

namespace Norvilia.Views
{
    /// <summary>
    /// AsFirmLeftBlock.xaml の相互作用ロジック
    /// </summary>
    public partial class AsFirmLeftBlock : UserControl
    {
        public AsFirmLeftBlock()
        {
            InitializeComponent();
        }
    }
}
