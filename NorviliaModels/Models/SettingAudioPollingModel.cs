/*
 * Repeatedly re-queries every audio device row for the chosen path triple and refreshes its
 * signal, output level and limiter. StartPolling stops any running round, drops the connection
 * array and hands AsPollingManager a Param holding the paths and the config; the manager then
 * calls Exec on each tick. Exec waits out the previous round, raises _doPolling, and blocks on a
 * pool task that issues the inquiries and spins until the inherited _countFinishAll reaches zero.
 * Each finished row goes through FinishRow, which decrements that counter, and FinishAll clears
 * _doPolling so the next tick and FinishPolling can go on.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

using Norvilia.Services;

namespace Norvilia.Models
{
    public class SettingAudioPollingModel : SettingAudioCgiInqComModel
    {
        /// <summary>
        /// Snapshot handed to the polling manager, so every tick reuses the same paths and config
        /// read without reading the file again.
        /// </summary>
        public class Param
        {
            public string pathOne;
            public string pathTwo;
            public string pathThree;
            public AsJsonInfo readJsonInfo;
        }

        /// <summary>
        /// Tick interval passed to AsPollingManager.
        /// </summary>
        private const int KInterval = 1000;

        private AsPollingManager _pollingManager;
        /// <summary>
        /// True from the start of a round's inquiries until FinishAll runs; Wait reads it so rounds
        /// never overlap. It is guarded by _lockDoPolling because FinishPolling reads it on the
        /// caller's side while Exec and FinishAll write it from the polling code.
        /// </summary>
        private bool _doPolling;
        private readonly object _lockDoPolling = new object();

        public SettingAudioPollingModel(SettingListAudioModel settingAudioModel,
                                        CommonJsonModel jsonModel,
                                        CommonPasswordModel commonCryptokeyModel)
                                        : base(settingAudioModel, jsonModel, commonCryptokeyModel)
        {
            _pollingManager = new AsPollingManager(KInterval, (param) => { Exec(param); });
        }

        override public CgiInqType Type()
        {
            return CgiInqType.KCgiInq_Polling;
        }

        public void StartPolling(string pathOne, string pathTwo, string pathThree)
        {
            // Stopping and waiting first ensures the new parameters are never mixed into a round
            // that is still in flight.
            FinishPolling();

            // Nulling the connection array makes the next UpdateList size a new one for the new
            // path triple instead of reusing the old connections.
            _cgiInq = null;

            SetParam(pathOne, pathTwo, pathThree);

            _pollingManager.Start();
        }

        public void FinishPolling()
        {
            _pollingManager.Finish();

            Wait();
        }

        private void SetParam(string pathOne, string pathTwo, string pathThree)
        {
            var readJsonInfo = _jsonModel.ReadConfigFile();
            // If the config cannot be read, the method returns without handing the manager a new
            // Param.
            if (readJsonInfo == null) return;

            var param           = new Param();
            param.pathOne       = pathOne;
            param.pathTwo       = pathTwo;
            param.pathThree     = pathThree;
            param.readJsonInfo  = readJsonInfo;

            _pollingManager.SetParam(param);
        }

        private void Exec(object param)
        {
            // Blocks until any earlier round has called FinishAll, so two rounds never write the
            // same rows at once.
            Wait();

            // With no rows there is nothing to poll, so the tick is skipped without raising
            // _doPolling.
            if (_settingAudioModel.SettingListAudioData().Count == 0) return;
            if (!(param is Param)) return;

            lock (_lockDoPolling)
            {
                // The flag is raised before the inquiries go out, so FinishPolling and the next
                // tick wait for this round.
                _doPolling = true;
            }

            Param _param = param as Param;
            ExecMain(_param.pathOne, _param.pathTwo, _param.pathThree, _param.readJsonInfo);
        }

        private void ExecMain(string pathOne, string pathTwo, string pathThree, AsJsonInfo readJsonInfo)
        {
            // The Wait call holds the tick until ExecTask returns, including its completion spin.
            Task.Run(() =>
            {
                ExecTask(pathOne, pathTwo, pathThree, readJsonInfo);

            }).Wait();
        }

        private void ExecTask(string pathOne, string pathTwo, string pathThree, AsJsonInfo readJsonInfo)
        {
            UpdateList(pathOne, pathTwo, pathThree, readJsonInfo);

            // Checks every 100 ms until the rows' completions have counted the value set in
            // UpdateList down to zero.
            while (true)
            {
                int countFinishAll;
                lock (_lockCountFinishAll)
                {
                    countFinishAll = _countFinishAll;
                }
                if (countFinishAll == 0) break;

                Thread.Sleep(100);
            }
        }

        private void UpdateList(string pathOne, string pathTwo, string pathThree, AsJsonInfo readJsonInfo)
        {
            var settingAudioInfoList = _settingAudioModel.SettingListAudioData();

            // The loop works on an array copy of the rows, not on the live list.
            SettingListAudioInfo[] settingAudioInfoArray = new SettingListAudioInfo[settingAudioInfoList.Count];
            settingAudioInfoList.CopyTo(settingAudioInfoArray, 0);

            // The array is built only on the first round after StartPolling, and later ticks keep
            // it, so each row's connection carries over between rounds. Its length equals the
            // number of config entries that match the paths.
            if (_cgiInq == null)
            {
                int numInq = 0;
                foreach (AsJsonInfoSearch configLine in readJsonInfo.Search)
                {
                    if (pathOne == configLine.PathOne && pathTwo == configLine.PathTwo && pathThree == configLine.PathThree)
                    {
                        ++numInq;
                    }
                }
                _cgiInq = new AsCgiManagerInq[numInq];

                for (int i = 0; i < numInq; ++i)
                {
                    _cgiInq[i] = null;
                }
            }

            // Only rows paired with a matching entry get requests, so only they are counted; the
            // count is set before any request goes out, and an empty round finishes here.
            int rowNum = Math.Min(settingAudioInfoArray.Length, _cgiInq.Length);
            lock (_lockCountFinishAll)
            {
                _countFinishAll = rowNum;
            }
            if (rowNum == 0)
            {
                FinishAll();
                return;
            }

            // The k-th matching config entry is paired with the k-th row. For example, with 3
            // matches and 2 rows, entries 1 and 2 go to rows 0 and 1 and the loop stops at the
            // third, in line with rowNum = 2.
            int cgiIdx = 0;
            foreach (AsJsonInfoSearch configLine in readJsonInfo.Search)
            {
                if (pathOne == configLine.PathOne && pathTwo == configLine.PathTwo && pathThree == configLine.PathThree)
                {
                    var ipAddress = configLine.IpAddress;
                    var macAddress = configLine.MacAddress;

                    string user;
                    // The default flag takes the account name from the shared password model
                    // instead of from the entry.
                    if (configLine.Username.IsDefault == true)
                    {
                        user = _commonCryptokeyModel.Username();
                    }
                    else
                    {
                        user = configLine.Username.Username;
                    }

                    string pass;
                    // SameAsAdmin reuses the admin cryptokey as it is. Otherwise a salt and IV are
                    // derived from the admin cryptokey and used to decrypt the entry's stored key;
                    // the out results replace the preallocated arrays.
                    if (configLine.Cryptokey.SameAsAdmin == true)
                    {
                        pass = _commonCryptokeyModel.Cryptokey();
                    }
                    else
                    {
                        byte[] pwdSalt = new byte[32];
                        byte[] iniVector = new byte[32];
                        _commonCryptokeyModel.GenKeyFromPassword(_commonCryptokeyModel.Cryptokey(), out pwdSalt, out iniVector);
                        pass = _commonCryptokeyModel.Decrypt(configLine.Cryptokey.Cryptokey, pwdSalt, iniVector);
                    }

                    if (cgiIdx >= settingAudioInfoArray.Length)
                    {
                        break;
                    }

                    GetListMain(cgiIdx, ipAddress, user, pass, macAddress, pathOne, pathTwo, pathThree, settingAudioInfoArray[cgiIdx]);

                    ++cgiIdx;
                }
            }
        }

        private void GetListMain(int cgiIdx, string ipAddress, string user, string pass, string macAddress, string pathOne, string pathTwo, string pathThree, SettingListAudioInfo settingAudioInfo)
        {
            lock (_lockCountFinishRow)
            {
                // Set to 5, the number of inquiries TryInq issues for the row.
                settingAudioInfo.CountFinishRow.Value = 5;
            }

            InitInq(cgiIdx, ipAddress, user, pass);

            TryInq(cgiIdx, macAddress, pathOne, pathTwo, pathThree, settingAudioInfo);
        }

        private void TryInq(int cgiIdx, string macAddress, string pathOne, string pathTwo, string pathThree, SettingListAudioInfo settingAudioInfo)
        {
            TryInq_Network(cgiIdx, macAddress, settingAudioInfo);
            TryInq_MicInformation(cgiIdx, pathOne, pathTwo, pathThree, settingAudioInfo);
            TryInq_MicSetting(cgiIdx, settingAudioInfo);
            TryInq_Ch1DspSetting(cgiIdx, settingAudioInfo);
            TryInq_Ch1OutputSetting(cgiIdx, settingAudioInfo);
        }

        /// <summary>
        /// Turns the device's channel-1 output level into a fraction computed as (value + 96) / 96:
        /// -96 gives 0, -48 gives 0.5 and 0 gives 1. A missing or non-numeric value leaves the
        /// previous fraction in place.
        /// </summary>
        protected override void SetData_Ch1DspSetting(Dictionary<string, string> dic, SettingListAudioInfo settingAudioInfo)
        {
            string Ch1OutputLevel = null;
            if (dic.ContainsKey("Ch1OutputLevel"))
            {
                Ch1OutputLevel = dic["Ch1OutputLevel"];
            }
            int outputLevelForCgi;
            if (int.TryParse(Ch1OutputLevel, out outputLevelForCgi))
            {
                settingAudioInfo.OutputLevelForCgi.Value = Convert.ToDouble(outputLevelForCgi + 96) / 96;
            }

            string Ch1AutoLimiter = null;
            if (dic.ContainsKey("Ch1AutoLimiter"))
            {
                Ch1AutoLimiter = dic["Ch1AutoLimiter"];
            }
            // lv0, lv1 and lv2 map to 0, 1 and 2 and return early. A missing key or any other text
            // falls through to the 0 below.
            if (Ch1AutoLimiter != null)
            {
                switch (Ch1AutoLimiter)
                {
                    case "lv0":
                        settingAudioInfo.LimiterForCgi.Value = 0;
                        return;
                    case "lv1":
                        settingAudioInfo.LimiterForCgi.Value = 1;
                        return;
                    case "lv2":
                        settingAudioInfo.LimiterForCgi.Value = 2;
                        return;
                }
            }
            settingAudioInfo.LimiterForCgi.Value = 0;
        }

        protected override void SetData_Ch1OutputSetting(Dictionary<string, string> dic, SettingListAudioInfo settingAudioInfo)
        {
            string Ch1MicMute = null;
            if (dic.ContainsKey("Ch1MicMute"))
            {
                Ch1MicMute = dic["Ch1MicMute"];
            }
            // Only the exact text "on" counts as muted; any other value, or a missing key, clears
            // the flag.
            if (Ch1MicMute == "on")
            {
                settingAudioInfo.MuteForCgi.Value = true;
            }
            else
            {
                settingAudioInfo.MuteForCgi.Value = false;
            }
        }

        /// <summary>
        /// Signal priority is D when the MAC or path check failed (the row is also disabled), else
        /// R when the mic is inactive, else Y when muted, else G. Only enabled rows show the
        /// inquired level and limiter; disabled rows are reset to 0. The round counter is
        /// decremented last, after the row is settled.
        /// </summary>
        protected override void FinishRow(SettingListAudioInfo settingAudioInfo)
        {
            bool isEnabled = true;
            if (!settingAudioInfo.SuccessMacAddress.Value || !settingAudioInfo.SuccessPath.Value)
            {
                settingAudioInfo.Name.Signal.Value = "D";
                isEnabled = false;
            }
            else if (!settingAudioInfo.IsActive.Value)
            {
                settingAudioInfo.Name.Signal.Value = "R";
            }
            else if (settingAudioInfo.MuteForCgi.Value)
            {
                settingAudioInfo.Name.Signal.Value = "Y";
            }
            else
            {
                settingAudioInfo.Name.Signal.Value = "G";
            }

            settingAudioInfo.IsEnabled.Value = isEnabled;

            if (settingAudioInfo.IsEnabled.Value)
            {
                settingAudioInfo.OutputLevel.Value  = settingAudioInfo.OutputLevelForCgi.Value;
                settingAudioInfo.Limiter.Value      = settingAudioInfo.LimiterForCgi.Value;
            }
            else
            {
                settingAudioInfo.OutputLevel.Value  = 0;
                settingAudioInfo.Limiter.Value      = 0;
            }

            DecCountAll();
        }

        protected override void FinishAll()
        {
            // Clearing the flag releases Wait in FinishPolling and in the next tick's Exec.
            lock (_lockDoPolling)
            {
                _doPolling = false;
            }
        }

        private void Wait()
        {
            // Loops in 100 ms steps while a round is active; returns at once when no round is
            // active.
            while (true)
            {
                bool doPolling;
                lock (_lockDoPolling)
                {
                    doPolling = _doPolling;
                }
                if (doPolling == false) break;

                Thread.Sleep(100);
            }
        }
    }
}
