/*
 * Code-behind that lets the login view model read the single password box, and clear it when user
 * mode is chosen.
 */
using System.Windows.Controls;

namespace Norvilia.Views
{
    /// <summary>
    /// AsLoginPageMain.xaml の相互作用ロジック
    /// </summary>
    public partial class AsLoginPageMain : UserControl
    {
        public AsLoginPageMain()
        {
            InitializeComponent();
        }

        #region PublicMethod

        public string GetPasswordBoxText()
        {
            return PasswordBox.Password;
        }

        public void ClearPasswordBoxText()
        {
            PasswordBox.Password = "";
        }

        #endregion PublicMethod
    }
}
