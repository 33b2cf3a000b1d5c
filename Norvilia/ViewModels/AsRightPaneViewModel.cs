/*
 * Drives the tab strip of a right-hand pane: each tab click swaps the view shown in the "TabBlock"
 * region and either fills or empties a side "RightRightBlock" region. Most of the view model's
 * properties are two-way mirrors of shared model properties. A tab change here can change state
 * read by other view models using the same models. Most tab switches run in two steps. A click
 * command locks the tabs, shows the processing indicator, detaches, sets the current page type and
 * starts a tree operation on the group-select model. That operation's callback raises an
 * IsChangeTo* flag, and the matching OnChangeTo* command runs the ChangeTo* method that navigates
 * and clears the flag. The Setting tab skips the tree step and navigates at once.
 */
using System;
using System.Reactive.Disposables;
using System.Windows;
using Norvilia.Models;
using Prism.Mvvm;
using Prism.Regions;
using Reactive.Bindings;
using Reactive.Bindings.Extensions;

namespace Norvilia.ViewModels
{
    /// <summary>
    /// With KeepAlive off, Prism drops this view from its region when navigation leaves it, so each
    /// return to the pane builds a fresh instance and runs the constructor's flag resets again.
    /// </summary>
    [RegionMemberLifetime(KeepAlive = false)]
    public class AsRightPaneViewModel : BindableBase, IDisposable
    {
        /// <summary>
        /// Used for the "TabBlock" and "RightRightBlock" regions.
        /// </summary>
        private readonly IRegionManager _regionManager;
        private readonly MainPageRightRightModel _rightRightModel;
        private readonly GroupSelectModel _groupSelectModel;
        private readonly CommonJsonModel _jsonModel;
        private readonly MainPageRefreshModel _refreshModel;
        private readonly MainPageTabGroupModel _tabGroupModel;
        private readonly MainPageProcessingModel _processingModel;
        private readonly MainPageChangePageEnableModel _changePageEnableModel;
        /// <summary>
        /// Detach runs before the page type changes in every Pre* method and in
        /// ChangeToSettingBlock, but not in the ChangeTo* completion methods or InitMonitorBlock.
        /// </summary>
        private readonly CommonLayerZeroDetachModel _commonDetachModel;

        /// <summary>
        /// Holds 400 pixels while the firmware tab shows its right block, and 0 after
        /// ClearRightRightBlock empties that region.
        /// </summary>
        public ReactiveProperty<GridLength> RightRightBlockWidth { get; set; }
        public ReactiveProperty<bool> IsEnabledRefreshButton { get; set; }

        /* TabGroup */
        public ReactiveProperty<bool> IsCheckedTabMonitor { get; set; }
        public ReactiveProperty<bool> IsCheckedTabSetting { get; set; }
        public ReactiveProperty<bool> IsCheckedTabCalibration { get; set; }
        public ReactiveProperty<bool> IsCheckedTabFirmware { get; set; }
        public ReactiveProperty<bool> IsCheckedTabSearch { get; set; }
        public ReactiveProperty<bool> IsCheckedTabImport { get; set; }
        public ReactiveProperty<bool> IsCheckedTabExport { get; set; }
        /// <summary>
        /// Set false while a switch is in progress and true again when the tree callback or a
        /// ChangeTo* method finishes it.
        /// </summary>
        public ReactiveProperty<bool> IsEnabledTab { get; set; }
        /// <summary>
        /// Created in the Loaded handler rather than the constructor, so it stays null until Loaded
        /// has run.
        /// </summary>
        public ReactiveProperty<bool> IsVisibleProcessing { get; set; }
        public ReactiveCommand Loaded { get; }
        public ReactiveCommand MonitorClick { get; }
        public ReactiveCommand SettingClick { get; }
        public ReactiveCommand CalibrationClick { get; }
        public ReactiveCommand FirmwareClick { get; }
        public ReactiveCommand SearchClick { get; }
        public ReactiveCommand ImportClick { get; }
        public ReactiveCommand ExportClick { get; }

