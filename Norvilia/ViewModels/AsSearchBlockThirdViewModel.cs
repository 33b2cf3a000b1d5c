/*
 * Runs the third step of a search flow shown in the Prism "TabBlock" region. Cancel and Back
 * navigate to the launch or second block, and Done resets item success flags, stops if no selected
 * item would count, and asks the CGI list model to build its list. When OnFinishCgiThirdList runs
 * and every selected item succeeded, the config file, group tree and default group selection are
 * refreshed and the region moves to the settings block. Most bindable properties are two-way
 * synchronized copies of shared model properties, and several exist only after Loaded has run. A
 * detach entry registered in the constructor lets DetachProc set every public command and property
 * to null.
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
    /// With KeepAlive false, Prism drops this view and view model from the region when it is
    /// navigated away from, so coming back builds a fresh instance.
    /// </summary>
    [RegionMemberLifetimeAttribute(KeepAlive = false)]
    public class AsSearchBlockThirdViewModel : BindableBase, IDisposable
    {
        /// <summary>
        /// Holds every command and synchronized property until Dispose, including the ones Loaded
        /// creates each time it runs.
        /// </summary>
        private readonly CompositeDisposable _disposables = new CompositeDisposable();

        private readonly IRegionManager _regionManager;
        private readonly SearchButtonThirdEnableModel _searchButtonThirdEnableModel;
        private readonly SearchCompletionJsonModel _completionModel;
        private readonly GroupGenTreeModel _groupGenTreeModel;
        private readonly GroupDefaultSelectModel _groupDefaultSelectModel;

        private readonly SearchCgiThirdListModel _cgiThirdListModel;

        private readonly SearchListThirdModel _searchListThirdModel;

        private readonly MainPageProcessingModel _processingModel;
        private readonly MainPageTabGroupModel _tabGroupModel;

        private readonly GroupSelectModel _groupSelectModel;
        private readonly MainPageRefreshModel _refreshModel;

        private readonly MainPageRightRightModel _rightRightModel;

        private readonly MainPageTreeModel _mainPageTreeModel;

        private readonly CommonLayerZeroDetachModel _commonDetachModel;

        public ReactiveCommand Loaded { get; set; }

        public ReactiveCommand CancelClick { get; set; }
        public ReactiveCommand BackClick { get; set; }
        public ReactiveCommand DoneClick { get; set; }

        public ReactiveProperty<bool> IsEnableSearchButtonThird { get; set; }

        public ReactiveCommand OnFinishCgiThirdList { get; set; }
        public ReactiveProperty<bool> IsFinishCgiThirdList { get; set; }

        public ReactiveProperty<bool> IsVisibleProcessing { get; set; }
        public ReactiveProperty<bool> IsCheckedTabSetting { get; set; }
        public ReactiveProperty<bool> IsEnabledTab { get; set; }
        public ReactiveProperty<bool> IsEnabledRefreshButton { get; set; }

        public ReactiveProperty<System.Windows.GridLength> RightRightBlockWidth { get; set; }

        public AsSearchBlockThirdViewModel(
            IRegionManager rm,
            SearchButtonThirdEnableModel searchButtonThirdEnableModel,
            SearchCompletionJsonModel completionModel,
            GroupGenTreeModel groupGenTreeModel,
            GroupDefaultSelectModel groupDefaultSelectModel,

            SearchCgiThirdListModel cgiThirdListModel,

            SearchListThirdModel searchListThirdModel,

            MainPageProcessingModel processingModel,
            MainPageTabGroupModel tabGroupModel,

            GroupSelectModel groupSelectModel,
            MainPageRefreshModel refreshModel,

            MainPageRightRightModel rightRightModel,

            MainPageTreeModel mainPageTreeModel,

            CommonLayerZeroDetachModel commonDetachModel
            )
        {
            // Region周りの初期化
            _regionManager = rm;

            // キャンセルボタンクリック処理
            CancelClick = new ReactiveCommand().AddTo(_disposables);
            // The handler reads _commonDetachModel only when it runs, so the field's assignment
            // later in the constructor is in place by then.
            CancelClick.Subscribe(() =>
            {
                _commonDetachModel.Detach();
                _regionManager.RequestNavigate("TabBlock", "AsSearchBlockLaunch");
            });

            // 戻るボタンクリック
            BackClick = new ReactiveCommand().AddTo(_disposables);
            BackClick.Subscribe(() =>
            {
                _commonDetachModel.Detach();
                _regionManager.RequestNavigate("TabBlock", "AsSearchBlockSecond");
            });

            // 決定ボタンクリック時処理
            DoneClick = new ReactiveCommand().AddTo(_disposables);
            // Order matters: every IsSuccess flag is set true before counting, so CountEnableInfo
            // then counts exactly the selected items.
            DoneClick.Subscribe(() =>
            {
                AllTrueForSuccessFlag();
                _completionModel.SetStatus();
                // Example: with three items of which none are selected, the count is 0 and Done
                // does nothing further; with two selected it goes on.
                if (CountEnableInfo() == 0) return;
                // IsVisibleProcessing is created in Loaded, so it is null if Done runs before
                // Loaded.
                if (IsVisibleProcessing != null)
                {
                    IsVisibleProcessing.Value = true;
                }
                _cgiThirdListModel.SetList();
            });

            // 決定ボタンの活性化状態
            _searchButtonThirdEnableModel = searchButtonThirdEnableModel;
            // ToReactivePropertyAsSynchronized makes a two-way link, so writes to this property
            // also update the model's IsEnableButton value, and the reverse.
            IsEnableSearchButtonThird = _searchButtonThirdEnableModel.IsEnableButton
                .ToReactivePropertyAsSynchronized(isEnable => isEnable.Value)
                .AddTo(_disposables);

            // ファイル生成モデル
            _completionModel = completionModel;

            // グループツリー生成モデル
            _groupGenTreeModel = groupGenTreeModel;

            // グループデフォルト選択モデル
            _groupDefaultSelectModel = groupDefaultSelectModel;           

            // 呼び出しApp情報収集モデル
            _cgiThirdListModel = cgiThirdListModel;

            // 責務遂行完了
            IsFinishCgiThirdList = _cgiThirdListModel.IsFinishCgiThirdList
                .ToReactivePropertyAsSynchronized(isFinish => isFinish.Value)
                .AddTo(_disposables);
            // Writing false here also writes false to the model's flag, so each new instance
            // starts with completion unset.
            IsFinishCgiThirdList.Value = false;

            // 責務遂行完了時の処理
            OnFinishCgiThirdList = new ReactiveCommand().AddTo(_disposables);
            OnFinishCgiThirdList.Subscribe(() =>
            {
                FinishProc();
            });

            // ３階調査リストモデル
            _searchListThirdModel = searchListThirdModel;

            // メインページ関連の初期化
            _processingModel = processingModel;
            _tabGroupModel = tabGroupModel;
            _groupSelectModel = groupSelectModel;
            _refreshModel = refreshModel;
            _rightRightModel = rightRightModel;
            _mainPageTreeModel = mainPageTreeModel;

            // ロード時処理
            Loaded = new ReactiveCommand().AddTo(_disposables);
            Loaded.Subscribe(() =>
            {
                // Loaded fetches the list and then creates the main-page bindings, so those
                // properties stay null until it has run.
                _cgiThirdListModel.GetList();

                // Setting the new property to false also hides the shared processing indicator in
                // the model.
                IsVisibleProcessing = _processingModel.IsVisibleProcessing
                    .ToReactivePropertyAsSynchronized(isVisible => isVisible.Value)
                    .AddTo(_disposables);
                IsVisibleProcessing.Value = false;

                IsEnabledTab = _tabGroupModel.IsEnabledTab
                    .ToReactivePropertyAsSynchronized(isEnabled => isEnabled.Value)
                    .AddTo(_disposables);

                IsEnabledRefreshButton = _refreshModel.IsEnabledButton
                    .ToReactivePropertyAsSynchronized(isEnabled => isEnabled.Value)
                    .AddTo(_disposables);

                RightRightBlockWidth = _rightRightModel.RightRightBlockWidth
                    .ToReactivePropertyAsSynchronized(width => width.Value)
                    .AddTo(_disposables);

                IsCheckedTabSetting = _tabGroupModel.IsCheckedTabSetting
                    .ToReactivePropertyAsSynchronized(isChecked => isChecked.Value)
                    .AddTo(_disposables);
            });

            // デタッチ周り汎用モデル
            _commonDetachModel = commonDetachModel;

            // The entry carries this view model as Target, the object that
            // SearchBlockThirdDetachModelInfo.DetachProc casts and clears.
            SearchBlockThirdDetachModelInfo info = new SearchBlockThirdDetachModelInfo
            {
                Target = this
            };
            _commonDetachModel.DetachList.Add(info);
        }

        /// <summary>
        /// Explicit implementation, so disposal goes through the IDisposable interface, as Prism
        /// does for region members.
        /// </summary>
        void IDisposable.Dispose() => _disposables.Dispose();

        /// <summary>
        /// Counts items that are both selected and successful. Example: selected/success pairs
        /// (T,T), (T,F), (F,T) give 1.
        /// </summary>
        private int CountEnableInfo()
        {
            var searchListThirdModel = _searchListThirdModel.SearchListThirdData();
            var countEnable = 0;

            foreach (var info in searchListThirdModel)
            {
                if(info.IsSelected.Value && info.IsSuccess.Value)
                {
                    countEnable++;
                }
            }

            return countEnable;
        }

        /// <summary>
        /// Marks every item successful, whether or not it is selected, so earlier failures do not
        /// count against a new Done.
        /// </summary>
        private void AllTrueForSuccessFlag()
        {
            var searchListSecondData = _searchListThirdModel.SearchListThirdData();
            foreach (var info in searchListSecondData)
            {
                info.IsSuccess.Value = true;
            }
        }

        /// <summary>
        /// True unless some selected item has IsSuccess false, and it stops at the first such item.
        /// An empty list or a list with nothing selected gives true.
        /// </summary>
        private bool CheckSuccessFlag()
        {
            var searchListThirdModel = _searchListThirdModel.SearchListThirdData();
            var isSuccess = true;
            foreach (var info in searchListThirdModel)
            {
                if (info.IsSelected.Value && !info.IsSuccess.Value)
                {
                    isSuccess = false;
                    break;
                }
            }
            return isSuccess;
        }

        /// <summary>
        /// Hides the processing indicator, then either moves on to settings or, on any failed
        /// selected item, writes false to the completion flag (and through the link to the model)
        /// so completion can be signalled again.
        /// </summary>
        private void FinishProc()
        {
            if (IsVisibleProcessing != null)
            {
                IsVisibleProcessing.Value = false;
            }
            if (CheckSuccessFlag())
            {
                _completionModel.UpdateConfigFile();
                // The config file is updated before the group tree is generated and the default
                // group is selected.
                _groupGenTreeModel.GenTree(null);
                _groupDefaultSelectModel.Select();
                // Through the two-way link this sets IsCheckedTabSetting in the shared tab group
                // model.
                IsCheckedTabSetting.Value = true;
                ChangeToSettingBlock();
            }
            else
            {
                IsFinishCgiThirdList.Value = false;
            }
        }

        /// <summary>
        /// All writes through this view model's properties come before Detach, since the registered
        /// entry's DetachProc sets these same properties to null.
        /// </summary>
        private void ChangeToSettingBlock()
        {
            IsEnabledTab.Value = false;

            // IsVisibleProcessing goes back to true right after FinishProc set it false, and it
            // stays shown through the navigation to the settings block.
            IsVisibleProcessing.Value = true;

            IsEnabledRefreshButton.Value = true;

            ClearRightRightBlock();

            _commonDetachModel.Detach();

            _mainPageTreeModel.SkipSelectedTree.Value = true;

            _regionManager.RequestNavigate("TabBlock", "AsSettingBlock");
        }

        /// <summary>
        /// Empties the "RightRightBlock" region and collapses its column to zero width through the
        /// synchronized width property.
        /// </summary>
        private void ClearRightRightBlock()
        {
            _regionManager.Regions["RightRightBlock"].RemoveAll();
            RightRightBlockWidth.Value = new System.Windows.GridLength(0);
        }
    }

    /// <summary>
    /// Detach entry for this view model that drops its references to its commands and synchronized
    /// properties.
    /// </summary>
    public class SearchBlockThirdDetachModelInfo : CommonDetachModelInfo
    {
        public override void DetachProc(Object target)
        {
            // The cast throws InvalidCastException if target is anything other than an
            // AsSearchBlockThirdViewModel.
            var asSearchBlockThirdViewModel = (AsSearchBlockThirdViewModel)target;
            asSearchBlockThirdViewModel.IsEnableSearchButtonThird = null;
            asSearchBlockThirdViewModel.IsFinishCgiThirdList = null;
            asSearchBlockThirdViewModel.IsVisibleProcessing = null;
            asSearchBlockThirdViewModel.IsCheckedTabSetting = null;
            asSearchBlockThirdViewModel.IsEnabledTab = null;
            asSearchBlockThirdViewModel.IsEnabledRefreshButton = null;
            asSearchBlockThirdViewModel.RightRightBlockWidth = null;
            asSearchBlockThirdViewModel.Loaded = null;
            asSearchBlockThirdViewModel.CancelClick = null;
            asSearchBlockThirdViewModel.BackClick = null;
            asSearchBlockThirdViewModel.DoneClick = null;
            asSearchBlockThirdViewModel.OnFinishCgiThirdList = null;
        }
    }
}
