/*
 * Drives a dialog overlay from the shared MainPageDialogModel. Visibility is mirrored two ways
 * with the model. Loading the view picks the pane shown in the DialogContentArea region from the
 * model's Type, and hiding clears that region. Type is created only when Loaded fires, so
 * HideDialog relies on Loaded having run first. The explicit Dispose releases every subscription
 * and synchronized property kept in _disposables.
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
    /// AsDialogBlockOutClose の ViewModel
    /// </summary>
    [RegionMemberLifetime(KeepAlive = false)]
    public class AsDialogBlockOutCloseViewModel : BindableBase, IDisposable
    {
        private readonly IRegionManager _regionManager;
        private readonly MainPageDialogModel _dialogModel;
        /// <summary>
        /// Assigned at the end of the constructor; the HideDialog handler reads this field when it
        /// runs, not when it is subscribed.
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
        public AsDialogBlockOutCloseViewModel(IRegionManager rm, MainPageDialogModel dialogModel, CommonDialogDetachModel commonDetachModel)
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
                // A new synchronized property is created on each Loaded event and added to
                // _disposables, so earlier ones stay alive until Dispose.
                Type = _dialogModel.Type.ToReactivePropertyAsSynchronized(type => type.Value).AddTo(_disposables);

                // A Type other than the three cases leaves the region unchanged; for example,
                // "about" shows AsAboutPane.
                switch (Type.Value)
                {
                    case "browser": _regionManager.RequestNavigate("DialogContentArea", "AsDialogBlockBrowser"); break;
                    case "options": _regionManager.RequestNavigate("DialogContentArea", "AsOptionPane"); break;
                    case "about": _regionManager.RequestNavigate("DialogContentArea", "AsAboutPane"); break;
                }
            });

            // Setup ReactiveCommand
            HideDialog = new ReactiveCommand().AddTo(_disposables);
            HideDialog.Subscribe(() =>
            {
                if (IsVisibleDialog != null) { IsVisibleDialog.Value = false; }
                // Only "browser" skips the detach step, so "options", "about" or any other value
                // runs it.
                if (Type.Value != "browser") { _commonDetachModel.Detach(); }
                _regionManager.Regions["DialogContentArea"].RemoveAll();
            });

            _commonDetachModel = commonDetachModel;
        }
        void IDisposable.Dispose() => _disposables.Dispose();
    }
}
