/*
 * Drives the first calibration page: a button press runs a fixed chain of device operations, each
 * handled by its own model, and when the last one finishes the page detaches and navigates the
 * TabBlock region to the second page. Each model's status flag is mirrored two-way into a
 * ReactiveProperty here. Executing the matching On... command advances the chain: its handler
 * clears that flag, fetches address, login and password again from GroupSelectModel.GetPath and
 * starts the next model's Exec. The order is polling stop, CGI inquiry, signal off, all mute, set
 * gain, sequence, all unmute. A separate flag and command restart polling.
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
    /// KeepAlive = false makes Prism remove this view from its region when it is navigated away
    /// from, so a later navigation here constructs a new instance and its constructor resets each
    /// step flag again.
    /// </summary>
    [RegionMemberLifetime(KeepAlive = false)]
    public class AsCalBottomBlockFirstViewModel : BindableBase, IDisposable
    {
        #region コンストラクタ
        /// <summary>
        /// Wires the reactive properties and commands and registers this instance for detaching; it
        /// sends no device command itself. Each object created here is added to _disposables, so
        /// Dispose ends its subscription to the models.
        /// </summary>
        public AsCalBottomBlockFirstViewModel(IRegionManager rm
                                                , CalibrationControlFirstEnableModel calControlEnableModel
                                                , GroupSelectModel groupSelectModel
                                                , CalibrationExecCgiInqModel execCgiInqModel
                                                , CalibrationExecSignalOffModel execSignalOffModel
                                                , CalibrationExecAllMuteModel execAllMuteModel
                                                , CalibrationExecSetGainModel execSetGainModel
                                                , CalibrationExecSeqModel execSeqModel
                                                , CalibrationExecAllUnmuteModel execAllUnmuteModel
                                                , CalibrationExecRestartPollingModel execRestartPollingModel
                                                , CalibrationFirstPollingModel calibrationFirstPollingModel
                                                , CalibrationListFirstModel calibrationFirstModel
                                                , MainPageProcessingModel processingModel
                                                , CommonLayerZeroDetachModel commonDetachModel)
        {
            _regionManager = rm;
            _processingModel = processingModel;

            // IsVisibleProcessing is bound only when Loaded executes and is null until then, which
            // is why ClickCalibration and FinishExecAllUnmute check it for null before writing.
            Loaded = new ReactiveCommand().AddTo(_disposables);
            Loaded.Subscribe(() =>
            {
                IsVisibleProcessing = _processingModel.IsVisibleProcessing.ToReactivePropertyAsSynchronized(isVisible => isVisible.Value).AddTo(_disposables);
            });

            Text = new ReactiveProperty<string>(_strPageFirst).AddTo(_disposables);
            CalibrationClick = new ReactiveCommand().AddTo(_disposables);
            CalibrationClick.Subscribe(() => ClickCalibration());

            _calControlEnableModel = calControlEnableModel;
            // Synchronised two-way with the shared enable model, so the button's enabled state
            // follows that model and any write here is pushed back to it.
            IsEnableCalButton = _calControlEnableModel.IsEnableCalButton.ToReactivePropertyAsSynchronized(isEnable => isEnable.Value).AddTo(_disposables);

            _groupSelectModel = groupSelectModel;
            _calibrationFirstModel = calibrationFirstModel;

            _execCgiInqModel = execCgiInqModel;
            _execSignalOffModel = execSignalOffModel;
            _execAllMuteModel = execAllMuteModel;
            _execSetGainModel = execSetGainModel;
            _execSeqModel = execSeqModel;
            _execAllUnmuteModel = execAllUnmuteModel;
            _execRestartPollingModel = execRestartPollingModel;

            _calibrationFirstPollingModel = calibrationFirstPollingModel;

            // Each step flag is synchronised two-way with its model, so the immediate write of
            // false also resets the model's flag and every new instance starts with all step flags
            // false on both sides. The next step runs only when the paired On... command executes.
            IsSuccessExecCgiInq = _execCgiInqModel.IsSuccessExecCgiInq.ToReactivePropertyAsSynchronized(isSuccess => isSuccess.Value).AddTo(_disposables);
            IsSuccessExecCgiInq.Value = false;
            OnSuccessExecCgiInq = new ReactiveCommand().AddTo(_disposables);
            OnSuccessExecCgiInq.Subscribe(() => SuccessExecCgiInq());

            IsFinishExecSignalOff = _execSignalOffModel.IsFinishExecSignalOff.ToReactivePropertyAsSynchronized(isFinish => isFinish.Value).AddTo(_disposables);
            IsFinishExecSignalOff.Value = false;
            OnFinishExecSignalOff = new ReactiveCommand().AddTo(_disposables);
            OnFinishExecSignalOff.Subscribe(() => FinishExecSignalOff());

            IsFinishExecAllMute = _execAllMuteModel.IsFinishExecAllMute.ToReactivePropertyAsSynchronized(isFinish => isFinish.Value).AddTo(_disposables);
            IsFinishExecAllMute.Value = false;
            OnFinishExecAllMute = new ReactiveCommand().AddTo(_disposables);
            OnFinishExecAllMute.Subscribe(() => FinishExecAllMute());

            IsFinishExecSetGain = _execSetGainModel.IsFinishExecSetGain.ToReactivePropertyAsSynchronized(isFinish => isFinish.Value).AddTo(_disposables);
            IsFinishExecSetGain.Value = false;
            OnFinishExecSetGain = new ReactiveCommand().AddTo(_disposables);
            OnFinishExecSetGain.Subscribe(() => FinishExecSetGain());

            IsFinishExecSeq = _execSeqModel.IsFinishExecSeq.ToReactivePropertyAsSynchronized(isFinish => isFinish.Value).AddTo(_disposables);
            IsFinishExecSeq.Value = false;
            OnFinishExecSeq = new ReactiveCommand().AddTo(_disposables);
            OnFinishExecSeq.Subscribe(() => FinishExecSeq());

            IsFinishExecAllUnmute = _execAllUnmuteModel.IsFinishExecAllUnmute.ToReactivePropertyAsSynchronized(isFinish => isFinish.Value).AddTo(_disposables);
            IsFinishExecAllUnmute.Value = false;
            OnFinishExecAllUnmute = new ReactiveCommand().AddTo(_disposables);
            OnFinishExecAllUnmute.Subscribe(() => FinishExecAllUnmute());

            // Restart polling uses the same flag-and-command pairing, but it is not part of the
            // calibration chain; its flag is reset here in the same way.
            RequestRestartPolling = _execRestartPollingModel.RequestRestartPolling.ToReactivePropertyAsSynchronized(request => request.Value).AddTo(_disposables);
            RequestRestartPolling.Value = false;
            OnRequestRestartPolling = new ReactiveCommand().AddTo(_disposables);
            OnRequestRestartPolling.Subscribe(() => ProcRequestRestartPolling());

            _commonDetachModel = commonDetachModel;
            // Registers this instance with the shared detach model. FinishExecAllUnmute calls
            // Detach before navigating, and this info's DetachProc nulls the view model's
            // properties.
            CalBottomBlockFirstDetachModelInfo info = new CalBottomBlockFirstDetachModelInfo { Target = this };
            _commonDetachModel.DetachList.Add(info);
        }
        #endregion

        #region IDisposable Support
        void IDisposable.Dispose()
        {
            // Disposes the properties and commands collected in _disposables, which ends their
            // synchronisation with the models; the injected models are not part of that collection
            // and are left alone.
            _disposables.Dispose();
        }
        #endregion

        #region Buttonクリック時
        /// <summary>
        /// Starts the chain: shows the processing overlay, reads the connection data, stops
        /// first-page polling and sends the CGI inquiry. The remaining steps continue only through
        /// OnSuccessExecCgiInq.
        /// </summary>
        private void ClickCalibration()
        {
            // Null before Loaded has executed and again after DetachProc has run; the overlay
            // write is then skipped.
            if (IsVisibleProcessing != null)
            {
                IsVisibleProcessing.Value = true;
            }

            // URLを取得
            bool ret;
            string strNtAdr;
            string strNtLog;
            string strNtPass;
            _groupSelectModel.GetPath(out ret, out strNtAdr, out strNtLog, out strNtPass);

            // If no path is available the chain never starts, and the processing overlay shown
            // above is hidden again.
            if (!ret)
            {
                if (IsVisibleProcessing != null)
                {
                    IsVisibleProcessing.Value = false;
                }
                return;
            }

            // Polling is stopped before the first command is sent; restarting it goes through
            // RequestRestartPolling and the restart model, not through this chain.
            _calibrationFirstPollingModel.FinishPolling();

            _execCgiInqModel.Exec(strNtAdr, strNtLog, strNtPass);
        }
        #endregion

        #region メソッド
        /// <summary>
        /// First chained step, run after the inquiry succeeds: clears per-row state in the
        /// first-page list, resets the inquiry flag and sends signal off.
        /// </summary>
        private void SuccessExecCgiInq()
        {
            // Each row loses its inquiry flag, busy flag and page-two result text before a new
            // run; with an empty list this loop does nothing and the chain still continues.
            foreach (var item in _calibrationFirstModel.CalibrationListFirstData())
            {
                item.IsSuccessExecCgiInq.Value = false;
                item.CalibrateBusy.Value = false;
                item.ResultForPageTwo.Value = "";
            }

            // The reset writes through to the inquiry model. ReactiveProperty raises only on a
            // change, so a later true from the model registers again.
            IsSuccessExecCgiInq.Value = false;

            // URLを取得
            bool ret;
            string strNtAdr;
            string strNtLog;
            string strNtPass;
            // The path is read again at every step rather than kept from the click; if the lookup
            // fails here, no further command is sent after the inquiry.
            _groupSelectModel.GetPath(out ret, out strNtAdr, out strNtLog, out strNtPass);

            if (!ret)
            {
                return;
            }

            _execSignalOffModel.Exec(strNtAdr, strNtLog, strNtPass);
        }

        /// <summary>
        /// Same pattern as the following handlers: clear this step's flag, re-read the path and, if
        /// GetPath succeeds, start the next model. A failed GetPath stops the chain at this step.
        /// </summary>
        private void FinishExecSignalOff()
        {
            IsFinishExecSignalOff.Value = false;

            // URLを取得
            bool ret;
            string strNtAdr;
            string strNtLog;
            string strNtPass;
            _groupSelectModel.GetPath(out ret, out strNtAdr, out strNtLog, out strNtPass);

            if (!ret)
            {
                return;
            }

            _execAllMuteModel.Exec(strNtAdr, strNtLog, strNtPass);
        }

        /// <summary>
        /// All mute has finished; gain setting runs next.
        /// </summary>
        private void FinishExecAllMute()
        {
            IsFinishExecAllMute.Value = false;

            // URLを取得
            bool ret;
            string strNtAdr;
            string strNtLog;
            string strNtPass;
            _groupSelectModel.GetPath(out ret, out strNtAdr, out strNtLog, out strNtPass);

            if (!ret)
            {
                return;
            }

            _execSetGainModel.Exec(strNtAdr, strNtLog, strNtPass);
        }

        /// <summary>
        /// Gain setting has finished; the sequence model runs next.
        /// </summary>
        private void FinishExecSetGain()
        {
            IsFinishExecSetGain.Value = false;

            // URLを取得
            bool ret;
            string strNtAdr;
            string strNtLog;
            string strNtPass;
            _groupSelectModel.GetPath(out ret, out strNtAdr, out strNtLog, out strNtPass);

            if (!ret)
            {
                return;
            }

            _execSeqModel.Exec(strNtAdr, strNtLog, strNtPass);
        }

        /// <summary>
        /// The sequence has finished; all unmute is the last device command of the chain.
        /// </summary>
        private void FinishExecSeq()
        {
            IsFinishExecSeq.Value = false;

            // URLを取得
            bool ret;
            string strNtAdr;
            string strNtLog;
            string strNtPass;
            _groupSelectModel.GetPath(out ret, out strNtAdr, out strNtLog, out strNtPass);

            if (!ret)
            {
                return;
            }

            _execAllUnmuteModel.Exec(strNtAdr, strNtLog, strNtPass);
        }

        /// <summary>
        /// Ends the chain: hides the overlay, clears the last flag, detaches and moves the TabBlock
        /// region to the second calibration page.
        /// </summary>
        private void FinishExecAllUnmute()
        {
            // The overlay is hidden through the shared processing model, so the hidden state
            // persists after this view has left the region.
            if (IsVisibleProcessing != null)
            {
                IsVisibleProcessing.Value = false;
            }

            // Cleared before Detach, while the property still exists; once DetachProc has run on
            // this instance it is null.
            IsFinishExecAllUnmute.Value = false;

            _commonDetachModel.Detach();

            // CurrentPage is updated before RequestNavigate, so it already names the second page
            // while navigation runs.
            _groupSelectModel.CurrentPage = GroupSelectModel.PageType.KPage_CalibrationSecond;

            _regionManager.RequestNavigate("TabBlock", "AsCalibrationBlockSecond");
        }

        /// <summary>
        /// Handles a restart-polling request outside the calibration chain: clears the request flag
        /// and runs the restart model with the current path; nothing is sent if GetPath fails.
        /// </summary>
        private void ProcRequestRestartPolling()
        {
            RequestRestartPolling.Value = false;

            // URLを取得
            bool ret;
            string strNtAdr;
            string strNtLog;
            string strNtPass;
            _groupSelectModel.GetPath(out ret, out strNtAdr, out strNtLog, out strNtPass);

            if (!ret)
            {
                return;
            }

            _execRestartPollingModel.Exec(strNtAdr, strNtLog, strNtPass);
        }
        #endregion

        // 画面表示文
        public ReactiveCommand Loaded { get; set; }
        public ReactiveProperty<string> Text { get; set; }

        public ReactiveCommand CalibrationClick { get; set; }

        // ボタンの有効無効
        public ReactiveProperty<bool> IsEnableCalButton { get; set; }

        // コマンド要求をexecCgiInqModelへ伝えるフラグ
        public ReactiveProperty<bool> IsSuccessExecCgiInq { get; set; }
        // コマンド成功をexecCgiInqModelから知るための手段
        public ReactiveCommand OnSuccessExecCgiInq { get; set; }
        // コマンド要求をexecSignalOffModelへ伝えるフラグ
        public ReactiveProperty<bool> IsFinishExecSignalOff { get; set; }
        // コマンド成功をexecSignalOffModelから知るための手段
        public ReactiveCommand OnFinishExecSignalOff { get; set; }
        // コマンド要求をexecAllMuteModelへ伝えるフラグ
        public ReactiveProperty<bool> IsFinishExecAllMute { get; set; }
        // コマンド成功をexecAllMuteModelから知るための手段
        public ReactiveCommand OnFinishExecAllMute { get; set; }
        // コマンド要求をexecSetGainModelへ伝えるフラグ
        public ReactiveProperty<bool> IsFinishExecSetGain { get; set; }
        // コマンド成功をexecSetGainModelから知るための手段
        public ReactiveCommand OnFinishExecSetGain { get; set; }
        // コマンド要求をexecSeqModelへ伝えるフラグ
        public ReactiveProperty<bool> IsFinishExecSeq { get; set; }
        // コマンド成功をexecSeqModelから知るための手段
        public ReactiveCommand OnFinishExecSeq { get; set; }
        // コマンド要求をexecAllUnmuteModelへ伝えるフラグ
        public ReactiveProperty<bool> IsFinishExecAllUnmute { get; set; }
        // コマンド成功をexecAllUnmuteModelから知るための手段
        public ReactiveCommand OnFinishExecAllUnmute { get; set; }
        // calibrationFirstPollingModelへpollingの再開を伝えるためのフラグ
        public ReactiveProperty<bool> RequestRestartPolling { get; set; }
        // calibrationFirstPollingModelから再開を知るための手段
        public ReactiveCommand OnRequestRestartPolling { get; set; }

        // 非表示
        public ReactiveProperty<bool> IsVisibleProcessing { get; set; }

        #region Fields
        /// <summary>
        /// Collects every reactive property and command created in the constructor and in Loaded,
        /// so that Dispose releases them together.
        /// </summary>
        private readonly CompositeDisposable _disposables = new CompositeDisposable();
        private readonly IRegionManager _regionManager;
        private readonly CalibrationControlFirstEnableModel _calControlEnableModel;
        /// <summary>
        /// Supplies the address, login and password used at every step, and holds CurrentPage.
        /// </summary>
        private readonly GroupSelectModel _groupSelectModel;
        private readonly CalibrationListFirstModel _calibrationFirstModel;
        private readonly CalibrationExecCgiInqModel _execCgiInqModel;
        private readonly CalibrationExecSignalOffModel _execSignalOffModel;
        private readonly CalibrationExecAllMuteModel _execAllMuteModel;
        private readonly CalibrationExecSetGainModel _execSetGainModel;
        private readonly CalibrationExecSeqModel _execSeqModel;
        private readonly CalibrationExecAllUnmuteModel _execAllUnmuteModel;
        private readonly CalibrationExecRestartPollingModel _execRestartPollingModel;
        private readonly CalibrationFirstPollingModel _calibrationFirstPollingModel;
        private readonly MainPageProcessingModel _processingModel;
        private readonly CommonLayerZeroDetachModel _commonDetachModel;

        /// <summary>
        /// Instruction text bound through Text; the embedded line breaks separate the heading from
        /// the numbered steps.
        /// </summary>
        private readonly string _strPageFirst = "Calibration of microphones for speech reinforcement (1/2)\n" +
"\n(1) Set the master volume of the audio system (mixer and amplifier) to which the microphone is connected at a normal level.\n" +
"(2) Press the Test signal button to generates a test signal and adjust the microphone input gain of the audio system so that the test signal is heard from loudspeakers at an appropriate level of volume.\n" +
"(3) Select all the microphones for speech reinforcement in the same room.\n" +
"(4) Press the Calibration button, and each microphone is automatically calibrated in five seconds using a test signal. Please keep quiet during the calibration.";

        #endregion
    }

    #region LayZeroDetach用クラス
    /// <summary>
    /// Detach hook for the first page: DetachProc casts the target to
    /// AsCalBottomBlockFirstViewModel and sets each of its bindable properties and commands to
    /// null. A target of any other type makes the cast throw InvalidCastException.
    /// </summary>
    public class CalBottomBlockFirstDetachModelInfo : CommonDetachModelInfo
    {
        public override void DetachProc(object target)
        {
            var t = (AsCalBottomBlockFirstViewModel)target;
            t.Text = null;
            t.IsEnableCalButton = null;
            t.IsSuccessExecCgiInq = null;
            t.IsFinishExecSignalOff = null;
            t.IsFinishExecAllMute = null;
            t.IsFinishExecSetGain = null;
            t.IsFinishExecSeq = null;
            t.IsFinishExecAllUnmute = null;
            t.RequestRestartPolling = null;
            t.IsVisibleProcessing = null;

            t.Loaded = null;
            t.CalibrationClick = null;
            t.OnSuccessExecCgiInq = null;
            t.OnFinishExecSignalOff = null;
            t.OnFinishExecAllMute = null;
            t.OnFinishExecSetGain = null;
            t.OnFinishExecSeq = null;
            t.OnFinishExecAllUnmute = null;
            t.OnRequestRestartPolling = null;
        }
    }
    #endregion
}