        /* ChangePageEnable */
        public ReactiveProperty<bool> IsChangeToMonitor { get; set; }
        public ReactiveProperty<bool> IsChangeToCalibration { get; set; }
        public ReactiveProperty<bool> IsChangeToFirmware { get; set; }
        public ReactiveProperty<bool> IsChangeToSearch { get; set; }
        public ReactiveProperty<bool> IsChangeToImport { get; set; }
        public ReactiveProperty<bool> IsChangeToExport { get; set; }
        public ReactiveCommand OnChangeToMonitor { get; }
        public ReactiveCommand OnChangeToCalibration { get; }
        public ReactiveCommand OnChangeToFirmware { get; }
        public ReactiveCommand OnChangeToSearch { get; }
        public ReactiveCommand OnChangeToImport { get; }
        public ReactiveCommand OnChangeToExport { get; }

        /// <summary>
        /// Owns every subscription and synchronized property created here, including the pair
        /// created on each Loaded run, and releases them together in Dispose.
        /// </summary>
        private readonly CompositeDisposable _disposables = new CompositeDisposable();


        public AsRightPaneViewModel(
            IRegionManager rm,
            MainPageRightRightModel rightRightModel,
            GroupSelectModel groupSelectModel,
            MainPageRefreshModel refreshModel,
            CommonJsonModel jsonModel,
            MainPageTabGroupModel tabGroupModel,
            MainPageProcessingModel processingModel,
            MainPageChangePageEnableModel changePageEnableModel,
            CommonLayerZeroDetachModel commonDetachModel
        )
        {
            /* Common */
            _regionManager = rm;
            _rightRightModel = rightRightModel;
            _tabGroupModel = tabGroupModel;
            _processingModel = processingModel;
            _changePageEnableModel = changePageEnableModel;
            // ToReactivePropertyAsSynchronized links this property to the model property's Value
            // both ways. Writes here reach the shared model, and model changes show up here.
            RightRightBlockWidth = _rightRightModel.RightRightBlockWidth
                .ToReactivePropertyAsSynchronized(width => width.Value).AddTo(_disposables);

            /* TabGroup */
            IsCheckedTabMonitor = _tabGroupModel.IsCheckedTabMonitor
                .ToReactivePropertyAsSynchronized(isChecked => isChecked.Value).AddTo(_disposables);
            IsCheckedTabSetting = _tabGroupModel.IsCheckedTabSetting
                .ToReactivePropertyAsSynchronized(isChecked => isChecked.Value).AddTo(_disposables);
            IsCheckedTabCalibration = _tabGroupModel.IsCheckedTabCalibration
                .ToReactivePropertyAsSynchronized(isChecked => isChecked.Value).AddTo(_disposables);
            IsCheckedTabFirmware = _tabGroupModel.IsCheckedTabFirmware
                .ToReactivePropertyAsSynchronized(isChecked => isChecked.Value).AddTo(_disposables);
            IsCheckedTabSearch = _tabGroupModel.IsCheckedTabSearch
                .ToReactivePropertyAsSynchronized(isChecked => isChecked.Value).AddTo(_disposables);
            IsCheckedTabImport = _tabGroupModel.IsCheckedTabImport
                .ToReactivePropertyAsSynchronized(isChecked => isChecked.Value).AddTo(_disposables);
            IsCheckedTabExport = _tabGroupModel.IsCheckedTabExport
                .ToReactivePropertyAsSynchronized(isChecked => isChecked.Value).AddTo(_disposables);
            IsEnabledTab = _tabGroupModel.IsEnabledTab
                .ToReactivePropertyAsSynchronized(isEnabled => isEnabled.Value).AddTo(_disposables);


            // Loaded must run before any tab command fires, because the Pre* and ChangeTo* methods
            // write IsVisibleProcessing and IsEnabledRefreshButton, which are only assigned in
            // this handler.
            Loaded = new ReactiveCommand().AddTo(_disposables);
            Loaded.Subscribe(() =>
            {
                /* TabGroup */
                IsVisibleProcessing = _processingModel.IsVisibleProcessing
                    .ToReactivePropertyAsSynchronized(isVisible => isVisible.Value).AddTo(_disposables);
                IsEnabledRefreshButton = _refreshModel.IsEnabledButton
                    .ToReactivePropertyAsSynchronized(isEnabled => isEnabled.Value).AddTo(_disposables);

                /* 起動画面の割当(モニタ or 起動準備) */
                if (HasTreeItem())
                {
                    IsCheckedTabMonitor.Value = true;
                    InitMonitorBlock();
                }
                else
                {
                    IsCheckedTabSearch.Value = true;
                    InitSearchBlockLaunch();
                }
            });


            /* TabGroup */
            MonitorClick = new ReactiveCommand().AddTo(_disposables);
            // Monitor, Calibration, Firmware, Search, Import and Export clicks only start the
            // first step of a switch. Setting is the exception and navigates at once.
            MonitorClick.Subscribe(() => { PreChangeToMonitorBlock(); });

            SettingClick = new ReactiveCommand().AddTo(_disposables);
            SettingClick.Subscribe(() => { ChangeToSettingBlock(); });

            CalibrationClick = new ReactiveCommand().AddTo(_disposables);
            CalibrationClick.Subscribe(() => { PreChangeToCalibrationBlock(); });

            FirmwareClick = new ReactiveCommand().AddTo(_disposables);
            FirmwareClick.Subscribe(() => { PreChangeToFirmwareBlock(); });

            SearchClick = new ReactiveCommand().AddTo(_disposables);
            SearchClick.Subscribe(() => { PreChangeToSearchBlockLaunch(); });

            ImportClick = new ReactiveCommand().AddTo(_disposables);
            ImportClick.Subscribe(() => { PreChangeToImportBlockFirst(); });

            ExportClick = new ReactiveCommand().AddTo(_disposables);
            ExportClick.Subscribe(() => { PreChangeToExportBlock(); });


            /* ChangePageEnable */
            _groupSelectModel = groupSelectModel;
            _jsonModel = jsonModel;
            _refreshModel = refreshModel;

            IsChangeToMonitor = _changePageEnableModel.IsChangeToMonitor
                .ToReactivePropertyAsSynchronized(isChange => isChange.Value).AddTo(_disposables);
            // Lowers the shared flag that the synchronization just copied in, so a flag left
            // raised in the model is not carried into this instance.
            IsChangeToMonitor.Value = false;
            OnChangeToMonitor = new ReactiveCommand().AddTo(_disposables);
            OnChangeToMonitor.Subscribe(() => { ChangeToMonitorBlock(); });

            IsChangeToCalibration = _changePageEnableModel.IsChangeToCalibration
                .ToReactivePropertyAsSynchronized(isChange => isChange.Value).AddTo(_disposables);
            IsChangeToCalibration.Value = false;
            OnChangeToCalibration = new ReactiveCommand().AddTo(_disposables);
            OnChangeToCalibration.Subscribe(() => { ChangeToCalibrationBlock(); });

            IsChangeToFirmware = _changePageEnableModel.IsChangeToFirmware
                .ToReactivePropertyAsSynchronized(isChange => isChange.Value).AddTo(_disposables);
            IsChangeToFirmware.Value = false;
            OnChangeToFirmware = new ReactiveCommand().AddTo(_disposables);
            OnChangeToFirmware.Subscribe(() => { ChangeToFirmwareBlock(); });

            IsChangeToSearch = _changePageEnableModel.IsChangeToSearch
                .ToReactivePropertyAsSynchronized(isChange => isChange.Value).AddTo(_disposables);
            IsChangeToSearch.Value = false;
            OnChangeToSearch = new ReactiveCommand().AddTo(_disposables);
            OnChangeToSearch.Subscribe(() => { ChangeToSearchBlockLaunch(); });

            IsChangeToImport = _changePageEnableModel.IsChangeToImport
                .ToReactivePropertyAsSynchronized(isChange => isChange.Value).AddTo(_disposables);
            IsChangeToImport.Value = false;
            OnChangeToImport = new ReactiveCommand().AddTo(_disposables);
            OnChangeToImport.Subscribe(() => { ChangeToImportBlockFirst(); });

            IsChangeToExport = _changePageEnableModel.IsChangeToExport
                .ToReactivePropertyAsSynchronized(isChange => isChange.Value).AddTo(_disposables);
            IsChangeToExport.Value = false;
            OnChangeToExport = new ReactiveCommand().AddTo(_disposables);
            OnChangeToExport.Subscribe(() => { ChangeToExportBlock(); });

            // Assigned last, which is harmless because only the command handlers call Detach.
            _commonDetachModel = commonDetachModel;
        }


