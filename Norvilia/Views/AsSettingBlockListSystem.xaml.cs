/*
 * WPF UserControl whose constructor only calls InitializeComponent for its XAML.
 */
using System.Windows.Controls;

namespace Norvilia.Views
{
    public partial class AsSettingBlockListSystem : UserControl
    {
        public AsSettingBlockListSystem()
        {
            InitializeComponent();
        }
    }
}
