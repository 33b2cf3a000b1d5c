/*
 * Runs the first-time password setup page. The user types a password twice. When both entries
 * match and pass the format and character-mix rules, the password is stored in the shared password
 * model, written to config through the login model, and the region moves to the main page.
 * Text-change commands keep two emptiness flags that enable the button. The Loaded command
 * captures the page so the click handler can read the actual passwords.
 */
using Prism.Mvvm;
using Prism.Regions;
using Reactive.Bindings;
using Reactive.Bindings.Extensions;
using System;
using System.Reactive.Disposables;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using Norvilia.Views;
using Norvilia.Models;
using System.Reactive.Linq;
using TextBox = System.Windows.Controls.TextBox;

namespace Norvilia.ViewModels
{
    /// <summary>
    /// With KeepAlive false, Prism removes this page's view from the region once navigation leaves
    /// it.
    /// </summary>
    [RegionMemberLifetime(KeepAlive = false)]
    public class AsLoginPageInitViewModel : BindableBase, IDisposable
    {
        // About PageNavigation.
        private readonly IRegionManager _regionManager;

        // About Titlebar.
        private readonly MainPageTitlebarModel _titlebarModel;

        // About PasswordChanged.
        private bool _hasText;
        /// <summary>
        /// Set from the confirm box's text-change event; the button needs both this and _hasText to
        /// be true.
        /// </summary>
        private bool _hasTextConfirm;
        /// <summary>
        /// Captured from the Loaded event source and null until then; ClickLoginButton reads both
        /// passwords through it.
        /// </summary>
        private AsLoginPageInit _loginPageInit;

        // Models.
        private readonly LoginModel _loginModel;
        private readonly CommonPasswordModel _passwordModel;

        // Reactive Commands.
        public ReactiveCommand<TextChangedEventArgs> PasswordChangedReactive { get; }
        public ReactiveCommand<TextChangedEventArgs> ConfirmPasswordChangedReactive { get; }
        public ReactivePropertySlim<bool> LoginButtonIsEnabled { get; }
        public ReactivePropertySlim<string> ErrorMessage { get; }
        public ReactiveProperty<bool> IsEnabledMenu { get; set; }
        public ReactiveCommand<RoutedEventArgs> Loaded { get; }
        public ReactiveCommand Click { get; }

        // Dispose-List
        private readonly CompositeDisposable _disposables = new System.Reactive.Disposables.CompositeDisposable();

        // Messages
        private readonly string KMessage_NotSame = "The password and the confirm password do not match.";
        private readonly string KMessage_ValidationFail = "Invalid entry.";

        /// <summary>
        /// Every command and property is added to _disposables, so one Dispose call ends all
        /// subscriptions, including the title bar sync created later in Loaded.
        /// </summary>
        public AsLoginPageInitViewModel(IRegionManager rm, MainPageTitlebarModel titlebarModel,
            LoginModel loginModel, CommonPasswordModel passwordModel)
        {
            // Memory Leak
            GC.Collect();
            GC.WaitForPendingFinalizers();
            GC.Collect();

            #region Titlebar

            _titlebarModel = titlebarModel;

            Loaded = new ReactiveCommand<RoutedEventArgs>().AddTo(_disposables);
            // The synchronized property is two-way, so the false written in ChangeEnabledTitlebar
            // flows back into the shared title bar model. IsEnabledMenu exists only after this
            // runs, so ChangeEnabledTitlebar must follow it.
            Loaded.Subscribe(e =>
            {
                _loginPageInit = e.Source as AsLoginPageInit;
                // For screen load.
                IsEnabledMenu = _titlebarModel.IsEnabledMenu
                    .ToReactivePropertyAsSynchronized(isEnabled => isEnabled.Value).AddTo(_disposables);
                ChangeEnabledTitlebar();
            });

            #endregion Titlebar

            #region PasswordTextBoxChanged

            PasswordChangedReactive = new ReactiveCommand<TextChangedEventArgs>().AddTo(_disposables);
            PasswordChangedReactive.Subscribe(e =>
            {
                // Enabled/Disabled button by the password null check.
                PasswordChanged(e);
            });
            ConfirmPasswordChangedReactive = new ReactiveCommand<TextChangedEventArgs>().AddTo(_disposables);
            ConfirmPasswordChangedReactive.Subscribe(e =>
            {
                // Enabled/Disabled button by the password null check.
                ConfirmPasswordChanged(e);
            });

            // For the button IsEnabled.
            LoginButtonIsEnabled = new ReactivePropertySlim<bool>(false).AddTo(_disposables);

            ErrorMessage = new ReactivePropertySlim<string>("").AddTo(_disposables);

            #endregion PasswordTextBoxChanged

            #region PageNavigation

            // Constructor dependencies
            _regionManager = rm;

            #endregion PageNavigation

            #region LoginButtonClicked

            Click = new ReactiveCommand().AddTo(_disposables);
            // The enabled check is repeated here, so a command fired while the button is disabled,
            // such as after an error, does nothing.
            Click.Subscribe(() =>
            {
                if (LoginButtonIsEnabled.Value) ClickLoginButton();
            });

            _loginModel = loginModel;
            _passwordModel = passwordModel;

            #endregion LoginButtonClicked
        }

