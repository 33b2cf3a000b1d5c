/*
 * Runs the initial query pass over the calibration list for one combination of three paths.
 * UpdateList picks the config entries whose paths match, resolves each entry's credentials, and
 * sends the five CGI queries for each one through the base class, pairing the n-th matching entry
 * with the n-th list row. As each row completes, FinishRow derives its signal letter and enabled
 * state. When every row is done, FinishAll writes the reported names and descriptions back to the
 * config, invokes the caller's callback and starts polling for the same paths. Type() returns
 * KCgiInq_Init, so managers are created without the polling flag.
 */
using System;
using System.Collections.Generic;
using Norvilia.Services;

namespace Norvilia.Models
{
    public class CalibrationFirstCgiInqModel : CalibrationFirstCgiInqComModel
    {
        /// <summary>
        /// FinishAll starts this with the stored paths once the initial pass ends.
        /// </summary>
        protected readonly CalibrationFirstPollingModel _calibrationFirstPollingModel;

        /// <summary>
        /// Saved by UpdateList for WriteConfigFile and FinishAll, which run later from the reply
        /// callbacks.
        /// </summary>
        private string _pathOne;
        private string _pathTwo;
        private string _pathThree;

        private Action _callbackFinish;
        /// <summary>
        /// Holds the config as read at the start of UpdateList; WriteConfigFile rebuilds from it
        /// and passes it along with the new copy.
        /// </summary>
        private AsJsonInfo _readJsonInfo;

        public CalibrationFirstCgiInqModel(CalibrationListFirstModel calibrationFirstModel,
                                            CommonJsonModel jsonModel,
                                            CommonPasswordModel commonCryptokeyModel,
                                            CalibrationControlFirstEnableModel calControlEnableModel,
                                            CalibrationFirstPollingModel calibrationFirstPollingModel)
            : base(calibrationFirstModel,
                    jsonModel,
                    commonCryptokeyModel,
                    calControlEnableModel)
        {
            _calibrationFirstPollingModel = calibrationFirstPollingModel;
        }

        public override CgiInqType Type()
        {
            return CgiInqType.KCgiInq_Init;
        }