        /*--------------------------------------------------*/
        /* TabGroup */
        /*--------------------------------------------------*/

        private void InitMonitorBlock()
        {
            // Navigates directly without a tree operation. It leaves the tabs disabled and the
            // processing indicator visible, since no callback here resets them.
            IsEnabledTab.Value = false;
            IsVisibleProcessing.Value = true;
            _groupSelectModel.CurrentPage = GroupSelectModel.PageType.KPage_Monitor;
            IsEnabledRefreshButton.Value = true;
            _regionManager.RequestNavigate("TabBlock", "AsMonitorBlock");
            ClearRightRightBlock();
        }

        /// <summary>
        /// Launch into Search goes straight to the completion step, with no detach and no
        /// ClearTree.
        /// </summary>
        private void InitSearchBlockLaunch()
        {
            ChangeToSearchBlockLaunch();
        }

        /// <summary>
        /// The order matters: lock the UI, detach, set the page type, then start the tree
        /// operation. The callback later raises IsChangeToMonitor, and OnChangeToMonitor then
        /// finishes the switch in ChangeToMonitorBlock.
        /// </summary>
        private void PreChangeToMonitorBlock()
        {
            IsEnabledTab.Value = false;
            IsVisibleProcessing.Value = true;

            // Detach runs before CurrentPage is changed, so the detach is done while the old page
            // type is still set.
            _commonDetachModel.Detach();
            _groupSelectModel.CurrentPage = GroupSelectModel.PageType.KPage_Monitor;
            SelectedTree(() => { IsChangeToMonitor.Value = true; });
        }

