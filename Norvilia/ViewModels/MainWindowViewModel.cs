/*
 * Backs the main window. Two title-bar menu flags are synchronized with the shared
 * MainPageTitlebarModel from construction on. The dialog visibility, dialog type and login message
 * properties are created only when the Loaded command runs, which resets them and then navigates
 * PageArea to a login page chosen by whether a config file exists. Options and About open the
 * dialog by writing its visibility and type into the shared dialog model. Every command and
 * synchronized property goes into one CompositeDisposable.
 */
using System;
using System.Reactive.Disposables;
using Prism.Mvvm;
using Prism.Regions;
using Reactive.Bindings;
using Reactive.Bindings.Extensions;
using Norvilia.Models;

namespace Norvilia.ViewModels
{
    [RegionMemberLifetime(KeepAlive = false)]
    public class MainWindowViewModel : BindableBase, IDisposable
    {

        //=============Property Definitions===============
        #region Fields

        #endregion

        #region ViewModel Property
        private string _title = "Microphone Array System Manager";
        public string Title
        {
            get
            {
                return _title;
            }
            set
            {
                SetProperty(ref _title, value);
            }
        }
        #endregion

        #region ReactiveCommands

        public ReactiveCommand Loaded { get; }
        public ReactiveCommand SelectMenuOption { get; }
        public ReactiveCommand SelectMenuAbout { get; }

        #endregion

        #region Reactive Properties
        public ReactiveProperty<bool> IsEnabledMenu { get; set; }
        public ReactiveProperty<bool> IsEnabledItemOptions { get; set; }
        public ReactiveProperty<bool> IsVisibleDialog { get; set; }
        public ReactiveProperty<string> Type { get; set; }
        public ReactiveProperty<string> MessageForLoginMain { get; set; }
        #endregion

        //=================================================
        #region Construction

        public MainWindowViewModel(IRegionManager rm, MainPageTitlebarModel titlebarModel, MainPageDialogModel dialogModel, LoginModel loginModel)
        {
            _regionManager = rm;
            _titlebarModel = titlebarModel;
            _dialogModel = dialogModel;
            _loginModel = loginModel;
            // ToReactivePropertyAsSynchronized works both ways: a change to the model's property
            // updates this one, and a value set here is written back to the model.
            IsEnabledMenu = _titlebarModel.IsEnabledMenu.ToReactivePropertyAsSynchronized(isEnabled => isEnabled.Value).AddTo(_disposables);
            IsEnabledItemOptions = _titlebarModel.IsEnabledItemOptions.ToReactivePropertyAsSynchronized(isEnabled => isEnabled.Value).AddTo(_disposables);
            Loaded = new ReactiveCommand().AddTo(_disposables);
            Loaded.Subscribe(() =>
            {
                // Created here rather than in the constructor, so these stay null until Loaded has
                // run; writing false and empty strings also resets the shared models that other
                // view models read.
                IsVisibleDialog = _dialogModel.IsVisibleDialog.ToReactivePropertyAsSynchronized(isVisible => isVisible.Value).AddTo(_disposables);
                IsVisibleDialog.Value = false;
                Type = _dialogModel.Type.ToReactivePropertyAsSynchronized(type => type.Value).AddTo(_disposables);
                Type.Value = "";
                MessageForLoginMain = _loginModel.MessageForLoginMain.ToReactivePropertyAsSynchronized(message => message.Value).AddTo(_disposables);
                MessageForLoginMain.Value = "";
                // Runs last because it may write MessageForLoginMain, which must exist by then.
                GoToLoginPage();
            });
            SelectMenuOption = new ReactiveCommand().AddTo(_disposables);
            SelectMenuOption.Subscribe(() => { SelectMenuOptionMain(); });
            SelectMenuAbout = new ReactiveCommand().AddTo(_disposables);
            SelectMenuAbout.Subscribe(() => { SelectMenuAboutMain(); });
        }
        /// <summary>
        /// Explicit implementation, so it is reached only through an IDisposable reference; it
        /// releases every command and synchronized property at once.
        /// </summary>
        void IDisposable.Dispose()
        {
            _disposables.Dispose();
        }
        #endregion

        #region Private Methods
        /// <summary>
        /// Before Loaded has run, both properties are null and this does nothing;
        /// SelectMenuAboutMain behaves the same.
        /// </summary>
        private void SelectMenuOptionMain()
        {
            if (IsVisibleDialog != null)
            {
                IsVisibleDialog.Value = true;
            }

            if (Type != null)
            {
                Type.Value = "options";
            }
        }

        private void SelectMenuAboutMain()
        {
            if (IsVisibleDialog != null)
            {
                IsVisibleDialog.Value = true;
            }

            if (Type != null)
            {
                Type.Value = "about";
            }
        }


        private void GoToLoginPage()
        {
            bool hasException = false;
            // The lambda sets hasException when HasConfigFileEx invokes it. A failure shows the
            // broken-config message and still goes to AsLoginPageMain. No file and no failure goes
            // to AsLoginPageInit. An existing file goes to AsLoginPageMain.
            bool hasConfigFile = _loginModel.HasConfigFileEx(() =>  { hasException = true; });
            if (hasException)
            {
                MessageForLoginMain.Value = KMessage_BrokenConfigFile;
            }
            if (!hasConfigFile && !hasException)
            {
                _regionManager.RequestNavigate("PageArea", "AsLoginPageInit");
                return;
            }
            _regionManager.RequestNavigate("PageArea", "AsLoginPageMain");
        }

        private readonly string KMessage_BrokenConfigFile = "Config file is broken.";
        #endregion

        private readonly CompositeDisposable _disposables = new CompositeDisposable();
        private readonly IRegionManager _regionManager;
        private readonly MainPageTitlebarModel _titlebarModel;
        private readonly MainPageDialogModel _dialogModel;
        private readonly LoginModel _loginModel;
    }
}