        public void UpdateList(string pathOne, string pathTwo, string pathThree, Action callbackFinish)
        {
            _pathOne = pathOne;
            _pathTwo = pathTwo;
            _pathThree = pathThree;
            _callbackFinish = callbackFinish;

            var calibrationList = _calibrationFirstModel.CalibrationListFirstData();
            // The rows are copied into an array so they can be reached by index.
            CalibrationListFirstInfo[] calInfoArray = new CalibrationListFirstInfo[calibrationList.Count];
            calibrationList.CopyTo(calInfoArray, 0);

            // If the config cannot be read, the method returns without sending any request and
            // without invoking callbackFinish.
            _readJsonInfo = _jsonModel.ReadConfigFile(null);
            if (_readJsonInfo == null)
            {
                return;
            }

            // Set first to the row count so that an empty list finishes at once; the match count
            // below replaces it.
            lock (_lockCountFinishAll)
            {
                _countFinishAll = calibrationList.Count;
            }

            if (calibrationList.Count == 0)
            {
                if (_callbackFinish != null)
                {
                    _callbackFinish();
                }
                return;
            }

            // Counts the matching entries to size the manager arrays, one slot per matching entry.
            int cnt = 0;
            foreach (AsJsonInfoSearch search in _readJsonInfo.Search)
            {
                if (pathOne == search.PathOne && pathTwo == search.PathTwo && pathThree == search.PathThree)
                {
                    ++cnt;
                }
            }

            _cgiInq = new AsCgiManagerInq[cnt];
            _cgiSet = new AsCgiManagerSet[cnt];

            for (int i = 0; i < cnt; ++i)
            {
                _cgiInq[i] = null;
                _cgiSet[i] = null;
            }

            // Only rows paired with a matching entry are queried, so only they are counted.
            lock (_lockCountFinishAll)
            {
                _countFinishAll = cnt;
            }
            if (cnt == 0)
            {
                if (_callbackFinish != null)
                {
                    _callbackFinish();
                }
                return;
            }
            int idx = 0;
            // This pass visits entries in the same order as the count above and as
            // CalibrationFirstGenListModel.GenList. So idx lines up with both the manager slot and
            // the row built from the same entry.
            foreach (AsJsonInfoSearch search in _readJsonInfo.Search)
            {
                if (pathOne == search.PathOne && pathTwo == search.PathTwo && pathThree == search.PathThree)
                {
                    string ipAddress = search.IpAddress;
                    string macAddress = search.MacAddress;

                    string user;
                    // Falls back to the common username when the entry is marked default.
                    if (search.Username.IsDefault == true)
                    {
                        user = _commonCryptokeyModel.Username();
                    }
                    else
                    {
                        user = search.Username.Username;
                    }

                    string pass;
                    // The password is either the common cryptokey, or the entry's stored value
                    // decrypted with a key and IV derived from the common cryptokey.
                    if (search.Cryptokey.SameAsAdmin == true)
                    {
                        pass = _commonCryptokeyModel.Cryptokey();
                    }
                    else
                    {
                        byte[] key = null;
                        byte[] iv = null;
                        _commonCryptokeyModel.GenKeyFromPassword(_commonCryptokeyModel.Cryptokey(), out key, out iv);
                        pass = _commonCryptokeyModel.Decrypt(search.Cryptokey.Cryptokey, key, iv);
                    }

                    GetListMain(idx, ipAddress, user, pass, macAddress, pathOne, pathTwo, pathThree, calInfoArray[idx]);

                    ++idx;
                }
            }
        }

        private void GetListMain(int cgiIdx, string ipAddress, string user, string pass, string macAddress, string pathOne, string pathTwo, string pathThree, CalibrationListFirstInfo calibrationFirstInfo)
        {
            lock (_lockCountFinishRow)
            {
                // Set to KNumInqType (5) before any request is sent, so each of the five replies
                // decrements it once and the last one triggers FinishRow.
                calibrationFirstInfo.CntFinishRowForCgi.Value = KNumInqType;
            }

            // Only the query manager is created here, since this pass sends no set requests.
            InitInq(cgiIdx, ipAddress, user, pass);

            TryInq(cgiIdx, macAddress, pathOne, pathTwo, pathThree, calibrationFirstInfo);
        }

        private void TryInq(int cgiIdx, string macAddress, string pathOne, string pathTwo, string pathThree, CalibrationListFirstInfo calibrationFirstInfo)
        {
            TryInq_Network(cgiIdx, macAddress, calibrationFirstInfo);
            TryInq_MicInformation(cgiIdx, pathOne, pathTwo, pathThree, calibrationFirstInfo);
            TryInq_MicSetting(cgiIdx, calibrationFirstInfo);
            TryInq_Ch1DspSetting(cgiIdx, calibrationFirstInfo);
            TryInq_Ch1OutputSetting(cgiIdx, calibrationFirstInfo);
        }

        /// <summary>
        /// The gain is stored only when it parses as an integer, and mute is true only for the
        /// exact value "on".
        /// </summary>
        protected override void SetData_Ch1OutputSetting(Dictionary<string, string> dic, CalibrationListFirstInfo calibrationFirstInfo)
        {
            string micGain = null;
            if (dic.ContainsKey("Ch1MicGain"))
            {
                micGain = dic["Ch1MicGain"];
            }

            int micGainInt;
            if (int.TryParse(micGain, out micGainInt))
            {
                calibrationFirstInfo.GainSetting.Value = micGainInt;
            }

            string micMute = null;
            if (dic.ContainsKey("Ch1MicMute"))
            {
                micMute = dic["Ch1MicMute"];
            }

            if (micMute == "on")
            {
                calibrationFirstInfo.MuteForCgi.Value = true;
            }
            else
            {
                calibrationFirstInfo.MuteForCgi.Value = false;
            }
        }

