/*
 * Re-queries the second calibration list every 1000 ms through AsPollingManager, whose callback
 * calls Exec with the Param built by SetParam. StartPolling stops and waits for any run in
 * progress, clears _cgiInq so the next run re-pairs rows with entries, reads the config once and
 * starts the manager. Each Exec waits until _doPolling is false, sets it, and runs ExecTask on a
 * pool task while blocking until that task ends. ExecTask issues the inquiries and checks the
 * shared counter every 100 ms until it reaches zero. FinishAll only clears _doPolling; unlike the
 * one-time inquiry it writes no config and calls no callback.
 */
using Norvilia.Services;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Norvilia.Models
{
    public class CalibrationSecondPollingModel : CalibrationSecondCgiInqComModel
    {
        // ポーリング間隔[msec]
        private const int KInterval = 1000;

        private readonly AsPollingManager _pollingManager;
        /// <summary>
        /// True from the start of a run until FinishAll, and read by Wait to keep runs from
        /// overlapping; guarded by _lockDoPolling.
        /// </summary>
        private bool _doPolling;
        private readonly object _lockDoPolling = new object();

        public CalibrationSecondPollingModel(
            CalibrationListSecondModel calibrationSecondModel,
            CommonJsonModel jsonModel,
            CommonPasswordModel commonCryptokeyModel
            ) :
            base(
                calibrationSecondModel,
                jsonModel,
                commonCryptokeyModel
                )
        {
            _pollingManager = new AsPollingManager(KInterval, (param) =>
            {
                Exec(param);
            });
        }

        public override CgiInqType Type()
        {
            return CgiInqType.KCgiInq_Polling;
        }

        public void StartPolling(string pathOne, string pathTwo, string pathThree)
        {
            // Stopping and waiting first keeps a run in progress from using _cgiInq while it is
            // being reset.
            FinishPolling();

            // Exec呼び出しごとにAsCgiManagerInqのインスタンス生成を行っているため
            // nullを入れて整理しておく
            _cgiInq = null;

            SetParam(pathOne, pathTwo, pathThree);
            _pollingManager.Start();
        }

        public void FinishPolling()
        {
            _pollingManager.Finish();
            Wait();
        }

        public class Param
        {
            public string pathOne;
            public string pathTwo;
            public string pathThree;
            public AsJsonInfo readJsonInfo;
        }

        private void SetParam(string pathOne, string pathTwo, string pathThree)
        {
            // With an unreadable config no new Param is set, but the manager is still started;
            // Exec returns early when what it receives is not a Param.
            var readJsonInfo = _jsonModel.ReadConfigFile();
            if (readJsonInfo == null)
            {
                return;
            }

            var param = new Param();
            param.pathOne = pathOne;
            param.pathTwo = pathTwo;
            param.pathThree = pathThree;
            param.readJsonInfo = readJsonInfo;

            _pollingManager.SetParam(param);
        }

        private void Exec(object param)
        {
            // Blocks until the previous run has cleared _doPolling.
            Wait();

            var collection = _calibrationSecondModel.CalibrationListSecondData();
            // An empty list returns before _doPolling is set, so there is nothing to clear later.
            if (collection.Count == 0)
            {
                return;
            }

            var tempParam = param as Param;
            if (tempParam == null)
            {
                return;
            }

            lock (_lockDoPolling)
            {
                _doPolling = true;
            }

            ExecMain(tempParam.pathOne, tempParam.pathTwo, tempParam.pathThree, tempParam.readJsonInfo);
        }

        private void ExecMain(string pathOne, string pathTwo, string pathThree, AsJsonInfo readJsonInfo)
        {
            // Task.Run followed by Wait keeps the polling callback blocked until every response of
            // this run has arrived.
            var task = Task.Run(() =>
            {
                ExecTask(pathOne, pathTwo, pathThree, readJsonInfo);
            });
            task.Wait();
        }

        private void ExecTask(string pathOne, string pathTwo, string pathThree, AsJsonInfo readJsonInfo)
        {
            // 内部で全スレッドの終了を待つようにする
            UpdateList(pathOne, pathTwo, pathThree, readJsonInfo);

            // Checks the counter every 100 ms under its lock; the loop ends only when the counter
            // reaches zero.
            while (true)
            {
                int count;
                lock (_lockCountFinishAll)
                {
                    count = _countFinishAll;
                }
                if (count == 0)
                {
                    break;
                }

                System.Threading.Thread.Sleep(100);
            }
        }

        private void UpdateList(string pathOne, string pathTwo, string pathThree, AsJsonInfo readJsonInfo)
        {
            var collection = _calibrationSecondModel.CalibrationListSecondData();
            var calibrationSecondData = new CalibrationListSecondInfo[collection.Count];
            collection.CopyTo(calibrationSecondData, 0);

            // _countFinishAllは子スレッドで到達したらデクリメントしてくのでロックしておく
            lock (_lockCountFinishAll)
            {
                // This value matters only for the empty-list exit, since it is overwritten with
                // rowNum below.
                _countFinishAll = collection.Count;
            }

            // リストに要素がない場合はそのまま処理を抜ける
            if (collection.Count == 0)
            {
                FinishAll();
                return;
            }

            // 1回目は取得すべきcgi情報をリストアップ
            if (_cgiInq == null)
            {
                var cgiInfoCount = 0;
                foreach (var unitSearch in readJsonInfo.Search)
                {
                    if (
                        pathOne == unitSearch.PathOne &&
                        pathTwo == unitSearch.PathTwo &&
                        pathThree == unitSearch.PathThree &&
                        unitSearch.IpAddress == calibrationSecondData[cgiInfoCount].Name.IpAddress.Value
                    )
                    {
                        cgiInfoCount++;

                        // カウントが超えないように対応
                        if (cgiInfoCount == collection.Count)
                        {
                            break;
                        }
                    }
                }

                _cgiInq = new AsCgiManagerInq[cgiInfoCount];
                for (int i = 0; i < cgiInfoCount; i++)
                {
                    _cgiInq[i] = null;
                }
            }

            // Only rows paired with a matching entry get requests, so only they are counted.
            int rowNum = Math.Min(calibrationSecondData.Length, _cgiInq.Length);
            lock (_lockCountFinishAll)
            {
                _countFinishAll = rowNum;
            }
            if (rowNum == 0)
            {
                FinishAll();
                return;
            }

            // 取得
            var cgiCount = 0;
            // Pairs entries with rows by matching IP in order, as CalibrationSecondCgiInqModel
            // does.
            foreach (var unitSearch in readJsonInfo.Search)
            {
                if (
                    pathOne != unitSearch.PathOne ||
                    pathTwo != unitSearch.PathTwo ||
                    pathThree != unitSearch.PathThree
                )
                {
                    continue;
                }

                var ipAddress = unitSearch.IpAddress;
                if (ipAddress != calibrationSecondData[cgiCount].Name.IpAddress.Value)
                {
                    continue;
                }

                var macAddress = unitSearch.MacAddress;

                string user;
                if (unitSearch.Username.IsDefault == true)
                {
                    user = _commonCryptokeyModel.Username();
                }
                else
                {
                    user = unitSearch.Username.Username;
                }

                string pass;
                if (unitSearch.Cryptokey.SameAsAdmin == true)
                {
                    pass = _commonCryptokeyModel.Cryptokey();
                }
                else
                {
                    _commonCryptokeyModel.GenKeyFromPassword(_commonCryptokeyModel.Cryptokey(), out var salt, out var iv);
                    pass = _commonCryptokeyModel.Decrypt(unitSearch.Cryptokey.Cryptokey, salt, iv);
                }

                GetListMain(cgiCount, ipAddress, user, pass, macAddress, pathOne, pathTwo, pathThree, calibrationSecondData[cgiCount]);

                cgiCount++;
                if (cgiCount == collection.Count)
                {
                    break;
                }
            }

            return;
        }

        private void GetListMain(
            int cgiIdx,
            string ipAddress,
            string user,
            string pass,
            string macAddress,
            string pathOne,
            string pathTwo,
            string pathThree,
            CalibrationListSecondInfo calibrationSecondInfo
            )
        {
            // 1行処理完了カウント
            lock (_lockCountFinishRow)
            {
                // Set to 5, one for each inquiry TryInq starts, before any request is sent.
                calibrationSecondInfo.CountFinishRow.Value = 5;
            }

            InitInq(cgiIdx, ipAddress, user, pass);

            TryInq(cgiIdx, macAddress, pathOne, pathTwo, pathThree, calibrationSecondInfo);
        }

        private void TryInq(
            int cgiIdx,
            string macAddress,
            string pathOne,
            string pathTwo,
            string pathThree,
            CalibrationListSecondInfo calibrationSecondInfo
            )
        {
            TryInq_Network(cgiIdx, macAddress, calibrationSecondInfo);
            TryInq_MicInformation(cgiIdx, pathOne, pathTwo, pathThree, calibrationSecondInfo);
            TryInq_MicSetting(cgiIdx, calibrationSecondInfo);
            TryInq_Ch1DspSetting(cgiIdx, calibrationSecondInfo);
            TryInq_Ch1OutputSetting(cgiIdx, calibrationSecondInfo);
        }

        /// <summary>
        /// Only mute is read; GainSetting is not touched here, unlike the one-time inquiry, so it
        /// keeps its current value.
        /// </summary>
        protected override void SetData_Ch1OutputSetting(Dictionary<string, string> dic, CalibrationListSecondInfo calibrationSecondInfo)
        {
            string muteStr = null;
            if (dic.ContainsKey("Ch1MicMute"))
            {
                muteStr = dic["Ch1MicMute"];
            }
            if (muteStr == "on")
            {
                calibrationSecondInfo.MuteForCgi.Value = true;
            }
            else
            {
                calibrationSecondInfo.MuteForCgi.Value = false;
            }
        }

        /// <summary>
        /// Same signal priority and level rules as the one-time inquiry: "D" disables the row and
        /// zeroes its levels, then "R", "Y" and "G".
        /// </summary>
        protected override void FinishRow(CalibrationListSecondInfo calibrationSecondInfo)
        {
            var isEnabled = true;
            if (
                !calibrationSecondInfo.SuccessMacAddress.Value ||
                !calibrationSecondInfo.SuccessPath.Value)
            {
                calibrationSecondInfo.Name.Signal.Value = "D";
                isEnabled = false;
            }
            else if (!calibrationSecondInfo.IsActive.Value)
            {
                calibrationSecondInfo.Name.Signal.Value = "R";
            }
            else if (calibrationSecondInfo.MuteForCgi.Value)
            {
                calibrationSecondInfo.Name.Signal.Value = "Y";
            }
            else
            {
                calibrationSecondInfo.Name.Signal.Value = "G";
            }

            calibrationSecondInfo.IsEnabled.Value = isEnabled;
            if (calibrationSecondInfo.IsEnabled.Value)
            {
                calibrationSecondInfo.OutputLevel.Value = calibrationSecondInfo.OutputLevelForCgi.Value;
                calibrationSecondInfo.Limiter.Value = calibrationSecondInfo.LimiterForCgi.Value;
            }
            else
            {
                calibrationSecondInfo.OutputLevel.Value = 0;
                calibrationSecondInfo.Limiter.Value = 0;
            }

            DecCountAll();
        }

        /// <summary>
        /// Clearing the flag releases Wait, both in FinishPolling and at the start of the next
        /// Exec.
        /// </summary>
        protected override void FinishAll()
        {
            lock (_lockDoPolling)
            {
                _doPolling = false;
            }
        }

        /// <summary>
        /// Sleeps in 100 ms steps until _doPolling is false, so it returns immediately when no run
        /// is in progress.
        /// </summary>
        private void Wait()
        {
            while (true)
            {
                bool doPolling;
                lock (_lockDoPolling)
                {
                    doPolling = _doPolling;
                }

                if (!doPolling)
                {
                    break;
                }

                System.Threading.Thread.Sleep(100);
            }
        }
    }
}
