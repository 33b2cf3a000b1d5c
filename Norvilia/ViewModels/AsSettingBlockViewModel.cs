/*
 * Hosts the four setting tabs (name, audio, network and system) and swaps the page shown in the
 * SettingListArea region. Selecting a tab disables the tabs, shows the processing overlay and
 * records the page type in the group model, then starts that model's tree selection. Its callback
 * sets the matching IsChangeTo flag, which is two-way bound to a shared page-enable model. The
 * matching OnChangeTo command then clears the flag, re-enables the tabs, detaches layer-one view
 * models and navigates. Loaded creates the tab and overlay properties and selects the name tab, so
 * no tab command may run before it.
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
    /// <summary>
    /// Prism removes this view model from its region when it is navigated away, instead of keeping
    /// it alive.
    /// </summary>
    [RegionMemberLifetime(KeepAlive = false)]
    public class AsSettingBlockViewModel : BindableBase, IDisposable
    {
        private readonly CompositeDisposable _disposables = new CompositeDisposable();

        private readonly IRegionManager _regionManager;
        private readonly MainPageTreeModel _treeModel;
        private readonly MainPageTitlebarModel _titlebarModel;
        private readonly GroupSelectModel _groupSelectModel;
        private readonly MainPageProcessingModel _processingModel;
        private readonly MainPageTabGroupModel _tabGroupModel;
        private readonly SettingChangePageEnableModel _settingChangePageEnableModel;
        /// <summary>
        /// The layer-zero list holds this view model's own detach entry; the layer-one list is
        /// detached before each page navigation.
        /// </summary>
        private readonly CommonLayerZeroDetachModel _commonZeroDetachModel;
        private readonly CommonLayerOneDetachModel _commonOneDetachModel;

        void IDisposable.Dispose()
        {
            _disposables.Dispose();
        }

        /// <summary>
        /// These four stay null until Loaded runs; after that each is two-way bound to its model's
        /// property.
        /// </summary>
        public ReactiveProperty<bool> IsVisibleTree { get; set; }
        public ReactiveProperty<bool> IsEnabledItemOptions { get; set; }
        public ReactiveProperty<bool> IsVisibleProcessing { get; set; }
        public ReactiveProperty<bool> IsEnabledTab { get; set; }

        /// <summary>
        /// Each flag mirrors the page-enable model's flag for its page; it turns true when the tree
        /// selection for that page has completed.
        /// </summary>
        public ReactiveProperty<bool> IsChangeToNameArea { get; set; }
        public ReactiveProperty<bool> IsChangeToAudioArea { get; set; }
        public ReactiveProperty<bool> IsChangeToNetworkArea { get; set; }
        public ReactiveProperty<bool> IsChangeToSystemArea { get; set; }

        public ReactiveCommand Loaded { get; set; }

        /// <summary>
        /// Each command starts the PreChangeTo method for its page.
        /// </summary>
        public ReactiveCommand NameSelected { get; set; }
        public ReactiveCommand AudioSelected { get; set; }
        public ReactiveCommand NetworkSelected { get; set; }
        public ReactiveCommand SystemSelected { get; set; }

        /// <summary>
        /// Each command finishes a change: it resets the page's flag and navigates.
        /// </summary>
        public ReactiveCommand OnChangeToNameArea { get; set; }
        public ReactiveCommand OnChangeToAudioArea { get; set; }
        public ReactiveCommand OnChangeToNetworkArea { get; set; }
        public ReactiveCommand OnChangeToSystemArea { get; set; }

        public AsSettingBlockViewModel(
            IRegionManager rm,
            MainPageTreeModel treeModel,
            MainPageTitlebarModel titlebarModel,
            GroupSelectModel groupSelectModel,
            MainPageProcessingModel processingModel,
            MainPageTabGroupModel tabGroupModel,
            SettingChangePageEnableModel settingChangePageEnableModel,
            CommonLayerZeroDetachModel commonZeroDetachModel,
            CommonLayerOneDetachModel commonOneDetachModel)
        {
            _regionManager = rm;
            _treeModel = treeModel;
            _titlebarModel = titlebarModel;
            _groupSelectModel = groupSelectModel;
            _processingModel = processingModel;
            _tabGroupModel = tabGroupModel;
            _settingChangePageEnableModel = settingChangePageEnableModel;

            Loaded = new ReactiveCommand().AddTo(_disposables);
            Loaded.Subscribe(() =>
            {
                // If Loaded fires again, new synchronized properties replace these, and the old
                // ones stay in _disposables until Dispose.
                IsVisibleTree = _treeModel.IsVisibleTree.ToReactivePropertyAsSynchronized(isVisible => isVisible.Value).AddTo(_disposables);
                // Shows the tree and enables item options each time this page loads; both values
                // are written back to the shared models.
                IsVisibleTree.Value = true;

                IsEnabledItemOptions = _titlebarModel.IsEnabledItemOptions.ToReactivePropertyAsSynchronized(isEnabled => isEnabled.Value).AddTo(_disposables);
                IsEnabledItemOptions.Value = true;

                // The processing and tab properties keep the model's current value here;
                // PreChangeToNameArea sets them right after.
                IsVisibleProcessing = _processingModel.IsVisibleProcessing.ToReactivePropertyAsSynchronized(isVisible => isVisible.Value).AddTo(_disposables);

                IsEnabledTab = _tabGroupModel.IsEnabledTab.ToReactivePropertyAsSynchronized(isEnabled => isEnabled.Value).AddTo(_disposables);

                // The name page is the default, because each load starts a change to it.
                PreChangeToNameArea();
            });

            IsChangeToNameArea = _settingChangePageEnableModel.IsChangeToNameArea.ToReactivePropertyAsSynchronized(isChange => isChange.Value).AddTo(_disposables);
            // Clears any true value left in the shared model, so only a later selection sets it.
            IsChangeToNameArea.Value = false;

            OnChangeToNameArea = new ReactiveCommand().AddTo(_disposables);
            OnChangeToNameArea.Subscribe(() =>
            {
                ChangeToNameArea();
            });

            IsChangeToAudioArea = _settingChangePageEnableModel.IsChangeToAudioArea.ToReactivePropertyAsSynchronized(isChange => isChange.Value).AddTo(_disposables);
            IsChangeToAudioArea.Value = false;

            OnChangeToAudioArea = new ReactiveCommand().AddTo(_disposables);
            OnChangeToAudioArea.Subscribe(() =>
            {
                ChangeToAudioArea();
            });

            IsChangeToNetworkArea = _settingChangePageEnableModel.IsChangeToNetworkArea.ToReactivePropertyAsSynchronized(isChange => isChange.Value).AddTo(_disposables);
            IsChangeToNetworkArea.Value = false;

            OnChangeToNetworkArea = new ReactiveCommand().AddTo(_disposables);
            OnChangeToNetworkArea.Subscribe(() =>
            {
                ChangeToNetworkArea();
            });

            IsChangeToSystemArea = _settingChangePageEnableModel.IsChangeToSystemArea.ToReactivePropertyAsSynchronized(isChange => isChange.Value).AddTo(_disposables);
            IsChangeToSystemArea.Value = false;

            OnChangeToSystemArea = new ReactiveCommand().AddTo(_disposables);
            OnChangeToSystemArea.Subscribe(() =>
            {
                ChangeToSystemArea();
            });

            NameSelected = new ReactiveCommand().AddTo(_disposables);
            NameSelected.Subscribe(() =>
            {
                PreChangeToNameArea();
            });

            AudioSelected = new ReactiveCommand().AddTo(_disposables);
            AudioSelected.Subscribe(() =>
            {
                PreChangeToAudioArea();
            });

            NetworkSelected = new ReactiveCommand().AddTo(_disposables);
            NetworkSelected.Subscribe(() =>
            {
                PreChangeToNetworkArea();
            });

            SystemSelected = new ReactiveCommand().AddTo(_disposables);
            SystemSelected.Subscribe(() =>
            {
                PreChangeToSystemArea();
            });


            _commonZeroDetachModel = commonZeroDetachModel;
            _commonOneDetachModel = commonOneDetachModel;
            // Only the layer-zero list receives this entry; the layer-one model is kept only so
            // the ChangeTo methods can detach it.
            SettingBlockDetachModelInfo detachModelInfo = new SettingBlockDetachModelInfo { Target = this };
            _commonZeroDetachModel.DetachList.Add(detachModelInfo);
        }

        private void PreChangeToNameArea()
        {
            // The tabs stay disabled and the overlay stays shown until the group model calls back
            // through SelectedTree, which undoes both.
            IsEnabledTab.Value = false;
            IsVisibleProcessing.Value = true;
            // The page type is recorded before the tree selection starts.
            _groupSelectModel.CurrentPage = GroupSelectModel.PageType.KPage_SettingName;

            SelectedTree(() =>
            {
                // Writes true into the page-enable model; ChangeToNameArea clears it again.
                IsChangeToNameArea.Value = true;
            });
        }

        private void PreChangeToAudioArea()
        {
            IsEnabledTab.Value = false;
            IsVisibleProcessing.Value = true;
            _groupSelectModel.CurrentPage = GroupSelectModel.PageType.KPage_SettingAudio;

            SelectedTree(() =>
            {
                IsChangeToAudioArea.Value = true;
            });
        }

        private void PreChangeToNetworkArea()
        {
            IsEnabledTab.Value = false;
            IsVisibleProcessing.Value = true;
            _groupSelectModel.CurrentPage = GroupSelectModel.PageType.KPage_SettingNetwork;

            SelectedTree(() =>
            {
                IsChangeToNetworkArea.Value = true;
            });
        }

        private void PreChangeToSystemArea()
        {
            IsEnabledTab.Value = false;
            IsVisibleProcessing.Value = true;
            _groupSelectModel.CurrentPage = GroupSelectModel.PageType.KPage_SettingSystem;

            SelectedTree(() =>
            {
                IsChangeToSystemArea.Value = true;
            });
        }

        private void ChangeToNameArea()
        {
            // Cleared first so that the next selection of this page changes the flag from false to
            // true again.
            IsChangeToNameArea.Value = false;

            IsEnabledTab.Value = true;
            IsVisibleProcessing.Value = false;

            // Detaches the layer-one view models before the next page is requested.
            // AsSettingBlockSystemViewModel is one of them, and its entry nulls its commands and
            // flags.
            _commonOneDetachModel.Detach();
            // Navigates by view name; the other three ChangeTo methods differ only in the flag
            // they clear and the view they request.
            _regionManager.RequestNavigate("SettingListArea", "AsSettingBlockName");
        }

        private void ChangeToAudioArea()
        {
            // Same steps as ChangeToNameArea, for the audio page.
            IsChangeToAudioArea.Value = false;

            IsEnabledTab.Value = true;
            IsVisibleProcessing.Value = false;

            _commonOneDetachModel.Detach();
            _regionManager.RequestNavigate("SettingListArea", "AsSettingBlockAudio");
        }

        private void ChangeToNetworkArea()
        {
            // Same steps as ChangeToNameArea, for the network page.
            IsChangeToNetworkArea.Value = false;

            IsEnabledTab.Value = true;
            IsVisibleProcessing.Value = false;

            _commonOneDetachModel.Detach();
            _regionManager.RequestNavigate("SettingListArea", "AsSettingBlockNetwork");
        }

        private void ChangeToSystemArea()
        {
            // Same steps as ChangeToNameArea, for the system page.
            IsChangeToSystemArea.Value = false;

            IsEnabledTab.Value = true;
            IsVisibleProcessing.Value = false;

            _commonOneDetachModel.Detach();
            _regionManager.RequestNavigate("SettingListArea", "AsSettingBlockSystem");
        }

        /// <summary>
        /// Example: NameSelected turns the tabs off and the overlay on. When the group model calls
        /// back, IsChangeToNameArea becomes true first, then the tabs are re-enabled and the
        /// overlay hidden. ChangeToNameArea sets these two values the same way again.
        /// </summary>
        private void SelectedTree(Action callback)
        {
            _groupSelectModel.SelectedTree(() =>
            {
                callback.Invoke();

                IsEnabledTab.Value = true;
                IsVisibleProcessing.Value = false;
            });
        }

    }

    /// <summary>
    /// Registered in the layer-zero list by AsSettingBlockViewModel. It sets all 17 public
    /// properties of the target to null and leaves its disposables and models untouched.
    /// </summary>
    public class SettingBlockDetachModelInfo : CommonDetachModelInfo
    {
        public override void DetachProc(object target)
        {
            // The cast requires the target to be an AsSettingBlockViewModel, which the constructor
            // sets on registration.
            AsSettingBlockViewModel viewModel = (AsSettingBlockViewModel)target;
            viewModel.IsVisibleTree = null;
            viewModel.IsEnabledItemOptions = null;
            viewModel.IsVisibleProcessing = null;
            viewModel.IsEnabledTab = null;

            viewModel.IsChangeToNameArea = null;
            viewModel.IsChangeToAudioArea = null;
            viewModel.IsChangeToNetworkArea = null;
            viewModel.IsChangeToSystemArea = null;

            viewModel.Loaded = null;

            viewModel.NameSelected = null;
            viewModel.AudioSelected = null;
            viewModel.NetworkSelected = null;
            viewModel.SystemSelected = null;

            viewModel.OnChangeToNameArea = null;
            viewModel.OnChangeToAudioArea = null;
            viewModel.OnChangeToNetworkArea = null;
            viewModel.OnChangeToSystemArea = null;
        }
    }
}