        private void PreChangeToCalibrationBlock()
        {
            IsEnabledTab.Value = false;
            IsVisibleProcessing.Value = true;

            _commonDetachModel.Detach();
            _groupSelectModel.CurrentPage = GroupSelectModel.PageType.KPage_CalibrationFirst;
            SelectedTree(() => { IsChangeToCalibration.Value = true; });
        }

        private void PreChangeToFirmwareBlock()
        {
            IsEnabledTab.Value = false;
            IsVisibleProcessing.Value = true;

            _commonDetachModel.Detach();
            _groupSelectModel.CurrentPage = GroupSelectModel.PageType.KPage_Firmware;
            SelectedTree(() => { IsChangeToFirmware.Value = true; });
        }

        private void PreChangeToSearchBlockLaunch()
        {
            IsEnabledTab.Value = false;
            IsVisibleProcessing.Value = true;

            _commonDetachModel.Detach();
            _groupSelectModel.CurrentPage = GroupSelectModel.PageType.KPage_Search;
            // Search uses ClearTree instead of SelectedTree, and Export does the same. Monitor,
            // Calibration, Firmware and Import keep the tree selection.
            ClearTree(() => { IsChangeToSearch.Value = true; });
        }

        private void PreChangeToImportBlockFirst()
        {
            IsEnabledTab.Value = false;
            IsVisibleProcessing.Value = true;

            _commonDetachModel.Detach();
            _groupSelectModel.CurrentPage = GroupSelectModel.PageType.KPage_Import;
            SelectedTree(() => { IsChangeToImport.Value = true; });
        }

        private void PreChangeToExportBlock()
        {
            IsEnabledTab.Value = false;
            IsVisibleProcessing.Value = true;

            _commonDetachModel.Detach();
            _groupSelectModel.CurrentPage = GroupSelectModel.PageType.KPage_Export;
            ClearTree(() => { IsChangeToExport.Value = true; });
        }


        /*--------------------------------------------------*/
        /* ChangePageEnable */
        /*--------------------------------------------------*/

        private void ChangeToMonitorBlock()
        {
            // Lowers the flag first so the same completion is not run twice from a flag still left
            // true. It then unlocks the tabs, hides the indicator and shows the monitor view with
            // the side block emptied.
            IsChangeToMonitor.Value = false;
            IsEnabledTab.Value = true;
            IsVisibleProcessing.Value = false;
            IsEnabledRefreshButton.Value = true;
            _regionManager.RequestNavigate("TabBlock", "AsMonitorBlock");
            ClearRightRightBlock();
        }


        /// <summary>
        /// Does everything in one step, with no tree operation and no IsChangeTo* flag. It leaves
        /// IsEnabledTab false and IsVisibleProcessing true, and no code here resets them.
        /// </summary>
        private void ChangeToSettingBlock()
        {
            IsEnabledTab.Value = false;
            IsVisibleProcessing.Value = true;

            _commonDetachModel.Detach();
            _groupSelectModel.CurrentPage = GroupSelectModel.PageType.KPage_SettingName;
            
            IsEnabledRefreshButton.Value = true;
            _regionManager.RequestNavigate("TabBlock", "AsSettingBlock");
            ClearRightRightBlock();
        }