        #region Titlebar

        private void ChangeEnabledTitlebar()
        {
            IsEnabledMenu.Value = false;
        }

        #endregion Titlebar

        #region PasswordTextBoxChanged

        /// <summary>
        /// Only whether the source's text is empty is kept; the password itself is read from the
        /// page when the button is clicked.
        /// </summary>
        private void PasswordChanged(TextChangedEventArgs e)
        {
            var sourceTextBox = e.Source as PasswordTextBox;
            _hasText = ((TextBox)sourceTextBox).Text != "";
            PasswordChangedMain();
        }

        private void ConfirmPasswordChanged(TextChangedEventArgs e)
        {
            var sourceTextBox = e.Source as PasswordTextBox;
            _hasTextConfirm = ((TextBox)sourceTextBox).Text != "";
            PasswordChangedMain();
        }

        /// <summary>
        /// Example: first box "abc" and confirm box empty gives false; filling the confirm box then
        /// gives true. Any keystroke in either box clears the error text.
        /// </summary>
        private void PasswordChangedMain()
        {
            LoginButtonIsEnabled.Value = (_hasText && _hasTextConfirm) ? true : false;
            ErrorMessage.Value = "";
        }

        /// <summary>
        /// Explicit implementation, so it is reachable only through an IDisposable reference.
        /// </summary>
        void IDisposable.Dispose()
        {
            _disposables.Dispose();
        }

        #endregion PasswordTextBoxChanged

        #region OnLoginButtonClicked

        /// <summary>
        /// First both entries must match exactly, then ValidationCheck must pass. Either failure
        /// disables the button and sets ErrorMessage, and both stay that way until the next edit
        /// runs PasswordChangedMain.
        /// </summary>
        private void ClickLoginButton()
        {
            // 入力値（で使用する予定のパスワード）
            string cryptokey = _loginPageInit.GetPasswordBoxText();
            string confirm = _loginPageInit.GetConfirmPasswordBoxText();
            // 二つが違ったら、書き込み処理に移らない。
            if (cryptokey!=confirm)
            {
                // エラー表示
                LoginButtonIsEnabled.Value = false;
                ErrorMessage.Value = KMessage_NotSame;
            }
            else if (ValidationCheck(cryptokey))
            {
                // cryptkey を持たせて次Pageに渡す。
                GotoMainPage(cryptokey);
            }
            else
            {
                // エラー表示
                LoginButtonIsEnabled.Value = false;
                ErrorMessage.Value = KMessage_ValidationFail;
            }
        }

        /// <summary>
        /// Navigation is requested last, after the key is stored in the password model and written
        /// to config.
        /// </summary>
        private void GotoMainPage(string cryptokey)
        {
            // 参照情報を保持しておく
            _passwordModel.SetCryptokey(cryptokey);

            // コンフィグファイルを書く
            _loginModel.WriteConfigForLoginPageInit(cryptokey);

            // ページ遷移
            _regionManager.RequestNavigate("PageArea", "AsMainPage");
        }

        /// <summary>
        /// The regex runs first and short-circuits, so the mix check sees only 8–64 character
        /// strings from the allowed set.
        /// </summary>
        private bool ValidationCheck(string password)
        {
            if (!ValidationCheck_Regex(password)) return false;
            return ValidationCheck_MixCharType(password);
        }

        // 正規表現で一次チェック（入力制限文字列）
        private bool ValidationCheck_Regex(string password)
        {
            // 半角英数記号8桁以上64桁以下でなければならない
            var regex = new Regex(@"^([a-zA-Z0-9!$%'()=\-~\^|@`\[{}\]_\/?<>+*.]{8,64})$");
            // The anchors require the whole string to match. "Abcdef12" (8 characters) matches.
            // "Abc12" is too short, and "Abcdef1#" fails because '#' is outside the class.
            return regex.IsMatch(password);
        }

        /// <summary>
        /// Requires at least one uppercase letter, one lowercase letter and one digit; symbols are
        /// allowed but not required. "abcdef12" fails for lacking an uppercase letter.
        /// </summary>
        private bool ValidationCheck_MixCharType(string password)
        {
            bool containsAlphabetLarge = false;
            bool containsAlphabetLittle = false;
            bool containsNumeral = false;

            foreach (char c in password)
            {
                if ('A' <= c && c <= 'Z')
                {
                    containsAlphabetLarge = true;
                }
                else if ('a' <= c && c <= 'z')
                {
                    containsAlphabetLittle = true;
                }
                else if ('0' <= c && c <= '9')
                {
                    containsNumeral = true;
                }
            }

            bool result = false;

            if (containsAlphabetLarge
                && containsAlphabetLittle
                && containsNumeral)
            {
                result = true;
            }
            return result;
        }

        #endregion OnLoginButtonClicked

    }
}
