/*
 * Backs the first calibration block screen. When it loads, it links two flags to shared tree and
 * titlebar models, makes the tree visible and enables the menu item options. A detach object
 * registered in the constructor clears those flags and the Loaded command.
 */
using System;
using System.Reactive.Disposables;
using Norvilia.Models;
using Prism.Mvvm;
using Prism.Regions;
using Reactive.Bindings;
using Reactive.Bindings.Extensions;
using ReactiveProperty = Reactive.Bindings.ReactiveProperty;


#pragma warning disable 1587
/// <summary>
/// NorviliaのViewModel群
/// </summary>
namespace Norvilia.ViewModels
{
    /// <summary>
    /// CalibrationBlock第一画面用ViewModel
    /// </summary>
    [RegionMemberLifetime(KeepAlive = false)]
    public class AsCalibrationBlockFirstViewModel : BindableBase, IDisposable
    {
        /// <summary>
        /// 終了時にDisposeするリスト
        /// </summary>
        private readonly CompositeDisposable _disposables = new CompositeDisposable();

        /// <summary>
        /// ツリーのModelクラス
        /// </summary>
        private readonly MainPageTreeModel _treeModel;

        /// <summary>
        /// タイトルバーのModelクラス
        /// </summary>
        private readonly MainPageTitlebarModel _titlebarModel;

        /// <summary>
        /// 0番レイヤのDetach用Model
        /// </summary>
        private readonly CommonLayerZeroDetachModel _commonDetachModel;

        /// <summary>
        /// ツリー表示可・不可フラグ
        /// </summary>
        public ReactiveProperty<bool> IsVisibleTree { get; set; }

        /// <summary>
        /// メニュー項目有効・無効フラグ
        /// </summary>
        public ReactiveProperty<bool> IsEnabledItemOptions { get; set; }

        /// <summary>
        /// 初期表示時の処理
        /// </summary>
        public ReactiveCommand Loaded { get; set; }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="treeModel"></param>
        /// <param name="titlebarModel"></param>
        /// <param name="commonDetachModel"></param>
        public AsCalibrationBlockFirstViewModel(MainPageTreeModel treeModel, MainPageTitlebarModel titlebarModel, CommonLayerZeroDetachModel commonDetachModel)
        {
            _treeModel = treeModel;
            _titlebarModel = titlebarModel;

            // 画面が表示されたときの処理
            Loaded = new ReactiveCommand().AddTo(_disposables);
            Loaded.Subscribe(() =>
            {
                // ツリー表示可・不可フラグ
                IsVisibleTree = _treeModel.IsVisibleTree.ToReactivePropertyAsSynchronized(isVisible => isVisible.Value, ReactivePropertyMode.Default).AddTo(_disposables);
                // The property is two-way synchronized with the tree model's IsVisibleTree, so
                // setting it to true changes the shared model's value as well. It is null until
                // Loaded executes.
                IsVisibleTree.Value = true;

                // メニュー項目有効・無効フラグ
                IsEnabledItemOptions = _titlebarModel.IsEnabledItemOptions.ToReactivePropertyAsSynchronized(isEnabled => isEnabled.Value, ReactivePropertyMode.Default).AddTo(_disposables);
                // The same holds for the titlebar model's IsEnabledItemOptions. Each execution of
                // Loaded creates both synchronized properties again.
                IsEnabledItemOptions.Value = true;
            });

            _commonDetachModel = commonDetachModel;

            // 0番レイヤのDetachクラスのリストに自画面のDetachクラスを追加
            CalibrationBlockFirstDetachModelInfo calibrationBlockFirstDetachModelInfo = new CalibrationBlockFirstDetachModelInfo()
            {
                Target = this
            };
            // The shared detach model holds this instance as Target for
            // CalibrationBlockFirstDetachModelInfo to cast back.
            _commonDetachModel.DetachList.Add(calibrationBlockFirstDetachModelInfo);
        }

        /// <summary>
        /// Dispose処理
        /// </summary>
        void IDisposable.Dispose()
        {
            // Disposes Loaded and, once Loaded has run, both synchronized properties registered
            // with AddTo.
            _disposables.Dispose();
        }
    }

    /// <summary>
    /// AsCalibrationBlockFirstViewModelのDetach処理クラス
    /// </summary>
    public class CalibrationBlockFirstDetachModelInfo : CommonDetachModelInfo
    {
        /// <inheritdoc />
        public override void DetachProc(object target)
        {
            // Casts the stored Target back to this view model type and sets its three bound
            // members to null.
            AsCalibrationBlockFirstViewModel self = (AsCalibrationBlockFirstViewModel)target;
            self.IsVisibleTree = null;
            self.IsEnabledItemOptions = null;
            self.Loaded = null;
        }
    }
}
