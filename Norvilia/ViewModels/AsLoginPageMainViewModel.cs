/*
 * Runs the returning-user login page. The user picks admin or user mode and, in admin mode, types
 * a password that the login model checks. A correct entry is stored in the shared password model,
 * and the region moves to the main page. A mismatch, or a failure reported by the model, is shown
 * through ErrorMessage. The Loaded command captures the page, and every handler that reads or
 * clears the password box relies on that having happened first.
 */
using Prism.Mvvm;
using Prism.Regions;
using Reactive.Bindings;
using Reactive.Bindings.Extensions;
using System;
using System.Reactive.Disposables;
using System.Windows;
using System.Windows.Controls;
using Norvilia.Views;
using Norvilia.Models;

namespace Norvilia.ViewModels
{
    /// <summary>
    /// With KeepAlive false, Prism removes this page's view from the region once navigation leaves
    /// it.
    /// </summary>
    [RegionMemberLifetime(KeepAlive = false)]
    public class AsLoginPageMainViewModel : BindableBase, IDisposable
    {
        // About PageNavigation.
        private readonly IRegionManager _regionManager;

        // About Titlebar.
        private readonly MainPageTitlebarModel _titlebarModel;

        // Reference for passing to the next page
        private AsLoginPageMain _loginPageMain;

        // Models.
        private readonly LoginModel _loginModel;
        private readonly CommonPasswordModel _passwordModel;

        // Reactive Commands.
        public ReactiveCommand<TextChangedEventArgs> PasswordChangedReactive { get; }
        public ReactivePropertySlim<bool> LoginButtonIsEnabled { get; }
        public ReactivePropertySlim<bool> PasswordTextBoxIsEnabled { get; }
        /// <summary>
        /// Assigned in the Loaded handler, so it is null until the page loads.
        /// </summary>
        public ReactiveProperty<bool> IsEnabledMenu { get; set; }
        public ReactiveCommand<RoutedEventArgs> Loaded { get; }
        public ReactiveCommand Click { get; }
        public ReactiveCommand AdminSelected { get; }
        public ReactiveCommand UserSelected { get; }
        public ReactiveProperty<string> ErrorMessage { get; set; }

        // Messages
        private readonly string KMessage_CryptokeyMismatch = "Password does not match.";
        private readonly string KMessage_BrokenConfigFile = "Config file is broken.";

        // Dispose-List
        private readonly CompositeDisposable _disposables = new System.Reactive.Disposables.CompositeDisposable();

        public AsLoginPageMainViewModel(IRegionManager rm, MainPageTitlebarModel titlebarModel,
            LoginModel loginModel, CommonPasswordModel passwordModel)
        {
            // Memory Leak
            GC.Collect();
            GC.WaitForPendingFinalizers();
            GC.Collect();

            #region Titlebar

            _titlebarModel = titlebarModel;

            Loaded = new ReactiveCommand<RoutedEventArgs>().AddTo(_disposables);
            Loaded.Subscribe(e =>
            {
                // CheckLoginButtonIsEnabled, ClickLoginButton and UserSelected all go through this
                // reference, so they need the page to have loaded.
                _loginPageMain = e.Source as AsLoginPageMain;
                // For screen load.
                IsEnabledMenu = _titlebarModel.IsEnabledMenu
                    .ToReactivePropertyAsSynchronized(isEnabled => isEnabled.Value).AddTo(_disposables);
                // Must follow the line above, which creates IsEnabledMenu; the two-way sync pushes
                // false into the shared title bar model.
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

            // For the button IsEnabled.
            LoginButtonIsEnabled = new ReactivePropertySlim<bool>(false).AddTo(_disposables);

            #endregion PasswordTextBoxChanged

            #region PageNavigation

            // Constructor dependencies
            _regionManager = rm;

            #endregion PageNavigation

            #region LoginButtonClicked

            Click = new ReactiveCommand().AddTo(_disposables);
            Click.Subscribe(() =>
            {
                // The guard keeps a command fired while the button is disabled from attempting a
                // login.
                if (LoginButtonIsEnabled.Value) ClickLoginButton();
            });

            #endregion LoginButtonClicked

            #region RadioButtonChanged

            AdminSelected = new ReactiveCommand().AddTo(_disposables);
            // These handlers use PasswordTextBoxIsEnabled, which is created further down; that
            // works because they run only when the commands fire after construction.
            AdminSelected.Subscribe(() =>
            {
                PasswordTextBoxIsEnabled.Value = true;
                CheckLoginButtonIsEnabled();
            });

            UserSelected = new ReactiveCommand().AddTo(_disposables);
            UserSelected.Subscribe(() =>
            {
                // User mode clears any typed password and locks the box, so the recheck below
                // finds it empty and disables the button.
                _loginPageMain.ClearPasswordBoxText();
                PasswordTextBoxIsEnabled.Value = false;
                CheckLoginButtonIsEnabled();
            });

            // Starts true, the same state AdminSelected sets.
            PasswordTextBoxIsEnabled = new ReactivePropertySlim<bool>(true).AddTo(_disposables);

            #endregion RadioButtonChanged

            _loginModel = loginModel;
            _passwordModel = passwordModel;
            // Two-way sync: text written here reaches the login model's message property, and
            // changes made by the model show on the page.
            ErrorMessage = _loginModel.MessageForLoginMain.ToReactivePropertyAsSynchronized(message => message.Value).AddTo(_disposables);
        }
        void IDisposable.Dispose()
        {
            _disposables.Dispose();
        }

        #region Titlebar

        private void ChangeEnabledTitlebar()
        {
            IsEnabledMenu.Value = false;
        }

        #endregion Titlebar

        #region PasswordTextBoxChanged

        private void PasswordChanged(TextChangedEventArgs e)
        {
            CheckLoginButtonIsEnabled();
        }

        /// <summary>
        /// An empty box gives false and any text gives true. The message is cleared on every check,
        /// so an earlier error disappears when the user edits or switches mode.
        /// </summary>
        private void CheckLoginButtonIsEnabled()
        {
            bool isEnabled = _loginPageMain.GetPasswordBoxText() != "";
            LoginButtonIsEnabled.Value = isEnabled;

            ErrorMessage.Value = "";
        }

        #endregion PasswordTextBoxChanged

        #region OnLoginButtonClicked

        /// <summary>
        /// The callback passed to the model sets hasException. It is checked before isCorrect, so a
        /// reported failure shows the broken-config message whatever the returned value. On
        /// success, the entered text itself is stored as the key.
        /// </summary>
        private void ClickLoginButton()
        {
            string hash = _loginPageMain.GetPasswordBoxText();
            bool hasException = false;
            bool isCorrect = _loginModel.CompareHashForLoginPageMain(hash,
                () =>
                {
                    hasException = true;
                }
            );
            if (hasException)
            {
                ErrorMessage.Value = KMessage_BrokenConfigFile;
            }
            else
            {
                if (isCorrect)
                {
                    // 参照情報を保持しておく
                    _passwordModel.SetCryptokey(hash);

                    // ページ遷移
                    _regionManager.RequestNavigate("PageArea", "AsMainPage");
                }
                else
                {
                    // The button stays enabled after a mismatch, so the user can retry without
                    // editing.
                    ErrorMessage.Value = KMessage_CryptokeyMismatch;
                }
            }
        }

        #endregion OnLoginButtonClicked

    }
}
