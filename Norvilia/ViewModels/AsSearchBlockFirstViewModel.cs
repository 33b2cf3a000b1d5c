/*
 * Drives the first AsSearchBlock page. Next starts an Rmip setting run through
 * SearchRmipSettingModel. When the completion command runs, FinishProc either builds and
 * overwrites the second-page list, detaches and navigates TabBlock to AsSearchBlockSecond, or
 * resets the completion flag for another try. Cancel detaches and returns to AsSearchBlockLaunch.
 * The button-enable, processing-indicator and completion flags are two-way synchronized with
 * properties on the injected models, so writes here reach those models and anything else bound to
 * them.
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
    /// “AsSearchBlockFirstView”のViewModelクラス
    /// </summary>
    [RegionMemberLifetime(KeepAlive = false)]
    public class AsSearchBlockFirstViewModel : BindableBase, IDisposable
    {
        #region アクセス変更子readonly

        /// <summary>
        /// リージョンマネージャー
        /// </summary>
        private readonly IRegionManager _regionManager;

        /// <summary>
        /// DBロット検索ボタン制御モデル
        /// </summary>
        private readonly SearchButtonFirstEnableModel _searchButtonFirstEnableModel;
        /// <summary>
        /// 詳細一覧作成モデル
        /// </summary>
        private readonly SearchGenSecondListModel _genSecondModel;
        /// <summary>
        /// セルOverモデル
        /// </summary>
        private readonly SearchOverwriteCellModel _overwriteModel;
        /// <summary>
        /// SearchRmipSettingモデル
        /// </summary>
        private readonly SearchRmipSettingModel _rmipSettingModel;

        /// <summary>
        /// 処理中表示モデル
        /// </summary>
        private readonly MainPageProcessingModel _processingModel;

        /// <summary>
        /// 解体モデル
        /// </summary>
        private readonly CommonLayerZeroDetachModel _commonDetachModel;

        #endregion

        #region プロパティ

        //Loadedイベント
        /// <summary>
        /// Viewがロードされたときに呼ばれるリアクティブコマンドです。
        /// </summary>
        public ReactiveCommand Loaded { get; set; }

        //キャンセルボタン
        public ReactiveCommand CancelClick { get; set; }

        //次へボタン
        public ReactiveCommand NextClick { get; set; }

        public ReactiveCommand OnFinishRmipSetting { get; set; }

        //-----------------------------------------------------------------------
        //  プロパティ
        //-----------------------------------------------------------------------

        // 次へボタンの制御
        /// <summary>
        /// ロット検索への遷移ボタンの押下可不可
        /// ボタンの押下可不可を有効にするリアクティブプロパティです。
        /// </summary>
        public ReactiveProperty<bool> IsEnableSearchButtonFirst { get; set; }

        /// <summary>
        /// Rmip設定可オブジェクト
        /// </summary>
        public ReactiveProperty<bool> IsFinishRmipSetting { get; set; }

        public ReactiveProperty<bool> IsVisibleProcessing { get; set; }

        /// <summary>
        /// 解放される寿命のあるモデルなどを入れておく入れ物
        /// </summary>
        private readonly CompositeDisposable _disposables = new CompositeDisposable();
        #endregion
        #region コンストラクター
        /// <summary>
        /// AsSearchBlockFirstViewModel のインスタンスを初期化します。
        /// </summary>
        /// <param name="rm"></param>
        /// <param name="searchButtonFirstEnableModel"></param>
        public AsSearchBlockFirstViewModel(
            IRegionManager rm,
            SearchButtonFirstEnableModel searchButtonFirstEnableModel,
            SearchGenSecondListModel genSecondModel,
            SearchOverwriteCellModel overwriteModel,
            SearchRmipSettingModel rmipSettingModel,
            MainPageProcessingModel processingModel,
            CommonLayerZeroDetachModel commonDetachModel
            )
        {
            _regionManager = rm;

            // ボタン合成
            CancelClick = new ReactiveCommand()
               .AddTo(_disposables);
            // The lambda reads _commonDetachModel when the command runs. The constructor assigns
            // that field further down, so it is set before any click can happen.
            CancelClick.Subscribe(() =>
            {
                _commonDetachModel.Detach();
                _regionManager.RequestNavigate("TabBlock", "AsSearchBlockLaunch");
            });
            NextClick = new ReactiveCommand()
                .AddTo(_disposables);
            NextClick.Subscribe(() =>
            {
                // IsVisibleProcessing exists only after Loaded has run, and DetachProc sets it
                // back to null; the check covers both cases.
                if(IsVisibleProcessing is not null) IsVisibleProcessing.Value = true;
                // ボタン合成非同期実行
                if (!_rmipSettingModel.Setting())
                {
                    IsVisibleProcessing.Value = false;
                }
            });

            // 処理中表示
            _processingModel = processingModel;
            Loaded = new ReactiveCommand()
                .AddTo(_disposables);
            Loaded.Subscribe(() =>
            {
                // Creates the indicator property, two-way synchronized with the processing model's
                // flag. It is then forced to false, and this write goes back to the model, so an
                // indicator left on elsewhere is cleared when this view loads.
                IsVisibleProcessing = _processingModel.IsVisibleProcessing
                        .ToReactivePropertyAsSynchronized(
                            isEnable => isEnable.Value,
                            ReactivePropertyMode.RaiseLatestValueOnSubscribe)
                        .AddTo(_disposables);
                IsVisibleProcessing.Value = false;
            });


            // 次へボタンの制御
            _searchButtonFirstEnableModel = searchButtonFirstEnableModel;
            // Two-way synchronized with SearchButtonFirstEnableModel.IsEnableButton.
            // AsSearchBlockListFirstViewModel writes the same property on its injected model, so
            // when both receive the same instance, the list page's selection decides whether this
            // button is enabled.
            IsEnableSearchButtonFirst = _searchButtonFirstEnableModel.IsEnableButton
                                        .ToReactivePropertyAsSynchronized(
                                            isEnable => isEnable.Value,
                                            ReactivePropertyMode.RaiseLatestValueOnSubscribe)
                                        .AddTo(_disposables);


            _genSecondModel = genSecondModel;
            _overwriteModel = overwriteModel;
            _rmipSettingModel = rmipSettingModel;

            // 後処理の準備
            IsFinishRmipSetting = _rmipSettingModel.IsFinishRmipSetting
                                            .ToReactivePropertyAsSynchronized(
                                                isFinish => isFinish.Value,
                                                ReactivePropertyMode.RaiseLatestValueOnSubscribe)
                                            .AddTo(_disposables);
            // Starts each instance with the completion flag false. The write goes through to
            // SearchRmipSettingModel.IsFinishRmipSetting.
            IsFinishRmipSetting.Value = false;
            OnFinishRmipSetting = new ReactiveCommand()
                    .AddTo(_disposables);
            // OnFinishRmipSetting is the only path to FinishProc in this class.
            OnFinishRmipSetting.Subscribe(() =>
            {
                FinishProc();
            });
            _rmipSettingModel.StoreInitialList();
            _commonDetachModel = commonDetachModel;
            // Registers this instance for detaching. SearchBlockFirstDetachModelInfo.DetachProc
            // casts its target back to this type and nulls the public commands and properties.
            _commonDetachModel.DetachList.Add(new SearchBlockFirstDetachModelInfo { Target = this });
        }

        #endregion

        /// <summary>
        /// This is an explicit implementation, so callers must cast to IDisposable. Disposing
        /// _disposables ends the command subscriptions and the links of the synchronized properties
        /// to the models.
        /// </summary>
        void IDisposable.Dispose()
        {
            _disposables.Dispose();
        }

        #region メソッド
        /// <summary>
        /// Rmip設定完了時の後処理
        /// </summary>
        private void FinishProc()
        {
            // Hides the processing indicator first, whether the setting succeeded or not. The null
            // check covers the property not yet created by Loaded or already cleared by
            // DetachProc.
            if (IsVisibleProcessing is not null) IsVisibleProcessing.Value = default;
            if (_rmipSettingModel.IsSuccess())
            {
                // On success, the second-page list is built and its cells are overwritten before
                // Detach runs and the region navigates to AsSearchBlockSecond.
                _genSecondModel.SetSearchListSecondModel();
                _overwriteModel.OverwriteCellForSecondPage();
                _commonDetachModel.Detach();
                _regionManager.RequestNavigate("TabBlock", "AsSearchBlockSecond");
            }
            else
            {
                // 失敗なのでトリガーリセット
                IsFinishRmipSetting.Value = false;
            }
        }
        #endregion
    }

    #region CommonDetachModelInfo
    /// <summary>
    /// Detach entry for AsSearchBlockFirstViewModel that sets every public command and reactive
    /// property of the target to null. Unlike SearchBlockListFirstDetachModelInfo, it does not
    /// dispose the target, so the subscriptions held in _disposables stay until IDisposable.Dispose
    /// runs.
    /// </summary>
    public class SearchBlockFirstDetachModelInfo : CommonDetachModelInfo
    {
        public override void DetachProc(object target)
        {
            // The cast throws InvalidCastException if the target is of another type.
            AsSearchBlockFirstViewModel lthis = (AsSearchBlockFirstViewModel)target;
            lthis.IsEnableSearchButtonFirst = default;
            lthis.IsFinishRmipSetting = default;
            lthis.IsVisibleProcessing = default;
            lthis.Loaded = default;
            lthis.CancelClick = default;
            lthis.NextClick = default;
            lthis.OnFinishRmipSetting = default;
        }
    }
    #endregion
}
