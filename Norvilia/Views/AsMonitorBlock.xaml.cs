/*
 * WPF UserControl whose constructor only loads its XAML content.
 */
using System.Windows.Controls;

namespace Norvilia.Views
{
    public partial class AsMonitorBlock : UserControl
    {
        public AsMonitorBlock()
        {
            InitializeComponent();
        }
    }
}
