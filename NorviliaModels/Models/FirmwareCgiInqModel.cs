/*
 * Runs a one-off refresh of the rows for a path triple: it reads the config file, resolves
 * credentials for each matching entry and queries that entry's device, pairing the nth matching
 * entry with the nth row. FirmwareGenListModel builds rows from the same filter in config order,
 * which is the order this pairing relies on. When every row has finished, device names and model
 * names are written back to the config file. The caller's callback is then invoked, and polling
 * starts for the same paths.
 */
using System;
using System.Collections.Generic;
using System.Net.NetworkInformation;
using System.Reactive;
using System.Reactive.Linq;
using Reactive.Bindings;
using Norvilia.Services;
using System.Diagnostics.Contracts;

namespace Norvilia.Models
{
    public class FirmwareCgiInqModel : FirmwareCgiInqComModel
    {
        protected readonly FirmwarePollingModel _firmwarePollingModel;

        /// <summary>
        /// Kept so FinishAll and WriteConfigFile, which run later from response callbacks, use the
        /// paths of the latest UpdateList.
        /// </summary>
        private string _pathOne;
        private string _pathTwo;
        private string _pathThree;

        //外部参照用コールバック
        Action _callbackFinish;

        /// <summary>
        /// Config snapshot taken at the start of a refresh; WriteConfigFile builds the new entries
        /// from it and passes it to the json model as well.
        /// </summary>
        AsJsonInfo _readJsonInfo;

        public FirmwareCgiInqModel(FirmwareModel firmwareModel,
                                   CommonJsonModel jsonModel,
                                   CommonPasswordModel commonCryptokeyModel,
                                   FirmwarePollingModel firmwarePollingModel,
                                   FirmwareButtonEnableModel firmwareButtonEnableModel)
                             : base(firmwareModel, jsonModel, commonCryptokeyModel, firmwareButtonEnableModel)
        {
            _firmwarePollingModel = firmwarePollingModel;
        }

        /// <summary>
        /// Returning the init type makes InitInq create managers without polling mode.
        /// </summary>
        public override CgiInqType Type()
        {
            return CgiInqType.KCgiInq_Init;
        }

        public void UpdateList(string pathOne, string pathTwo, string pathThree, Action callbackFinish)
        {
            _pathOne = pathOne;
            _pathTwo = pathTwo;
            _pathThree = pathThree;

            //外部参照用コールバック
            _callbackFinish = callbackFinish;

            var firmwareData = _firmwareModel.FirmwareData();
            var firmwareInfos = new FirmwareInfo[firmwareData.Count];
            // Snapshot of the rows; positions in it are also the cgiIdx values.
            firmwareData.CopyTo(firmwareInfos, 0);

            _readJsonInfo = _jsonModel.ReadConfigFile();
            // With no config file, returns without invoking the callback or starting polling.
            if ( _readJsonInfo == null ) {
                return;
            }

            lock (_lockCountFinishAll) {
                // Provisional count, replaced below by matchCount once matching entries are
                // counted.
                _countFinishAll = firmwareData.Count;
            }

            //レコードなしの場合
            if (firmwareData.Count == 0) {
                //外部参照用コールバック
                _callbackFinish?.Invoke();
                return;
            }

            var index = 0;
            Int32 matchCount = 0;
            // Example: three matching entries give three _cgiInq slots, and three rows must finish
            // before FinishAll runs.
            foreach (var search in _readJsonInfo.Search) {
                if (pathOne == search.PathOne && pathTwo == search.PathTwo && pathThree == search.PathThree) {
                    matchCount += 1;
                }
            }

            _cgiInq = new AsCgiManagerInq[matchCount];
            for ( var i = 0; i < matchCount; i++ ) {
                _cgiInq[i] = null;
            }

            // Only rows paired with a matching entry are queried, so only they are counted.
            lock (_lockCountFinishAll) {
                _countFinishAll = matchCount;
            }
            // No matching entries: callback now, with no config write and no polling.
            if (matchCount == 0) {
                _callbackFinish?.Invoke();
                return;
            }

            foreach (var search in _readJsonInfo.Search) {
                if (pathOne == search.PathOne && pathTwo == search.PathTwo && pathThree == search.PathThree) {
                    var ipAddress = search.IpAddress;
                    var macAddress = search.MacAddress;
                    var isDefault = search.Username.IsDefault;

                    string user;
                    // IsDefault is a nullable bool; only an explicit true selects the shared user
                    // name.
                    if (isDefault != null && isDefault.HasValue && isDefault.Value == true ) {
                        user = _commonCryptokeyModel.Username();
                    } else {
                        user = search.Username.Username;
                    }

                    var sameAsAdmin = search.Cryptokey.SameAsAdmin;
                    string pass;
                    // True uses the shared key as the password; otherwise a key and IV are derived
                    // from the shared key and used to decrypt the entry's stored value.
                    if (sameAsAdmin != null && sameAsAdmin.HasValue && sameAsAdmin.Value == true) {
                        pass = _commonCryptokeyModel.Cryptokey();
                    } else {
                        byte[] key = null;
                        byte[] iv = null;
                        _commonCryptokeyModel.GenKeyFromPassword(_commonCryptokeyModel.Cryptokey(), out key, out iv);
                        pass = _commonCryptokeyModel.Decrypt(search.Cryptokey.Cryptokey, key, iv);
                    }

                    // index pairs this entry with the row at the same position and also serves as
                    // the manager slot.
                    GetListMain(index, ipAddress, user, pass, macAddress, pathOne, pathTwo, pathThree, firmwareInfos[index]);
                    index += 1;
                }
            }
        }

