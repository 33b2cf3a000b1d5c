/*
 * Runs a repeating cycle that, for each calibration list row paired with a config search entry on
 * the requested paths, queries a device over CGI, optionally turns its test signal on, and turns
 * the replies into the row's status signal, enable state, output level and limiter. StartPolling
 * ends any running cycle, drops the CGI client arrays, packs the config into a Param and starts
 * the AsPollingManager, whose callback is Exec. Exec waits for the previous cycle, sets _doPolling
 * and runs UpdateList on a pool thread until _countFinishAll reaches zero. FinishAll clears
 * _doPolling.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Threading.Tasks;
using Norvilia.Services;
using Reactive.Bindings;
using System.Reactive.Concurrency;
using System.Threading;

namespace Norvilia.Models
{
    public class CalibrationFirstPollingModel : CalibrationFirstCgiInqComModel
    {
        /// <summary>
        /// The polling manager is built once with the fixed interval. Its callback forwards the
        /// manager's parameter object to Exec, which ignores anything that is not a Param.
        /// </summary>
        public CalibrationFirstPollingModel(
            CalibrationListFirstModel calibrationFirstModel, 
            CommonJsonModel jsonModel, 
            CommonPasswordModel commonCryptokeyModel,
            CalibrationControlFirstEnableModel calControlEnableModel)
            :base(calibrationFirstModel, jsonModel, commonCryptokeyModel, calControlEnableModel)
        {
            _pollingManager = new AsPollingManager(KInterval, (object param) =>
            {
                Exec(param);
            }, null);
        }

        /// <summary>
        /// Marks this model as the polling variant of CgiInqType.
        /// </summary>
        public override CgiInqType Type()
        {
            return CgiInqType.KCgiInq_Polling;
        }

        public void StartPolling(string pathOne, string pathTwo, string pathThree)
        {
            // ポーリング制御で共有しているデータにアクセス探作をしないように、
            // ポーリング終了を待ってから必要なパラメータを引数にセットする。
            FinishPolling();

            // The client arrays are nulled so that UpdateList allocates new ones, sized for the
            // entries that match the new paths.
            _cgiInq = null;
            _cgiSet = null;

            // If the config file cannot be read, SetParam hands nothing to the manager, but
            // polling is still started.
            SetParam(pathOne, pathTwo, pathThree);

            _pollingManager.Start();
        }

        /// <summary>
        /// Asks the manager to finish, then blocks until any cycle in progress has cleared
        /// _doPolling. The caller gets control back only when no cycle is mid-flight.
        /// </summary>
        public void FinishPolling()
        {
            _pollingManager.Finish();
            Wait();
        }

        /// <summary>
        /// The config is read here when polling starts, not inside Exec, and travels to each tick
        /// inside the Param object.
        /// </summary>
        private void SetParam(string pathOne, string pathTwo, string pathThree)
        {
            // 設定ファイルを読む
            AsJsonInfo readJsonInfo = _jsonModel.ReadConfigFile(null);
            if (readJsonInfo == null)
            {
                return;
            }

            Param param = new Param();
            param.pathOne = pathOne;
            param.pathTwo = pathTwo;
            param.pathThree = pathThree;
            param.readJsonInfo = readJsonInfo;

            _pollingManager.SetParam(param);
        }

        /// <summary>
        /// Runs on each tick. Wait comes first so cycles never overlap: a tick that arrives before
        /// the previous cycle finishes blocks here until FinishAll clears _doPolling. An empty
        /// calibration list or a parameter that is not a Param skips the cycle without setting the
        /// flag.
        /// </summary>
        private void Exec(object param)
        {
            Wait();
            if (_calibrationFirstModel.CalibrationListFirstData().Count == 0)
            {
                return;
            }
            if (!(param is Param))
            {
                return;
            }

            // Set before any work starts. FinishAll clears it once the rows are done, or at once
            // when no row is paired.
            lock (_lockDoPolling)
            {
                _doPolling = true;
            }

            Param p = param as Param;
            ExecMain(p.pathOne, p.pathTwo, p.pathThree, p.readJsonInfo);
        }

        /// <summary>
        /// ExecTask runs on the thread pool, but t.Wait keeps this call synchronous, so Exec
        /// returns only after the whole cycle is finished.
        /// </summary>
        private void ExecMain(string pathOne, string pathTwo, string pathThree, AsJsonInfo readJsonInfo)
        {
            // 非同期処理とする
            Task t = Task.Run(
            () =>
            {
                ExecTask(pathOne, pathTwo, pathThree, readJsonInfo);
            }
            );
            t.Wait();
        }
        
        /// <summary>
        /// UpdateList only sends requests, and completion arrives later through response callbacks.
        /// This loop therefore checks _countFinishAll every 100 ms until the rows have counted it
        /// down to zero.
        /// </summary>
        private void ExecTask(string pathOne, string pathTwo, string pathThree, AsJsonInfo readJsonInfo)
        {
            // リストの値更新
            UpdateList(pathOne, pathTwo, pathThree, readJsonInfo);

            // CGI問い合わせ対象数が 0 になるまで待つ
            while (true)
            {
                int cnt;
                lock (_lockCountFinishAll)
                {
                    cnt = _countFinishAll;
                }
                if (cnt == 0)
                {
                    break;
                }
                Thread.Sleep(100);
            }
        }

        private void UpdateList(string pathOne, string pathTwo, string pathThree, AsJsonInfo readJsonInfo)
        {
            // Copies the rows into an array so the pairing below indexes a fixed snapshot.
            ReactiveCollection<CalibrationListFirstInfo> calList = _calibrationFirstModel.CalibrationListFirstData();
            CalibrationListFirstInfo[] info = new CalibrationListFirstInfo[calList.Count];
            calList.CopyTo(info, 0);

            // CGI 問い合わせの対象数
            int cgiInqNum = 0;
            // Counts the config search entries whose three paths all equal the requested ones;
            // these are the devices to query.
            foreach (AsJsonInfoSearch search in readJsonInfo.Search)
            {
                if (pathOne == search.PathOne && pathTwo == search.PathTwo && pathThree == search.PathThree)
                {
                    cgiInqNum++;
                }
            }

            // Only rows paired with a matching entry get requests, so only they are counted.
            int rowNum = Math.Min(info.Length, cgiInqNum);
            // The total is stored before any request goes out, so callbacks only ever count down
            // from it. For example, 3 matching entries and 2 rows give rowNum 2: arrays of size 3
            // are allocated, and the loop stops after pairing two rows.
            lock (_lockCountFinishAll)
            {
                _countFinishAll = rowNum;
            }
            // With nothing to query, the cycle is ended here by FinishAll. Without this, ExecTask
            // would return but _doPolling would stay set.
            if (rowNum == 0)
            {
                FinishAll();
                return;
            }

            // CGI 問い合わせの対象数分 CGI クラスを用意する
            if (_cgiInq == null)
            {
                // The arrays are sized by matching entries, not by rows. They are allocated only
                // after StartPolling has reset them, so they persist across cycles.
                _cgiInq = new AsCgiManagerInq[cgiInqNum];
                for (int ii = 0; ii < cgiInqNum; ii++)
                {
                    _cgiInq[ii] = null;
                }
            }
            if (_cgiSet == null)
            {
                _cgiSet = new AsCgiManagerSet[cgiInqNum];
                for (int ii = 0; ii < cgiInqNum; ii++)
                {
                    _cgiSet[ii] = null;
                }
            }

            //リストの値を更新
            int cgiIdx = 0;
            // Pairs the k-th matching entry, in config order, with the k-th row of the snapshot.
            // cgiIdx also indexes both client arrays.
            foreach (AsJsonInfoSearch rec in readJsonInfo.Search)
            {
                if (pathOne != rec.PathOne || pathTwo != rec.PathTwo || pathThree != rec.PathThree)
                {
                    continue;
                }

                // Stops once every row has a device; extra matching entries get no request.
                if (cgiIdx >= info.Length)
                {
                    break;
                }

                string ipAddress = rec.IpAddress;
                string macAddress = rec.MacAddress;

                string user;
                // A default username falls back to the shared one from the password model.
                if (rec.Username.IsDefault == true)
                {
                    user = _commonCryptokeyModel.Username();
                }
                else
                {
                    user = rec.Username.Username;
                }

                string pass;
                // When SameAsAdmin is set, the admin cryptokey itself is used as the device
                // password.
                if (rec.Cryptokey.SameAsAdmin == true)
                {
                    pass = _commonCryptokeyModel.Cryptokey();
                }
                else
                {
                    // 管理者パスワードから暗号化キーを生成する
                    byte[] key = null;
                    byte[] iv = null;
                    _commonCryptokeyModel.GenKeyFromPassword(_commonCryptokeyModel.Cryptokey(), out key, out iv);

                    // パスワードを復号化する
                    pass = _commonCryptokeyModel.Decrypt(rec.Cryptokey.Cryptokey, key, iv);
                }

                GetListMain(cgiIdx, ipAddress, user, pass, macAddress, pathOne, pathTwo, pathThree, info[cgiIdx]);

                cgiIdx++;
            }
        }

        /// <summary>
        /// Sets the row's expected response count before any request is sent: five inquiries from
        /// TryInq plus one set from TrySet. This gives 6 when TestSignal is on and 5 when it is
        /// off, because TrySet sends nothing in that case.
        /// </summary>
        private void GetListMain(int cgiIdx, string ipAddress, string user, string pass, string macAddress,
                                 string pathOne, string pathTwo, string pathThree, CalibrationListFirstInfo calibrationFirstInfo)
        {
            int cntRow = 6;
            bool beep = calibrationFirstInfo.TestSignal.Value;
            if (beep == false)
            {
                cntRow--;   // POST は要求しないので -1 する
            }

            int curCntRow;
            lock (_lockCountFinishRow)
            {
                curCntRow = calibrationFirstInfo.CntFinishRowForCgi.Value;
            }

            lock (_lockCountFinishRow)
            {
                calibrationFirstInfo.CntFinishRowForCgi.Value = cntRow;
            }

            // Both clients use the same index as the requests that follow, so each paired device
            // gets its own slot in _cgiInq and _cgiSet.
            InitInq(cgiIdx, ipAddress, user, pass);
            InitSet(cgiIdx, ipAddress, user, pass);
            TryInq(cgiIdx, macAddress, pathOne, pathTwo, pathThree, calibrationFirstInfo);
            TrySet(cgiIdx, beep, calibrationFirstInfo);
        }

        private void TryInq(int cgiIdx, string macAddress, string pathOne, string pathTwo, string pathThree, 
                            CalibrationListFirstInfo calibrationFirstInfo)
        {
            TryInq_Network(cgiIdx, macAddress, calibrationFirstInfo);
            TryInq_MicInformation(cgiIdx, pathOne, pathTwo, pathThree, calibrationFirstInfo);
            TryInq_MicSetting(cgiIdx, calibrationFirstInfo);
            TryInq_Ch1DspSetting(cgiIdx, calibrationFirstInfo);
            TryInq_Ch1OutputSetting(cgiIdx, calibrationFirstInfo);
        }

        private void TrySet(int cgiIdx, bool beep, CalibrationListFirstInfo calibrationFirstInfo)
        {
            TrySet_Ch1CalibrationTestSignal(cgiIdx, beep, calibrationFirstInfo);
        }

        /// <summary>
        /// Sends only when the row's TestSignal is on, which is exactly when GetListMain counted a
        /// sixth response. The body is always "on", so polling never switches the signal off.
        /// </summary>
        private void TrySet_Ch1CalibrationTestSignal(int cgiIdx, bool beep, CalibrationListFirstInfo calibrationFirstInfo)
        {
            if (beep == false)
            {
                return;
            }

            string requestUrl = "Ch1CalibrationTestSignal";
            string body = "on";
            _cgiSet[cgiIdx].Set(requestUrl, body, (HttpStatusCode statusCode) =>
            {
                Responce_Ch1CalibrationTestSignal(statusCode, calibrationFirstInfo);
            });
        }

        /// <summary>
        /// The status is ignored; the set response only counts the row down, whatever the outcome.
        /// </summary>
        private void Responce_Ch1CalibrationTestSignal(HttpStatusCode statusCode, CalibrationListFirstInfo calibrationFirstInfo)
        {
            DecCountRow(calibrationFirstInfo);
        }

        /// <summary>
        /// Any value other than exactly "on", including a missing key, clears MuteForCgi, which
        /// FinishRow uses to choose signal "Y".
        /// </summary>
        protected override void SetData_Ch1OutputSetting(Dictionary<string, string> dic, CalibrationListFirstInfo calibrationFirstInfo)
        {
            string mute = null;
            if (dic.ContainsKey("Ch1MicMute"))
            {
                mute = dic["Ch1MicMute"];
            }

            if (mute == "on")
            {
                calibrationFirstInfo.MuteForCgi.Value = true;
            }
            else
            {
                calibrationFirstInfo.MuteForCgi.Value = false;
            }
        }

        /// <summary>
        /// Turns one row's inquiry results into display state, then counts the row off the cycle
        /// with DecCountAll.
        /// </summary>
        protected override void FinishRow(CalibrationListFirstInfo calibrationFirstInfo)
        {
            // IsActive, IsEnabled ConditionSignal の反映
            bool isEnabled = true;
            // The checks run in priority order: a MAC or path mismatch outranks an inactive
            // device, which outranks mute. A row that is mismatched, inactive and muted therefore
            // shows "D".
            if (calibrationFirstInfo.SuccessMacAddress.Value == false || calibrationFirstInfo.SuccessPath.Value == false)
            {
                // 壊れた
                calibrationFirstInfo.Name.Signal.Value = "D";
                isEnabled = false;
            }
            else if (calibrationFirstInfo.IsActive.Value == false)
            {
                // 止まる
                calibrationFirstInfo.Name.Signal.Value = "R";
            }
            else if (calibrationFirstInfo.MuteForCgi.Value == true)
            {
                // 要調整
                calibrationFirstInfo.Name.Signal.Value = "Y";
            }
            else
            {
                // 稼動中
                calibrationFirstInfo.Name.Signal.Value = "G";
            }

            calibrationFirstInfo.IsEnabled.Value = isEnabled;
            // A disabled row is also deselected, and CorrectIsAllSelected runs so the all-selected
            // state follows the change.
            if (isEnabled == false)
            {
                calibrationFirstInfo.IsSelected.Value = false;
                CorrectIsAllSelected();
            }

            // Limiter, OutputLevel の反映
            if (calibrationFirstInfo.IsEnabled.Value == true)
            {
                // Enabled rows take the polled output level and limiter; disabled rows show 0 for
                // both instead of earlier values.
                calibrationFirstInfo.OutputLevel.Value = calibrationFirstInfo.OutputLevelForCgi.Value;
                calibrationFirstInfo.Limiter.Value = calibrationFirstInfo.LimiterForCgi.Value;
            }
            else
            {
                calibrationFirstInfo.OutputLevel.Value = 0;
                calibrationFirstInfo.Limiter.Value = 0;
            }

            // Kept last so the row's display state is complete before the cycle can be reported
            // finished.
            DecCountAll();
        }

        /// <summary>
        /// Ends a cycle by clearing _doPolling, which releases Wait in the next Exec and in
        /// FinishPolling.
        /// </summary>
        protected override void FinishAll()
        {
            lock (_lockDoPolling)
            {
                _doPolling = false;
            }
        }

        /// <summary>
        /// Reads the flag under its lock in 100 ms steps, with no timeout. It returns only when no
        /// cycle is in progress or after FinishAll has run.
        /// </summary>
        private void Wait()
        {
            while (true)
            {
                bool wait;
                lock (_lockDoPolling)
                {
                    wait = _doPolling;
                }
                if (wait == false)
                {
                    break;
                }
                Thread.Sleep(100);
            }
        }

        private const int KInterval = 1000;    // ポーリング間隔

        private readonly AsPollingManager _pollingManager;

        // ポーリング制御変数
        private bool _doPolling;
        /// <summary>
        /// Guards _doPolling, which Wait reads and Exec and FinishAll write, possibly from
        /// different threads.
        /// </summary>
        private readonly object _lockDoPolling = new object();

        /// <summary>
        /// Carries the three path strings and the config snapshot from SetParam, through the
        /// polling manager, to Exec.
        /// </summary>
        public class Param
        {
            public string pathOne;
            public string pathTwo;
            public string pathThree;
            public AsJsonInfo readJsonInfo;
        }
    }
}
