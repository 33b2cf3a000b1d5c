/*
 * Shows and hides a dialog whose state lives in the shared MainPageDialogModel. IsVisibleDialog
 * and Type are two-way views of the model's properties. On Loaded, Type selects the pane to
 * navigate to in DialogContentArea. HideDialog turns visibility off, detaches for non-browser
 * dialogs and empties the region. With KeepAlive set to false, the region does not keep the view
 * once it is deactivated.
 */
using Norvilia.Models;
using Prism.Mvvm;
using Prism.Regions;
using Reactive.Bindings;
using Reactive.Bindings.Extensions;
using System;
using System.Reactive.Disposables;

namespace Norvilia.ViewModels
{
    /// <summary>
    /// AsDialogBlock の ViewModel
    /// </summary>
    [RegionMemberLifetime(KeepAlive = false)]
    public class AsDialogBlockViewModel : BindableBase, IDisposable
    {
        private readonly IRegionManager _regionManager;
        private readonly MainPageDialogModel _dialogModel;
        /// <summary>
        /// This field is set after the command handlers are wired, which is harmless because the
        /// handlers only read it when a command executes.
        /// </summary>
        private readonly CommonDialogDetachModel _commonDetachModel;

        public ReactiveProperty<bool> IsVisibleDialog { get; set; }
        public ReactiveCommand<System.Windows.RoutedEventArgs> Loaded { get; }
        public ReactiveCommand HideDialog { get; }

        public ReactiveProperty<string> Type { get; set; }

        private readonly CompositeDisposable _disposables = new CompositeDisposable();

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public AsDialogBlockViewModel(IRegionManager rm, MainPageDialogModel dialogModel, CommonDialogDetachModel commonDetachModel)
        {
            _regionManager = rm;
            _dialogModel = dialogModel;

            // ダイアログ
            IsVisibleDialog = _dialogModel.IsVisibleDialog
                .ToReactivePropertyAsSynchronized(isVisible => isVisible.Value)
                .AddTo(_disposables);

            // Setup ReactiveCommand
            Loaded = new ReactiveCommand<System.Windows.RoutedEventArgs>().AddTo(_disposables);
            Loaded.Subscribe(e =>
            {
                // Type stays null until this runs, so the switch below and HideDialog both depend
                // on the view having loaded.
                Type = _dialogModel.Type.ToReactivePropertyAsSynchronized(type => type.Value).AddTo(_disposables);

                switch (Type.Value)
                {
                    case "browser": _regionManager.RequestNavigate("DialogContentArea", "AsDialogBlockBrowser"); break;
                    case "options": _regionManager.RequestNavigate("DialogContentArea", "AsOptionPane"); break;
                    case "about":   _regionManager.RequestNavigate("DialogContentArea", "AsAboutPane"); break;
                }
            });

            // Setup ReactiveCommand
            HideDialog = new ReactiveCommand().AddTo(_disposables);
            HideDialog.Subscribe(() =>
            {
                // Writing false flows back to the model's IsVisibleDialog through the two-way
                // sync, so other views bound to the model also hide.
                if (IsVisibleDialog != null) { IsVisibleDialog.Value = false; }
                if (Type.Value != "browser") { _commonDetachModel.Detach(); }
                // Removes every view in the region, including the pane that Loaded navigated to.
                _regionManager.Regions["DialogContentArea"].RemoveAll();
            });

            _commonDetachModel = commonDetachModel;
        }
        /// <summary>
        /// Disposing breaks the two-way links, so later model changes no longer reach this
        /// instance.
        /// </summary>
        void IDisposable.Dispose() => _disposables.Dispose();
    }
}
