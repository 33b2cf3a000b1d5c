/*
 * Queries every name-settings row once for a path triple, then saves the collected names and
 * descriptions back to the config file and hands over to polling. UpdateList pairs each config
 * entry matching the three paths with the row at the same position, creates a new connection per
 * entry and issues four inquiries per row. The base class counts the responses down, and FinishRow
 * sets each row's signal. Once every row is done, FinishAll writes the config, runs the caller's
 * callback and starts SettingNamePollingModel on the same paths.
 */
using System;
using System.Collections.Generic;

using Norvilia.Services;

namespace Norvilia.Models
{
    public class SettingNameCgiInqModel : SettingNameCgiInqComModel
    {
        /// <summary>
        /// Started from FinishAll, so polling begins only after the initial round has completed.
        /// </summary>
        protected readonly SettingNamePollingModel _settingNamePollingModel;

        private string _pathOne;
        private string _pathTwo;
        private string _pathThree;
        /// <summary>
        /// Runs when the round ends, or at once when there are no rows or no matching entries.
        /// </summary>
        private Action _callbackFinish;
        /// <summary>
        /// Config as read at the start of the round. WriteConfigFile rebuilds from it, so entries
        /// for other paths are written back unchanged.
        /// </summary>
        private AsJsonInfo _readJsonInfo;

        public SettingNameCgiInqModel(SettingListNameModel settingNameModel,
                                      CommonJsonModel jsonModel,
                                      CommonPasswordModel commonCryptokeyModel,
                                      SettingNamePollingModel settingNamePollingModel)
                                      : base(settingNameModel, jsonModel, commonCryptokeyModel)
        {
            _settingNamePollingModel = settingNamePollingModel;
        }

        override public CgiInqType Type()
        {
            return CgiInqType.KCgiInq_Init;
        }

        public void UpdateList(string pathOne, string pathTwo, string pathThree, Action callbackFinish)
        {
            _pathOne = pathOne;
            _pathTwo = pathTwo;
            _pathThree = pathThree;
            _callbackFinish = callbackFinish;

            var settingNameInfoList = _settingNameModel.SettingListNameData();

            // Row k of this snapshot receives the k-th matching config entry.
            SettingListNameInfo[] settingNameInfoArray = new SettingListNameInfo[settingNameInfoList.Count];
            settingNameInfoList.CopyTo(settingNameInfoArray, 0);

            _readJsonInfo = _jsonModel.ReadConfigFile();
            // If the config cannot be read, the method returns without querying, calling back or
            // starting polling.
            if (_readJsonInfo == null) return;

            lock (_lockCountFinishAll)
            {
                _countFinishAll = settingNameInfoList.Count;
            }

            // An empty list completes at once. Polling is not started here because FinishAll is
            // never called on this path.
            if (settingNameInfoList.Count == 0)
            {
                if (_callbackFinish != null) _callbackFinish();
                return;
            }

            int numInq = 0;
            foreach (AsJsonInfoSearch configLine in _readJsonInfo.Search)
            {
                if (pathOne == configLine.PathOne && pathTwo == configLine.PathTwo && pathThree == configLine.PathThree)
                {
                    ++numInq;
                }
            }
            // A new array is allocated on every call, so InitInq always creates new connections
            // for this round.
            _cgiInq = new AsCgiManagerInq[numInq];

            for (int i = 0; i < numInq; ++i)
            {
                _cgiInq[i] = null;
            }

            // Only rows paired with a matching entry are queried, so only they are counted.
            lock (_lockCountFinishAll)
            {
                _countFinishAll = numInq;
            }
            // With no matching entries no responses will arrive, so the callback runs here and
            // polling is not started.
            if (numInq == 0)
            {
                if (_callbackFinish != null) _callbackFinish();
                return;
            }

            int cgiIdx = 0;
            // Requires at least as many rows as matching entries, because
            // settingNameInfoArray[cgiIdx] is indexed without a bounds check.
            foreach (AsJsonInfoSearch configLine in _readJsonInfo.Search)
            {
                if (pathOne == configLine.PathOne && pathTwo == configLine.PathTwo && pathThree == configLine.PathThree)
                {
                    var ipAddress = configLine.IpAddress;
                    var macAddress = configLine.MacAddress;

                    string user;
                    // The default flag uses the shared account name instead of the entry's own.
                    if (configLine.Username.IsDefault == true)
                    {
                        user = _commonCryptokeyModel.Username();
                    }
                    else
                    {
                        user = configLine.Username.Username;
                    }

                    string pass;
                    // SameAsAdmin reuses the admin cryptokey. Otherwise a salt and IV derived from
                    // the admin cryptokey decrypt the entry's stored key.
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

                    GetListMain(cgiIdx, ipAddress, user, pass, macAddress, pathOne, pathTwo, pathThree, settingNameInfoArray[cgiIdx]);

                    ++cgiIdx;
                }
            }
        }

        private void GetListMain(int cgiIdx, string ipAddress, string user, string pass, string macAddress, string pathOne, string pathTwo, string pathThree, SettingListNameInfo settingNameInfo)
        {
            lock (_lockCountFinishRow)
            {
                // Starts at KNumInqType, which is 4: one step per inquiry that TryInq issues. The
                // base class calls FinishRow when the fourth response arrives.
                settingNameInfo.CountFinishRow.Value = KNumInqType;
            }

            InitInq(cgiIdx, ipAddress, user, pass);

            TryInq(cgiIdx, macAddress, pathOne, pathTwo, pathThree, settingNameInfo);
        }

