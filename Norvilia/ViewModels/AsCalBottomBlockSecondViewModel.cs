/*
 * Drives the second calibration page, where Done switches back to the first page in two phases.
 * DoneClick disables the tab group, shows the overlay, sets CurrentPage to the first page and asks
 * GroupSelectModel.SelectedTree to run a callback that raises IsChangeToFirstPage, a flag
 * synchronised with the shared page-change model. When OnChangeToFirstPage executes, CommandDone
 * clears that flag, restores the tab group and overlay, detaches, and navigates the TabBlock
 * region to the first page. Overlay and tab state are synchronised with shared models, so writes
 * here also reach other pages.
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
    /// Removed from its region when navigated away from; a later navigation here constructs a new
    /// instance.
    /// </summary>
    [RegionMemberLifetime(KeepAlive = false)]
    public class AsCalBottomBlockSecondViewModel : BindableBase, IDisposable
    {
        #region コンストラクタ
        public AsCalBottomBlockSecondViewModel(IRegionManager rm
                                                , GroupSelectModel groupSelectModel
                                                , MainPageProcessingModel processingModel
                                                , MainPageTabGroupModel tabGroupModel
                                                , CalibrationChangePageEnableModel calChangePageEnableModel
                                                , CommonLayerZeroDetachModel commonDetachModel)
        {
            _regionManager = rm;

            Text = new ReactiveProperty<string>(_strPageSecond).AddTo(_disposables);
            DoneClick = new ReactiveCommand().AddTo(_disposables);
            DoneClick.Subscribe(() => PreCommandDone());
            _groupSelectModel = groupSelectModel;
            _processingModel = processingModel;
            _tabGroupModel = tabGroupModel;
            _calChangePageEnableModel = calChangePageEnableModel;

            // IsVisibleProcessing and IsEnabledTab exist only after Loaded executes.
            // PreCommandDone, CommandDone and the SelectedTree callback use them without null
            // checks, so Loaded must run before DoneClick or OnChangeToFirstPage.
            Loaded = new ReactiveCommand().AddTo(_disposables);
            Loaded.Subscribe(() =>
            {
                IsVisibleProcessing = _processingModel.IsVisibleProcessing.ToReactivePropertyAsSynchronized(isVisible => isVisible.Value).AddTo(_disposables);
                IsEnabledTab = _tabGroupModel.IsEnabledTab.ToReactivePropertyAsSynchronized(isEnabled => isEnabled.Value).AddTo(_disposables);
            });

            // Writing false right away also resets the shared model's flag, so a new instance does
            // not start with a page switch already pending.
            IsChangeToFirstPage = _calChangePageEnableModel.IsChangeToFirstPage.ToReactivePropertyAsSynchronized(isChange => isChange.Value).AddTo(_disposables);
            IsChangeToFirstPage.Value = false;
            OnChangeToFirstPage = new ReactiveCommand().AddTo(_disposables);
            OnChangeToFirstPage.Subscribe(() => CommandDone());

            _commonDetachModel = commonDetachModel;
            CalBottomBlockSecondDetachModelInfo info = new CalBottomBlockSecondDetachModelInfo { Target = this };
            _commonDetachModel.DetachList.Add(info);
        }
        #endregion

        #region IDisposable Support
        void IDisposable.Dispose()
        {
            _disposables.Dispose();
        }
        #endregion

        #region メソッド
        /// <summary>
        /// While the tree selection runs, the tab group is disabled and the overlay shown; the
        /// SelectedTree wrapper restores both after its callback.
        /// </summary>
        private void PreCommandDone()
        {
            IsEnabledTab.Value = false;
            IsVisibleProcessing.Value = true;

            _groupSelectModel.CurrentPage = GroupSelectModel.PageType.KPage_CalibrationFirst;

            // The callback only raises the flag; the actual switch happens later in CommandDone
            // when OnChangeToFirstPage executes.
            SelectedTree(() => { IsChangeToFirstPage.Value = true; });
        }

        private void CommandDone()
        {
            // The flag, tab group and overlay are restored through these properties before Detach;
            // once DetachProc has run on this instance they are null.
            IsChangeToFirstPage.Value = false;

            IsEnabledTab.Value = true;
            IsVisibleProcessing.Value = false;

            _commonDetachModel.Detach();
            _regionManager.RequestNavigate("TabBlock", "AsCalibrationBlockFirst");
        }

        /// <summary>
        /// Wraps GroupSelectModel.SelectedTree: when the model invokes the wrapper, the given
        /// callback runs first, and the tab group and overlay are restored afterwards.
        /// </summary>
        private void SelectedTree(System.Action callback)
        {
            _groupSelectModel.SelectedTree(() =>
            {
                callback();

                IsEnabledTab.Value = true;
                IsVisibleProcessing.Value = false;
            });
        }
        #endregion

        // 画面表示文
        public ReactiveProperty<string> Text { get; set; }
        public ReactiveCommand Loaded { get; set; }
        public ReactiveCommand DoneClick { get; set; }
        public ReactiveCommand OnChangeToFirstPage { get; set; }

        // 非表示用
        public ReactiveProperty<bool> IsVisibleProcessing { get; set; }
        public ReactiveProperty<bool> IsEnabledTab { get; set; }

        // 切換要求
        public ReactiveProperty<bool> IsChangeToFirstPage { get; set; }

        #region Fields
        /// <summary>
        /// Collects what the constructor and Loaded create, so that Dispose releases them together.
        /// </summary>
        private readonly CompositeDisposable _disposables = new CompositeDisposable();
        private readonly IRegionManager _regionManager;
        private readonly GroupSelectModel _groupSelectModel;
        private readonly MainPageProcessingModel _processingModel;
        private readonly MainPageTabGroupModel _tabGroupModel;
        private readonly CalibrationChangePageEnableModel _calChangePageEnableModel;
        private readonly CommonLayerZeroDetachModel _commonDetachModel;

        private readonly string _strPageSecond = "Calibration of microphones for speech reinforcement (2/2)\n" +
"\n(1) Confirm five-level rating (Excellent, Good, Average, Fair, and Poor) of the calibration result. The higher rating shows the limit of speech reinforcement level is higher. If the rating is Poor or Fair, please make sure if the installation environment of the microphone is proper.\n" +
"(2) Speak within the capture range of the microphones and increase the Mic gain to an appropriate level.\n" +
"(3) The Gain limit may be lighting as the Mic Gain is increasing. Two lights of the Gain limit show the speech reinforcement level is exceeding the limit to suppress audio feedback and keep audio quality. Please set the Mic gain within the range where the Gain limit is with no light or only one light to avoid deterioration of audio quality.";
        #endregion
    }

    #region LayZeroDetach用クラス
    /// <summary>
    /// Detach hook for the second page: casts the target to AsCalBottomBlockSecondViewModel and
    /// sets its seven bindable properties and commands to null; any other target type makes the
    /// cast throw.
    /// </summary>
    public class CalBottomBlockSecondDetachModelInfo : CommonDetachModelInfo
    {
        public override void DetachProc(object target)
        {
            var t = (AsCalBottomBlockSecondViewModel)target;
            t.Text = null;
            t.IsVisibleProcessing = null;
            t.IsEnabledTab = null;
            t.IsChangeToFirstPage = null;

            t.Loaded = null;
            t.DoneClick = null;
            t.OnChangeToFirstPage = null;
        }
    }
    #endregion
}
