/*
 * WPF UserControl code-behind whose constructor only builds the content declared in its XAML.
 */
using System.Windows.Controls;

namespace Norvilia.Views
{
    /// <summary>
    /// AsCalTopBlockSecond.xaml の相互作用ロジック
    /// </summary>
    public partial class AsCalTopBlockSecond : UserControl
    {
        public AsCalTopBlockSecond()
        {
            InitializeComponent();
        }
    }
}
