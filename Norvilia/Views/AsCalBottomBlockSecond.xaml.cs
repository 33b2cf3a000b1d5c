/*
 * Code-behind for a user control; its content and layout come from the paired XAML.
 */
using System.Windows;
using System.Windows.Controls;

namespace Norvilia.Views
{
    /// <summary>
    /// AsCalBottomBlockSecond.xaml の相互作用ロジック
    /// </summary>
    public partial class AsCalBottomBlockSecond : UserControl
    {
        public AsCalBottomBlockSecond()
        {
            InitializeComponent();
        }
    }
}
