/*
 * WPF UserControl code-behind whose constructor only builds the content declared in its XAML.
 */
using System.Windows.Controls;

namespace Norvilia.Views
{
    /// <summary>
    /// AsCalibrationBlockFirst.xaml の相互作用ロジック
    /// </summary>
    public partial class AsCalibrationBlockFirst : UserControl
    {
        public AsCalibrationBlockFirst()
        {
            InitializeComponent();
        }
    }
}
