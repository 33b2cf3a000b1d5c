/*
 * Code-behind that exposes the two password boxes' contents, so the setup view model can compare
 * and validate them when the button is clicked.
 */
using System.Windows.Controls;

namespace Norvilia.Views
{
    /// <summary>
    /// AsLoginPageInit.xaml の相互作用ロジック
    /// </summary>
    public partial class AsLoginPageInit : UserControl
    {
        public AsLoginPageInit()
        {
            InitializeComponent();
        }

        #region Public Method

        public string GetPasswordBoxText()
        {
            return PasswordBox.Password;
        }

        public string GetConfirmPasswordBoxText()
        {
            return ConfirmPasswordBox.Password;
        }

        #endregion Public Method
    }
}
