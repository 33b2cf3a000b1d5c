/*
 * Polls each device that accepted the update command until every one reaches a finished state,
 * then stops and notifies the caller. StartPolling counts the eligible rows (selected and
 * IsSuccessExecSetUpdate) and marks rows whose last state was neither Idle nor Error as already
 * finished. It then stops any previous run and gives the config and paths to AsPollingManager,
 * whose callback runs Exec. Each cycle sends one "update" inquiry per eligible row through the
 * base class and waits for all replies. FinishAll then runs FirmwareExecStateTransModel on each
 * eligible row; once all are finished, polling stops and the callback fires. _doPolling marks a
 * cycle in flight, so cycles don't overlap.
 */
using Norvilia.Services;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Norvilia.Models
{
    /// <summary>
    /// FirmwareExecPollingModel（ファームウェア書換のポーリング）
    /// </summary>
    public class FirmwareExecPollingModel : FirmwareExecCgiInqComModel
    {
        #region メンバ変数
        /// <summary>
        /// ポーリング
        /// </summary>
        private readonly AsPollingManager _pollingManager;

        /// <summary>
        /// ポーリング間隔
        /// </summary>
        private const int KInterval = 1000; // [msec]

        /// <summary>
        /// lock:DoPolling
        /// </summary>
        private readonly object _lockDoPolling = new object();

        /// <summary>
        /// ポーリング中か
        /// </summary>
        private bool _doPolling;

        /// <summary>
        /// execStateTrans
        /// </summary>
        private readonly FirmwareExecStateTransModel _execStateTransModel;

        /// <summary>
        /// 終了コールバック
        /// </summary>
        private Action _callbackFinish;
        #endregion

        #region コンストラクタ
        /// <summary>constructor</summary>
        /// <param name="firmwareModel"></param>
        /// <param name="jsonModel"></param>
        /// <param name="commonCryptokeyModel"></param>
        /// <param name="execStateTransModel"></param>
        public FirmwareExecPollingModel(FirmwareModel firmwareModel, CommonJsonModel jsonModel, CommonPasswordModel commonCryptokeyModel, FirmwareExecStateTransModel execStateTransModel) : 
            base(firmwareModel, jsonModel, commonCryptokeyModel)
        {
            // The manager gets the 1000 ms interval and a callback into Exec; Exec ignores any
            // object it passes back that is not a Param.
            _pollingManager = new AsPollingManager(KInterval, (param) =>
            {
                Exec(param);
            });

            _execStateTransModel = execStateTransModel;
        }
        #endregion

        #region Type
        /// <summary>Type</summary>
        /// <returns></returns>
        public override CgiInqType Type()
        {
            return CgiInqType.KCgiInq_Polling;
        }
        #endregion

        #region ポーリング開始・終了
        /// <summary>ポーリング開始</summary>
        /// <param name="pathOne"></param>
        /// <param name="pathTwo"></param>
        /// <param name="pathThree"></param>
        /// <param name="callbackFinish"></param>
        public void StartPolling(string pathOne, string pathTwo, string pathThree, Action callbackFinish)
        {
            // Init counts the eligible rows and seeds their start state; with none, polling is not
            // started and the callback is never called.
            if (Init() == 0)
            {
                return;
            }

            // Any earlier run is stopped and waited for before the callback and managers are
            // replaced.
            FinishPolling();

            _callbackFinish = callbackFinish;

            // Clearing _cgiInq makes the first cycle allocate fresh managers, so addresses and
            // credentials are picked up anew for this run; later cycles of the same run reuse
            // them.
            _cgiInq = null;

            SetParam(pathOne, pathTwo, pathThree);
            // Start comes last, so the first Exec sees the new callback and parameters.
            _pollingManager.Start();
        }

        /// <summary>ポーリング終了</summary>
        public void FinishPolling()
        {
            // Stopping the manager first keeps new cycles from starting while Wait spins on
            // _doPolling.
            _pollingManager.Finish();

            // Pollingの終了待ち
            Wait();
        }

        /// <summary>初期化</summary>
        /// <returns>対象FWの数</returns>
        private int Init()
        {
            // 更新完了かつUpload成功の行を選択
            var firmwareInfoList = _firmwareModel.FirmwareData();

            int countTarget = 0;

            foreach (var firmwareInfo in firmwareInfoList)
            {
                // The same eligibility test is used in UpdateList and LocalFinish, so all counters
                // cover the same rows.
                if (firmwareInfo.IsSelected.Value && firmwareInfo.IsSuccessExecSetUpdate.Value)
                {
                    bool isFinishInit = false;
                    FirmwareInfo.StateTypeInternal srcIntStateType = FirmwareInfo.StateTypeInternal.KIntState_Unknown;

                    // The last reported state picks the starting point for the state transition
                    // model: Idle gives SrcIdle and Error gives SrcError. Any other state keeps
                    // Unknown and marks the row finished from the start.
                    switch (firmwareInfo.StateType.Value)
                    {
                        case FirmwareInfo.UpdateStateType.KState_Idle:
                            // 成功【Idle】が開始点
                            srcIntStateType = FirmwareInfo.StateTypeInternal.KIntState_SrcIdle;
                            break;

                        case FirmwareInfo.UpdateStateType.KState_Error:
                            // 失敗【Error】が開始点
                            srcIntStateType = FirmwareInfo.StateTypeInternal.KIntState_SrcError;
                            break;

                        default:
                            isFinishInit = true;

                            break;
                    }

                    firmwareInfo.SrcIntStateType.Value = srcIntStateType;
                    firmwareInfo.IsFinish.Value = isFinishInit;

                    // Rows marked finished still count, so the returned number covers every
                    // eligible row.
                    countTarget++;
                }
            }

            // The state transition model's own counter is seeded, under its own lock, with the
            // same number.
            lock (_execStateTransModel.lockCountFinishAll)
            {
                _execStateTransModel.CountFinishAll = countTarget;
            }

            return countTarget;
        }

        /// <summary>Param設定</summary>
        /// <param name="pathOne"></param>
        /// <param name="pathTwo"></param>
        /// <param name="pathThree"></param>
        private void SetParam(string pathOne, string pathTwo, string pathThree)
        {
            // With no readable config, no Param is handed to the manager, and StartPolling still
            // calls Start afterwards.
            var readJsonInfo = _jsonModel.ReadConfigFile();
            if (readJsonInfo == null)
            {
                return;
            }

            // ポーリングのパラメタ設定
            var param = new Param();
            param.pathOne = pathOne;
            param.pathTwo = pathTwo;
            param.pathThree = pathThree;
            param.readJsonInfo = readJsonInfo;
            // The config is read once here, so every cycle of this run uses the same snapshot of
            // devices and credentials.
            _pollingManager.SetParam(param);
        }
        #endregion

        #region Exec
        /// <summary>Exec</summary>
        /// <param name="param"></param>
        private void Exec(object param)
        {
            // Waiting first keeps a new cycle from starting while the previous cycle's replies or
            // FinishAll are still pending.
            Wait();

            // An empty firmware list skips the cycle without setting _doPolling.
            if (_firmwareModel.FirmwareData().Count == 0)
            {
                return;
            }
            if (!(param is Param))
            {
                return;
            }

            // _doPolling is set before any inquiry is sent and is cleared only in FinishAll.
            lock (_lockDoPolling)
            {
                _doPolling = true;
            }

            var paramIn = param as Param;

            ExecMain(paramIn.pathOne, paramIn.pathTwo, paramIn.pathThree, paramIn.readJsonInfo);
        }

        /// <summary>Exec メイン</summary>
        /// <param name="pathOne"></param>
        /// <param name="pathTwo"></param>
        /// <param name="pathThree"></param>
        /// <param name="readJsonInfo"></param>
        private void ExecMain(string pathOne, string pathTwo, string pathThree, AsJsonInfo readJsonInfo)
        {
            // The inquiry work runs on a pool task and this call blocks until it returns, so the
            // polling callback does not return until every reply of the cycle is in.
            Task.Run(() =>
            {
                ExecTask(pathOne, pathTwo, pathThree, readJsonInfo);
            }).Wait();
        }

        /// <summary>ポーリングループ</summary>
        /// <param name="pathOne"></param>
        /// <param name="pathTwo"></param>
        /// <param name="pathThree"></param>
        /// <param name="readJsonInfo"></param>
        private void ExecTask(string pathOne, string pathTwo, string pathThree, AsJsonInfo readJsonInfo)
        {
            // UpdateList sets the base _countFinishAll; the loop then checks it every 100 ms and
            // exits at zero, which is immediate when there were no targets.
            UpdateList(pathOne, pathTwo, pathThree, readJsonInfo);

            while (true)
            {
                int countFinish;

                lock (_lockCountFinishAll)
                {
                    countFinish = _countFinishAll;
                }

                if (countFinish == 0)
                {
                    break;
                }

                Thread.Sleep(100);
            }
        }

        /// <summary>一覧データ更新</summary>
        /// <param name="pathOne"></param>
        /// <param name="pathTwo"></param>
        /// <param name="pathThree"></param>
        /// <param name="readJsonInfo"></param>
        private void UpdateList(string pathOne, string pathTwo, string pathThree, AsJsonInfo readJsonInfo)
        {
            var firmwareInfoList = _firmwareModel.FirmwareData();
            var firmwareInfoArr = new FirmwareInfo[firmwareInfoList.Count];
            firmwareInfoList.CopyTo(firmwareInfoArr, 0);
            var countTarget = 0;

            foreach (var firmwareInfo in firmwareInfoList)
            {
                if (firmwareInfo.IsSelected.Value && firmwareInfo.IsSuccessExecSetUpdate.Value)
                {
                    countTarget++;
                }
            }

            lock (_lockCountFinishAll)
            {
                _countFinishAll = countTarget;
            }

            // With no targets no reply will arrive, so the cycle is finished here.
            if (countTarget == 0)
            {
                FinishAll();
                return;
            }

            // The manager array is sized on the first cycle after StartPolling and kept for later
            // cycles; InitInq fills each empty slot only once.
            if (_cgiInq == null)
            {
                _cgiInq = new AsCgiManagerInq[countTarget];
                for (int i = 0; i < _cgiInq.Length; i++)
                {
                    _cgiInq[i] = null;
                }
            }

            // As in the upload step, the n-th config entry matching the three paths is taken to be
            // the n-th firmware row; cnt advances on every match and cntTarget only on eligible
            // rows.
            int cnt = 0;
            int cntTarget = 0;
            foreach (var search in readJsonInfo.Search)
            {

                if ((pathOne == search.PathOne) &&
                    (pathTwo == search.PathTwo) &&
                    (pathThree == search.PathThree))
                {

                    // 処理対象か検査
                    if (firmwareInfoArr[cnt].IsSelected.Value == true && firmwareInfoArr[cnt].IsSuccessExecSetUpdate.Value == true)
                    {
                        string ipAddress = search.IpAddress;
                        string mac = search.MacAddress;

                        // Credentials are resolved as in the upload step: either the shared
                        // username or the entry's own, and either the shared cryptokey or the
                        // entry's decrypted value.
                        string user;
                        if (search.Username.IsDefault == true)
                        {
                            user = _commonCryptokeyModel.Username();
                        }
                        else
                        {
                            user = search.Username.Username;
                        }

                        string pass;
                        if (search.Cryptokey.SameAsAdmin == true)
                        {
                            pass = _commonCryptokeyModel.Cryptokey();
                        }
                        else
                        {
                            // パスワードを生成
                            _commonCryptokeyModel.GenKeyFromPassword(_commonCryptokeyModel.Cryptokey(), out byte[] tagIv, out byte[] tagKey);
                            pass = _commonCryptokeyModel.Decrypt(search.Cryptokey.Cryptokey, tagIv, tagKey);
                        }

                        GetListMain(cntTarget, ipAddress, user, pass, firmwareInfoArr[cnt]);

                        cntTarget++;
                    }

                    cnt++;
                }
            }
        }

        /// <summary>一覧データ更新メイン</summary>
        /// <param name="cgiIdx"></param>
        /// <param name="ipAddress"></param>
        /// <param name="user"></param>
        /// <param name="pass"></param>
        /// <param name="firmwareInfo"></param>
        private void GetListMain(int cgiIdx, string ipAddress, string user, string pass, FirmwareInfo firmwareInfo)
        {
            // CountFinishRow is set to KNumPollingType, which is 1 because PollingType holds only
            // KInq_Update before its count marker, so one reply finishes the row.
            lock (_lockCountFinishRow)
            {
                firmwareInfo.CountFinishRow.Value = KNumPollingType;
            }

            // InitInq must come before the inquiry, since TryInq_Update reads the slot it fills.
            InitInq(cgiIdx, ipAddress, user, pass);
            TryInq(cgiIdx, firmwareInfo);
        }

        /// <summary>INQ開始</summary>
        /// <param name="cgiIdx"></param>
        /// <param name="firmwareInfo"></param>
        private void TryInq(int cgiIdx, FirmwareInfo firmwareInfo)
        {
            // Update情報取得
            TryInq_Update(cgiIdx, firmwareInfo);
        }
        #endregion

        #region コールバック
        /// <summary>一行分終了</summary>
        /// <param name="firmwareInfo"></param>
        protected override void FinishRow(FirmwareInfo firmwareInfo)
        {
            // Each finished row removes one from the batch count; at zero the base calls
            // FinishAll.
            DecCountAll();
        }

        /// <summary>全行終了</summary>
        protected override void FinishAll()
        {
            // _doPolling is cleared before LocalFinish so that the Wait inside FinishPolling,
            // reached from LocalFinish, returns at once instead of waiting on this same cycle.
            lock (_lockDoPolling)
            {
                _doPolling = false;
            }

            LocalFinish();
        }

        /// <summary>終了待ち</summary>
        private void Wait()
        {
            // Waits in 100 ms steps until no cycle is in flight; both Exec and FinishPolling rely
            // on this to keep cycles apart.
            while (true)
            {
                bool doPolling;

                lock (_lockDoPolling)
                {
                    doPolling = _doPolling;
                }

                if (doPolling == false)
                {
                    break;
                }

                Thread.Sleep(100);
            }
        }

        /// <summary>Update情報取得：データセット</summary>
        /// <param name="dic"></param>
        /// <param name="firmwareInfo"></param>
        protected override void SetData_Update(Dictionary<string, string> dic, FirmwareInfo firmwareInfo)
        {
            // state
            string responceStr = null;

            // KEY
            if (dic.ContainsKey("UpdateState"))
            {
                // A reply without the UpdateState key leaves responceStr null, and the row becomes
                // Unknown.
                responceStr = dic["UpdateState"];
            }

            // 内容
            FirmwareInfo.UpdateStateType updateStateType = FirmwareInfo.UpdateStateType.KState_Unknown;
            if (responceStr != null)
            {
                // The switch compares exactly: "busy" gives KState_Busy, while "Busy" or any other
                // text matches no case and stays Unknown.
                switch (responceStr)
                {
                    case KState_Idle:
                        updateStateType = FirmwareInfo.UpdateStateType.KState_Idle;
                        break;

                    case KState_Busy:
                        updateStateType = FirmwareInfo.UpdateStateType.KState_Busy;
                        break;

                    case KState_Error:
                        updateStateType = FirmwareInfo.UpdateStateType.KState_Error;
                        break;

                    default:
                        break;
                }
            }

            // The state is written even when Unknown, replacing the previous reading; Init reads
            // it at the next StartPolling.
            firmwareInfo.StateType.Value = updateStateType;
        }

        /// <summary>完了時の列</summary>
        private void LocalFinish()
        {
            // 更新完了かつUpload成功の行を選択
            var firmwareInfoList = _firmwareModel.FirmwareData();

            // 状態遷移
            foreach (var firmwareInfo in firmwareInfoList)
            {
                // Within this file only Init writes IsFinish; here the transition model is run on
                // every eligible row each cycle, and the check below reads the result.
                if (firmwareInfo.IsSelected.Value && firmwareInfo.IsSuccessExecSetUpdate.Value)
                {
                    _execStateTransModel.Exec(firmwareInfo);
                }
            }

            // 終了しているか
            bool isFinish = true;

            // One unfinished eligible row keeps polling going; with no eligible rows, isFinish
            // stays true and polling ends.
            foreach (var firmwareInfo in firmwareInfoList)
            {
                if (firmwareInfo.IsSelected.Value && (firmwareInfo.IsSuccessExecSetUpdate.Value == true))
                {
                    if (firmwareInfo.IsFinish.Value == false)
                    {
                        isFinish = false;
                        break;
                    }
                }
            }

            if (isFinish == true)
            {
                // Polling is stopped before the caller is notified, so the callback runs after the
                // manager has been told to finish.
                FinishPolling();

                if (_callbackFinish != null)
                {
                    // 上位へ終了を通知
                    _callbackFinish();
                }
            }
        }
        #endregion

        #region クラス
        /// <summary>ポーリング用パラメタ</summary>
        public class Param
        {
            /// <summary>パス１</summary>
            public string pathOne;

            /// <summary>パス２</summary>
            public string pathTwo;

            /// <summary>パス３</summary>
            public string pathThree;

            /// <summary>JSON情報</summary>
            public AsJsonInfo readJsonInfo;
        }
        #endregion
    }
}
