/*
 * Repeats a lighter inquiry round over the list rows through a polling manager whose callback runs
 * Exec, until FinishPolling stops it. StartPolling reads the config once and hands the paths and
 * that snapshot to the manager. Each round waits for the previous one, marks itself running and
 * runs its inquiries on a pool task. It then waits until the overall count reaches zero, and
 * FinishAll clears the running flag. The _doPolling flag, read and written under its lock, is what
 * serializes rounds and lets FinishPolling wait for a round in progress.
 */
using Norvilia.Services;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Norvilia.Models
{
    public class SettingSystemPollingModel : SettingSystemCgiInqComModel
    {
        /// <summary>
        /// Arguments for one polling setup; readJsonInfo is the config snapshot read at
        /// StartPolling and reused for every round.
        /// </summary>
        public class Param
        {
            public string pathOne;
            public string pathTwo;
            public string pathThree;
            public AsJsonInfo readJsonInfo;
        }

        /// <summary>
        /// Interval handed to the polling manager along with the Exec callback.
        /// </summary>
        private const int KInterval = 1000;

        private AsPollingManager _pollingManager;

        /// <summary>
        /// True from when Exec starts a round until FinishAll; Wait spins on it.
        /// </summary>
        private bool   _doPolling   = false;
        private readonly object _lockDoPolling = new object();

        public SettingSystemPollingModel (
            SettingListSystemModel settingSystemModel,
            CommonJsonModel jsonModel,
            CommonPasswordModel commonCryptokeyModel
        )
            : base(settingSystemModel, jsonModel, commonCryptokeyModel)
        {
            _pollingManager = new AsPollingManager(
                KInterval,
                param =>
                {
                    Exec(param);
                },
                null
            );
        }

        public override CgiInqType Type()
        {
            return CgiInqType.KCgiInq_Polling;
        }

        public void StartPolling(string pathOne, string pathTwo, string pathThree)
        {
            // Clearing _cgiInq while a round is still using it would break that round, so the timer
            // is stopped and the wait comes first.
            FinishPolling();
            // Null makes the next UpdateList rebuild the slot array for the new paths.
            _cgiInq = null;
            // If the config can't be read, SetParam returns without handing a new param to the
            // manager.
            SetParam(pathOne, pathTwo, pathThree);
            _pollingManager.Start();
        }

        /// <summary>
        /// Stops the manager, then blocks the caller until a running round, if any, has cleared the
        /// flag.
        /// </summary>
        public void FinishPolling()
        {
            _pollingManager.Finish();
            Wait();
        }

        private void SetParam(string pathOne, string pathTwo, string pathThree)
        {
            var readJsonInfo = _jsonModel.ReadConfigFile(null);
            if (readJsonInfo == null) return;

            var param           = new Param();
            param.pathOne       = pathOne;
            param.pathTwo       = pathTwo;
            param.pathThree     = pathThree;
            param.readJsonInfo  = readJsonInfo;

            _pollingManager.SetParam(param);
        }

        /// <summary>
        /// Wait comes first so a round never starts while the previous one still runs. Nothing
        /// happens with no rows or with a param that isn't a Param, null included, and the flag is
        /// set only once a round will run.
        /// </summary>
        private void Exec(object param)
        {
            Wait();

            if (_settingSystemModel.SettingListSystemData().Count == 0) return;
            if (!(param is Param)) return;

            lock (_lockDoPolling)
            {
                _doPolling = true;
            }

            var argv = param as Param;
            ExecMain(argv.pathOne, argv.pathTwo, argv.pathThree, argv.readJsonInfo);
        }

        /// <summary>
        /// Runs ExecTask on the thread pool but blocks until it ends, so Exec returns only after
        /// the round's count reaches zero.
        /// </summary>
        private void ExecMain(string pathOne, string pathTwo, string pathThree, AsJsonInfo readJsonInfo)
        {
            Task.Run(
                () =>
                {
                    ExecTask(
                        pathOne,
                        pathTwo,
                        pathThree,
                        readJsonInfo
                    );
                }
            ).Wait();
        }

        private void ExecTask(string pathOne, string pathTwo, string pathThree, AsJsonInfo readJsonInfo)
        {
            UpdateList(
                pathOne,
                pathTwo,
                pathThree,
                readJsonInfo
            );

            // Checks the overall count every 100 ms until it reaches zero. UpdateList sets the
            // count before returning, so this loop doesn't read a zero left from the previous
            // round.
            while (true)
            {
                var totalFinished = 0;
                lock (_lockCountFinishAll)
                {
                    totalFinished = _countFinishAll;
                }
                if (totalFinished == 0) break;
                Thread.Sleep(100);
            }
        }

        private void UpdateList(string pathOne, string pathTwo, string pathThree, AsJsonInfo readJsonInfo)
        {
            var settingSystemData   = _settingSystemModel.SettingListSystemData();
            var settingSystemInfo   = new SettingListSystemInfo[settingSystemData.Count];
            settingSystemData.CopyTo(settingSystemInfo, 0);

            // The slot array is built only when null, so it is reused round after round and
            // rebuilt only after StartPolling.
            if (_cgiInq == null)
            {
                var cgiCnt = 0;
                foreach (var searchData in readJsonInfo.Search)
                {
                    if (pathOne != searchData.PathOne)     continue;
                    if (pathTwo != searchData.PathTwo)     continue;
                    if (pathThree != searchData.PathThree) continue;
                    cgiCnt++;
                }

                _cgiInq = new AsCgiManagerInq[cgiCnt];
                for (int i = 0; i < cgiCnt; i++)
                {
                    _cgiInq[i] = null;
                }
            }

            // Only rows paired with a matching entry get requests, so only they are counted; the
            // count is set before any request goes out, and an empty round finishes here.
            int rowNum = Math.Min(settingSystemInfo.Length, _cgiInq.Length);
            lock (_lockCountFinishAll)
            {
                _countFinishAll = rowNum;
            }
            // rowNum is the smaller of rows and slots: 3 rows and 4 matching entries give 3, and
            // the loop stops at index 3. Zero calls FinishAll directly so the running flag is
            // cleared and Wait doesn't block.
            if (rowNum == 0)
            {
                FinishAll();
                return;
            }

            var cgiIdx = 0;
            foreach (var searchData in readJsonInfo.Search)
            {
                if (pathOne != searchData.PathOne)     continue;
                if (pathTwo != searchData.PathTwo)     continue;
                if (pathThree != searchData.PathThree) continue;

                var ipAddress       = searchData.IpAddress;
                var macAddress      = searchData.MacAddress;
                var username        = searchData.Username.IsDefault == true ?  _commonCryptokeyModel.Username() : searchData.Username.Username;
                var decryptPassword = string.Empty;
                if (searchData.Cryptokey.SameAsAdmin == true)
                {
                    decryptPassword = _commonCryptokeyModel.Cryptokey();
                }
                else
                {
                    byte[] _key = null;
                    byte[] _iv  = null;
                    _commonCryptokeyModel.GenKeyFromPassword(
                        _commonCryptokeyModel.Cryptokey(),
                        out _key,
                        out _iv
                    );
                    decryptPassword = _commonCryptokeyModel.Decrypt(
                        searchData.Cryptokey.Cryptokey,
                        _key,
                        _iv
                    );
                }

                // Stops pairing once every row has an entry; further matching entries get no
                // inquiry.
                if (cgiIdx >= settingSystemInfo.Length)
                {
                    break;
                }

                GetListMain(
                    cgiIdx,
                    ipAddress,
                    username,
                    decryptPassword,
                    macAddress,
                    pathOne,
                    pathTwo,
                    pathThree,
                    settingSystemInfo[cgiIdx]
                );
                cgiIdx++;
            }
        }

        private void GetListMain (
            int                      cgiIdx,
            string                   ipAddress,
            string                   user,
            string                   pass,
            string                   macAddress,
            string                   pathOne,
            string                   pathTwo,
            string                   pathThree,
            SettingListSystemInfo    settingSystemInfo
        )
        {
            lock (_lockCountFinishRow)
            {
                // Set to 5 to match the five inquiries TryInq starts; polling leaves out the
                // TextApi and Main inquiries of the full round.
                settingSystemInfo.CountFinishRow.Value = 5;
            }

            InitInq(
                cgiIdx,
                ipAddress,
                user,
                pass
            );

            TryInq(
                cgiIdx,
                macAddress,
                pathOne,
                pathTwo,
                pathThree,
                settingSystemInfo
            );
        }

        private void TryInq (
            int                      cgiIdx,
            string                   macAddress,
            string                   pathOne,
            string                   pathTwo,
            string                   pathThree,
            SettingListSystemInfo            settingSystemInfo
        )
        {
            TryInq_Network(
                cgiIdx,
                macAddress,
                settingSystemInfo
            );

            TryInq_System(
                cgiIdx,
                settingSystemInfo
            );

            TryInq_MicInformation(
                cgiIdx,
                pathOne,
                pathTwo,
                pathThree,
                settingSystemInfo
            );

            TryInq_MicSetting(
                cgiIdx,
                settingSystemInfo
            );

            TryInq_Ch1OutputSetting(
                cgiIdx,
                settingSystemInfo
            );
        }

        /// <summary>
        /// Same signal priority as the full round: D and disabled on a failed MAC or path check,
        /// otherwise R, Y or G.
        /// </summary>
        protected override void FinishRow (SettingListSystemInfo settingSystemInfo)
        {
            var isEnabled = true;
            if (!settingSystemInfo.SuccessMacAddress.Value || !settingSystemInfo.SuccessPath.Value)
            {
                settingSystemInfo.Name.Signal.Value = "D";
                isEnabled = false;
            }
            else if (!settingSystemInfo.IsActive.Value)
            {
                settingSystemInfo.Name.Signal.Value = "R";
            }
            else if (settingSystemInfo.MuteForCgi.Value)
            {
                settingSystemInfo.Name.Signal.Value = "Y";
            }
            else
            {
                settingSystemInfo.Name.Signal.Value = "G";
            }
            settingSystemInfo.IsEnabled.Value = isEnabled;

            DecCountAll();
        }

        /// <summary>
        /// Only clears the running flag: polling writes no config and calls no callback, and
        /// clearing lets Wait in Exec or FinishPolling return.
        /// </summary>
        protected override void FinishAll()
        {
            lock (_lockDoPolling)
            {
                _doPolling = false;
            }
        }

        /// <summary>
        /// Busy-waits in 100 ms steps and returns at once when no round is running.
        /// </summary>
        private void Wait()
        {
            while (true)
            {
                var doPolling = false;
                lock (_lockDoPolling)
                {
                    doPolling = _doPolling;
                }
                if (!doPolling) break;
                Thread.Sleep(100);
            }
        }
    }
}
