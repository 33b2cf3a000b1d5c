/*
 * WPF UserControl code-behind whose constructor only builds the content declared in its XAML.
 */
using System.Windows.Controls;

namespace Norvilia.Views
{
    /// <summary>
    /// AsCalTopBlockFirst.xaml の相互作用ロジック
    /// </summary>
    public partial class AsCalTopBlockFirst : UserControl
    {
        public AsCalTopBlockFirst()
        {
            InitializeComponent();
        }
    }
}