        /// <summary>
        /// Signal precedence: "D" when the MAC or path check failed, else "R" when inactive, else
        /// "Y" when muted, else "G". Only "D" disables the row, and a disabled row is deselected
        /// and the select-all state recomputed.
        /// </summary>
        protected override void FinishRow(CalibrationListFirstInfo calibrationFirstInfo)
        {
            bool isEnabled = true;

            if (calibrationFirstInfo.SuccessMacAddress.Value == false || calibrationFirstInfo.SuccessPath.Value == false)
            {
                calibrationFirstInfo.Name.Signal.Value = "D";
                isEnabled = false;
            }
            else if (calibrationFirstInfo.IsActive.Value == false)
            {
                calibrationFirstInfo.Name.Signal.Value = "R";
            }
            else if (calibrationFirstInfo.MuteForCgi.Value == true)
            {
                calibrationFirstInfo.Name.Signal.Value = "Y";
            }
            else
            {
                calibrationFirstInfo.Name.Signal.Value = "G";
            }

            calibrationFirstInfo.IsEnabled.Value = isEnabled;
            if (isEnabled == false)
            {
                calibrationFirstInfo.IsSelected.Value = false;
                CorrectIsAllSelected();
            }

            // Enabled rows take the values read from the device into OutputLevel and Limiter,
            // while disabled rows show 0 for both.
            if (calibrationFirstInfo.IsEnabled.Value == true)
            {
                calibrationFirstInfo.OutputLevel.Value = calibrationFirstInfo.OutputLevelForCgi.Value;
                calibrationFirstInfo.Limiter.Value = calibrationFirstInfo.LimiterForCgi.Value;
            }
            else
            {
                calibrationFirstInfo.OutputLevel.Value = 0;
                calibrationFirstInfo.Limiter.Value = 0;
            }

            // Each finished row counts down toward FinishAll.
            DecCountAll();
        }

        /// <summary>
        /// The config is written before the callback runs, and polling starts only after the
        /// callback returns.
        /// </summary>
        protected override void FinishAll()
        {
            WriteConfigFile();

            if (_callbackFinish != null)
            {
                _callbackFinish();
            }

            _calibrationFirstPollingModel.StartPolling( _pathOne, _pathTwo, _pathThree );
        }

        /// <summary>
        /// Returns early when no config was read or the list is empty.
        /// </summary>
        private void WriteConfigFile()
        {
            if (_readJsonInfo == null)
            {
                return;
            }

            var calibrationList = _calibrationFirstModel.CalibrationListFirstData();
            if (calibrationList.Count == 0)
            {
                return;
            }

            CalibrationListFirstInfo[] calInfoArray = new CalibrationListFirstInfo[calibrationList.Count];
            calibrationList.CopyTo(calInfoArray, 0);

            AsJsonInfo writeJsonInfo = new AsJsonInfo();
            writeJsonInfo.Search = new List<AsJsonInfoSearch>();

            int idx = 0;
            // Every entry is copied, but only matching entries, taken in order, get Name and
            // Description from the row with the same index; all other entries keep their values.
            foreach (AsJsonInfoSearch search in _readJsonInfo.Search)
            {
                AsJsonInfoSearch convSearch = new AsJsonInfoSearch(search);
                if (_pathOne == search.PathOne && _pathTwo == search.PathTwo && _pathThree == search.PathThree)
                {
                    convSearch.Name = calInfoArray[idx].Name.Name.Value;
                    convSearch.Description = calInfoArray[idx].Description.Value;
                    ++idx;
                }
                writeJsonInfo.Search.Add(convSearch);
            }

            _jsonModel.WriteConfigFile(_readJsonInfo, writeJsonInfo);
        }
    }
}
