/*
 * Code-behind for the AsProcessingBlock control; it only loads its XAML.
 */
using System.Windows.Controls;

namespace Norvilia.Views
{
    public partial class AsProcessingBlock : UserControl
    {
        public AsProcessingBlock()
        {
            InitializeComponent();
        }
    }
}