        private void ChangeToCalibrationBlock()
        {
            IsChangeToCalibration.Value = false;
            IsEnabledTab.Value = true;
            IsVisibleProcessing.Value = false;
            IsEnabledRefreshButton.Value = true;
            _regionManager.RequestNavigate("TabBlock", "AsCalibrationBlockFirst");
            ClearRightRightBlock();
        }

        private void ChangeToFirmwareBlock()
        {
            IsChangeToFirmware.Value = false;
            IsEnabledTab.Value = true;
            IsVisibleProcessing.Value = false;
            IsEnabledRefreshButton.Value = true;
            // Firmware is the only tab that fills both regions. Every other completion method
            // empties RightRightBlock instead.
            _regionManager.RequestNavigate("TabBlock", "AsFirmLeftBlock");
            _regionManager.RequestNavigate("RightRightBlock", "AsFirmRightBlock");
            // Opens the side column to 400 pixels to fit AsFirmRightBlock. ClearRightRightBlock
            // sets it back to 0 on the next switch.
            RightRightBlockWidth.Value = new GridLength(400);
        }

        private void ChangeToSearchBlockLaunch()
        {
            IsChangeToSearch.Value = false;
            IsEnabledTab.Value = true;
            IsVisibleProcessing.Value = false;
            // Search, Import and Export turn the refresh button off. Monitor, Setting, Calibration
            // and Firmware turn it on.
            IsEnabledRefreshButton.Value = false;
            _regionManager.RequestNavigate("TabBlock", "AsSearchBlockLaunch");
            ClearRightRightBlock();
        }

        private void ChangeToImportBlockFirst()
        {
            IsChangeToImport.Value = false;
            IsEnabledTab.Value = true;
            IsVisibleProcessing.Value = false;
            IsEnabledRefreshButton.Value = false;
            _regionManager.RequestNavigate("TabBlock", "AsImportBlockFirst");
            ClearRightRightBlock();
        }

        private void ChangeToExportBlock()
        {
            IsChangeToExport.Value = false;
            IsEnabledTab.Value = true;
            IsVisibleProcessing.Value = false;
            IsEnabledRefreshButton.Value = false;
            _regionManager.RequestNavigate("TabBlock", "AsExportBlock");
            ClearRightRightBlock();
        }


        /*--------------------------------------------------*/
        /* Common */
        /*--------------------------------------------------*/

        private void SelectedTree(Action callback)
        {
            // The caller's callback runs only once the group-select model invokes this completion,
            // so the IsChangeTo* flag is raised after the tree operation.
            _groupSelectModel.SelectedTree(() =>
            {
                // The callback runs first, so the flag is already raised before the tabs unlock
                // and the indicator hides. The ChangeTo* method then repeats those two writes.
                callback();
                IsEnabledTab.Value = true;
                IsVisibleProcessing.Value = false;
            });
        }

        private void ClearTree(Action callback)
        {
            _groupSelectModel.ClearTree(() =>
            {
                callback();
                IsEnabledTab.Value = true;
                IsVisibleProcessing.Value = false;
            });
        }


        /// <summary>
        /// Returns true only when the config loads and its Search list has at least one entry. A
        /// null result or an empty list both mean false.
        /// </summary>
        private bool HasTreeItem()
        {
            var json = _jsonModel.ReadConfigFile(null);
            return json != null && json.Search.Count > 0;
        }


        /// <summary>
        /// Empties the side region and collapses its column to width 0, so no stale firmware view
        /// or gap remains after leaving the firmware tab.
        /// </summary>
        private void ClearRightRightBlock()
        {
            _regionManager.Regions["RightRightBlock"].RemoveAll();
            RightRightBlockWidth.Value = new GridLength(0);
        }


        /// <summary>
        /// This is an explicit interface implementation, so callers must go through IDisposable.
        /// Disposing ends every synchronization with the shared models and every command
        /// subscription at once.
        /// </summary>
        void IDisposable.Dispose() => _disposables.Dispose();
    }
}