        /// <summary>
        /// Loads the row counter before any request is sent, so every handler's decrement finds it
        /// set.
        /// </summary>
        private void GetListMain(int cgiIdx, string ipAddress, string user, string pass, string macAddress, string pathOne, string pathTwo, string pathThree, FirmwareInfo firmwareInfo)
        {
            lock (_lockCountFinishRow) {
                firmwareInfo.CountFinishRow.Value = KNumInqType;
            }

            InitInq(cgiIdx, ipAddress, user, pass);
            TryInq(cgiIdx, macAddress, pathOne, pathTwo, pathThree, firmwareInfo);
        }

        /// <summary>
        /// Six queries, one per InqType member before the sentinel; this count must stay equal to
        /// KNumInqType, otherwise the row finishes too early or never.
        /// </summary>
        private void TryInq(int cgiIdx, string macAddress, string pathOne, string pathTwo, string pathThree, FirmwareInfo firmwareInfo)
        {
            TryInq_Network(cgiIdx, macAddress, firmwareInfo);
            TryInq_MicInformation(cgiIdx, pathOne, pathTwo, pathThree, firmwareInfo);
            TryInq_MicSetting(cgiIdx, firmwareInfo);
            TryInq_System(cgiIdx, firmwareInfo);
            TryInq_Ch1OutputSetting(cgiIdx, firmwareInfo);
            TryInq_Update(cgiIdx, firmwareInfo);
        }

        /// <summary>
        /// Signal priority: a failed MAC or path check comes first, then an inactive mic, then
        /// mute, else "G". Example: MAC and path match, IsActive true, MuteForCgi true gives "Y".
        /// </summary>
        protected override void FinishRow(FirmwareInfo firmwareInfo)
        {
            var isConnected = true;

            if (firmwareInfo.SuccessMacAddress.Value == false || firmwareInfo.SuccessPath.Value == false) {
                firmwareInfo.Name.Signal.Value = "D";
                isConnected = false;
            } else if (firmwareInfo.IsActive.Value == false) {
                firmwareInfo.Name.Signal.Value = "R";
            } else if (firmwareInfo.MuteForCgi.Value) {
                firmwareInfo.Name.Signal.Value = "Y";
            } else {
                firmwareInfo.Name.Signal.Value = "G";
            }

            // Connected rows are enabled only while selection is not exceeded; disconnected rows
            // are disabled and deselected, and the selection count is recomputed, which can clear
            // ExceededSelection.
            if (isConnected == true) {
                if (_firmwareButtonEnableModel.ExceededSelection.Value == false) {
                    firmwareInfo.IsEnabled.Value = true;
                }
            } else {
                firmwareInfo.IsEnabled.Value = false;
                firmwareInfo.IsSelected.Value = false;
                CorrectExceededSelection();
            }

            // Disconnected rows show an empty status; other rows map StateType to a message.
            if (firmwareInfo.Name.Signal.Value == "D") {
                firmwareInfo.Status.Value = "";
            } else {
                switch (firmwareInfo.StateType.Value) {
                case FirmwareInfo.UpdateStateType.KState_Idle:
                    firmwareInfo.Status.Value = KMessage_Idle;
                    break;

                case FirmwareInfo.UpdateStateType.KState_Busy:
                    firmwareInfo.Status.Value = KMessage_Busy;
                    break;

                case FirmwareInfo.UpdateStateType.KState_Error:
                    firmwareInfo.Status.Value = KMessage_Idle;
                    break;

                default:
                    firmwareInfo.Status.Value = KMessage_Unknown;
                    break;
                }
            }
            // Reports this row's completion to the whole-refresh counter.
            DecCountAll();
        }

        /// <summary>
        /// Runs once the last row finishes, in this order: config write, caller's callback, then
        /// polling for the same paths.
        /// </summary>
        protected override void FinishAll()
        {
            WriteConfigFile();

            //外部参照用コールバック
            _callbackFinish?.Invoke();

            _firmwarePollingModel.StartPolling(_pathOne, _pathTwo, _pathThree);
        }

        /// <summary>
        /// Every entry is copied; matching entries take Name and ModelName from the row at the same
        /// running index as in UpdateList, and other entries are copied unchanged, so other path
        /// groups survive the write.
        /// </summary>
        private void WriteConfigFile()
        {
            var jsonRead = _readJsonInfo;
            if ( jsonRead == null ) {
                return;
            }

            var firmwareData = _firmwareModel.FirmwareData();
            // With no rows, nothing is written.
            if ( firmwareData.Count == 0 ) {
                return;
            }

            var firmwareInfos = new FirmwareInfo[firmwareData.Count];
            firmwareData.CopyTo(firmwareInfos, 0);
            AsJsonInfo writeJsonInfo = new AsJsonInfo
            {
                Search = new List<AsJsonInfoSearch>()
            };
            var index = 0;

            foreach ( var search in jsonRead.Search ) {
                AsJsonInfoSearch newSearch = new AsJsonInfoSearch( search );
                if ( _pathOne ==  search.PathOne && _pathTwo == search.PathTwo && _pathThree == search.PathThree) {
                    newSearch.Name = firmwareInfos[index].Name.Name.Value;
                    newSearch.ModelName = firmwareInfos[index].ModelName.Value;
                    index += 1;
                }
                writeJsonInfo.Search.Add( newSearch );
            }

            _jsonModel.WriteConfigFile( jsonRead, writeJsonInfo );
        }
    }
}
