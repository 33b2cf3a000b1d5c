using System.Windows.Controls;

namespace Norvilia.Views
{
    public partial class AsImportBlockListSecond : UserControl
    {
        public AsImportBlockListSecond()
        {
            InitializeComponent();
        }
    }
}