        private void TryInq(int cgiIdx, string macAddress, string pathOne, string pathTwo, string pathThree, SettingListNameInfo settingNameInfo)
        {
            TryInq_Network(cgiIdx, macAddress, settingNameInfo);
            TryInq_MicInformation(cgiIdx, pathOne, pathTwo, pathThree, settingNameInfo);
            TryInq_MicSetting(cgiIdx, settingNameInfo);
            TryInq_Ch1OutputSetting(cgiIdx, settingNameInfo);
        }

        /// <summary>
        /// Missing keys read as "". When the device reports no MicPath2, only the first two paths
        /// are compared, so pathTwo must be "" and pathThree is ignored. For example, MicPath1 "A"
        /// with MicPath2 "" matches ("A", "", any value). Otherwise all three paths must match
        /// exactly.
        /// </summary>
        protected override void SetData_MicInformation(Dictionary<string, string> dic, string pathOne, string pathTwo, string pathThree, SettingListNameInfo settingNameInfo)
        {
            string micPath1 = "";
            if (dic.ContainsKey("MicPath1"))
            {
                micPath1 = dic["MicPath1"];
            }
            string micPath2 = "";
            if (dic.ContainsKey("MicPath2"))
            {
                micPath2 = dic["MicPath2"];
            }
            string micPath3 = "";
            if (dic.ContainsKey("MicPath3"))
            {
                micPath3 = dic["MicPath3"];
            }

            if (micPath2 == "")
            {
                if (pathOne == micPath1 && pathTwo == micPath2)
                {
                    settingNameInfo.SuccessPath.Value = true;
                }
                else
                {
                    settingNameInfo.SuccessPath.Value = false;
                }
            }
            else
            {
                if (pathOne == micPath1 && pathTwo == micPath2 && pathThree == micPath3)
                {
                    settingNameInfo.SuccessPath.Value = true;
                }
                else
                {
                    settingNameInfo.SuccessPath.Value = false;
                }
            }

            // The reported name fills both the displayed name and the edit field.
            if (dic.ContainsKey("MicName"))
            {
                settingNameInfo.Name.Name.Value = dic["MicName"];
                settingNameInfo.NameInput.Value = dic["MicName"];
            }

            if (dic.ContainsKey("MicDescription"))
            {
                settingNameInfo.Description.Value = dic["MicDescription"];
            }

            // The device's paths are stored even when they do not match, and are empty when
            // absent.
            settingNameInfo.PathOne.Value = micPath1;
            settingNameInfo.PathTwo.Value = micPath2;
            settingNameInfo.PathThree.Value = micPath3;
        }

        /// <summary>
        /// Signal priority is D (and the row is disabled) when the MAC or path check failed, else R
        /// when the mic is inactive, else Y when muted, else G. The overall count is decremented
        /// last, so the final row triggers FinishAll.
        /// </summary>
        protected override void FinishRow(SettingListNameInfo settingNameInfo)
        {
            bool isEnabled = true;
            if (settingNameInfo.SuccessMacAddress.Value == false || settingNameInfo.SuccessPath.Value == false)
            {
                settingNameInfo.Name.Signal.Value = "D";
                isEnabled = false;
            }
            else if (settingNameInfo.IsActive.Value == false)
            {
                settingNameInfo.Name.Signal.Value = "R";
            }
            else if (settingNameInfo.MuteForCgi.Value == true)
            {
                settingNameInfo.Name.Signal.Value = "Y";
            }
            else
            {
                settingNameInfo.Name.Signal.Value = "G";
            }

            settingNameInfo.IsEnabled.Value = isEnabled;

            DecCountAll();
        }

        /// <summary>
        /// The order matters: the config is saved before the caller is notified, and polling starts
        /// last, on the same paths.
        /// </summary>
        protected override void FinishAll()
        {
            WriteConfigFile();

            if (_callbackFinish != null) _callbackFinish();

            _settingNamePollingModel.StartPolling(_pathOne, _pathTwo, _pathThree);
        }

        private void WriteConfigFile()
        {
            if (_readJsonInfo == null) return;

            var settingNameInfoList = _settingNameModel.SettingListNameData();
            // Nothing is written for an empty list.
            if (settingNameInfoList.Count == 0) return;

            SettingListNameInfo[] settingNameInfoArray = new SettingListNameInfo[settingNameInfoList.Count];
            settingNameInfoList.CopyTo(settingNameInfoArray, 0);

            AsJsonInfo writeJsonInfo = new AsJsonInfo();
            writeJsonInfo.Search = new List<AsJsonInfoSearch>();

            int i = 0;
            // Every entry is copied, in order. Only entries matching the current paths take the
            // name and description of the next row; for example, matches at entries 1 and 3 take
            // rows 0 and 1.
            foreach (AsJsonInfoSearch settingLine in _readJsonInfo.Search)
            {
                AsJsonInfoSearch outputLine = new AsJsonInfoSearch(settingLine);

                if (_pathOne == settingLine.PathOne && _pathTwo == settingLine.PathTwo && _pathThree == settingLine.PathThree)
                {
                    outputLine.Name = settingNameInfoArray[i].Name.Name.Value;
                    outputLine.Description = settingNameInfoArray[i].Description.Value;
                    ++i;
                }

                writeJsonInfo.Search.Add(outputLine);
            }

            // Both the original config and the rebuilt one are passed to the write call.
            _jsonModel.WriteConfigFile(_readJsonInfo, writeJsonInfo);
        }
    }
}
