/*
 * Runs the initial query pass for every device whose stored search entry has the given three path
 * parts. It shows the results, saves names and descriptions, and then starts polling. UpdateList
 * reads the config, pairs the nth matching entry with the nth MonitorModel row, resolves that
 * entry's credentials and sends six queries for the row. The base class counts responses per row
 * and rows per pass. FinishRow turns each row's results into a signal letter and displayed values,
 * and the last finished row leads to FinishAll. FinishAll rewrites the config, calls the caller's
 * callback and starts polling for the same paths.
 */
using Reactive.Bindings;
using System;
using System.Collections.Generic;
using Norvilia.Services;

namespace Norvilia.Models
{
    public class MonitorCgiInqModel : MonitorCgiInqComModel
    {
        protected readonly MonitorPollingModel _monitorPollingModel;
        private string _pathOne;
        private string _pathTwo;
        private string _pathThree;
        /// <summary>
        /// Called when the pass ends, either from FinishAll or directly from UpdateList when there
        /// is nothing to query.
        /// </summary>
        private Action _callbackFinish;
        /// <summary>
        /// The config read at the start of the pass, kept so WriteConfigFile rebuilds the file from
        /// the same entries.
        /// </summary>
        private AsJsonInfo _readJsonInfo;

        public MonitorCgiInqModel(MonitorModel monitorModel, CommonJsonModel jsonModel, CommonPasswordModel commonCryptokeyModel, MonitorPollingModel monitorPollingModel)
            : base(monitorModel, jsonModel, commonCryptokeyModel)
        {
            _monitorPollingModel = monitorPollingModel;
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

            ReactiveCollection<MonitorInfo> monitorData = _monitorModel.MonitorData();
            MonitorInfo[] monitorInfo = new MonitorInfo[monitorData.Count];
            // The array is a snapshot of the rows, and rows are matched to search entries by
            // position alone.
            monitorData.CopyTo(monitorInfo, 0);

            _readJsonInfo = _jsonModel.ReadConfigFile(null);
            // When no config is read, the method returns without calling callbackFinish and
            // without starting polling.
            if (_readJsonInfo == null) return;   // あり得ないと考えていい

            lock (_lockCountFinishAll)
            {
                _countFinishAll = monitorData.Count;
            }
            // With no rows, the callback runs but FinishAll does not, so the config is not
            // rewritten and polling is not started. The numInq == 0 case below behaves the same
            // way.
            if (monitorData.Count == 0)
            {
                if (_callbackFinish != null) _callbackFinish();
                return;
            }


            // _cgiInqにはあらかじめPATHが一致するデバイス数分の配列領域を確保しておく
            var numInq = 0;
            // Counts the matching entries to get one manager slot each. For example, 5 entries of
            // which 2 have these paths gives numInq 2, which means slots 0 and 1.
            foreach (var searchInfo in _readJsonInfo.Search)
            {
                if (pathOne == searchInfo.PathOne && pathTwo == searchInfo.PathTwo && pathThree == searchInfo.PathThree) numInq++;
            }
            _cgiInq = new AsCgiManagerInq[numInq];


            var index2 = 0;
            for (var index = 0; index < numInq; index++) _cgiInq[index] = null;
            // Only rows paired with a matching entry are queried, so only they are counted.
            lock (_lockCountFinishAll) { _countFinishAll = numInq; }
            if (numInq == 0) { if (_callbackFinish != null) _callbackFinish(); return; }
            foreach (var searchInfo in _readJsonInfo.Search)
            {
                if (pathOne == searchInfo.PathOne && pathTwo == searchInfo.PathTwo && pathThree == searchInfo.PathThree)
                {
                    var ipAddress = searchInfo.IpAddress;
                    var macAddress = searchInfo.MacAddress;

                    var user = "";
                    // A default username takes the common username; otherwise the entry's own
                    // username is used.
                    if (searchInfo.Username.IsDefault == true) user = _commonCryptokeyModel.Username();
                    else user = searchInfo.Username.Username;
                    var pass = "";
                    // SameAsAdmin uses the common cryptokey itself as the password. Otherwise the
                    // entry's stored value is decrypted with a key and IV derived from the common
                    // cryptokey.
                    if (searchInfo.Cryptokey.SameAsAdmin == true) pass = _commonCryptokeyModel.Cryptokey();
                    else
                    {
                        byte[] key = null, initVec = null;
                        _commonCryptokeyModel.GenKeyFromPassword(_commonCryptokeyModel.Cryptokey(), out key, out initVec);
                        pass = _commonCryptokeyModel.Decrypt(searchInfo.Cryptokey.Cryptokey, key, initVec);
                    }

                    // index2 counts matching entries only, so it serves as both the manager slot
                    // and the row index. The rows must be in the same order as the matching
                    // entries and number at least numInq; otherwise monitorInfo[index2] throws
                    // IndexOutOfRangeException.
                    GetListMain(index2, ipAddress, user, pass, macAddress, pathOne, pathTwo, pathThree, monitorInfo[index2]);
                    index2++;
                }
            }
        }
        private void GetListMain(int cgiIdx, string ipAddress, string user, string pass, string macAddress, string pathOne, string pathTwo, string pathThree, MonitorInfo monitorInfo)
        {
            lock (_lockCountFinishRow)
            {
                // The count is set to 6 before any query is sent. Responses that arrive while
                // later queries are still going out then count down from the full total instead of
                // starting at zero and finishing the row early.
                monitorInfo.CountFinishRow.Value = KNumInqType;
            }
            InitInq(cgiIdx, ipAddress, user, pass);
            TryInq(cgiIdx, macAddress, pathOne, pathTwo, pathThree, monitorInfo);
        }

        private void TryInq(int cgiIdx, string macAddress, string pathOne, string pathTwo, string pathThree, MonitorInfo monitorInfo)
        {
            // Sends one query of each InqType. The number of calls here must equal KNumInqType, or
            // the row either never finishes or finishes early.
            TryInq_Network(cgiIdx, macAddress, monitorInfo);
            TryInq_MicInformation(cgiIdx, pathOne, pathTwo, pathThree, monitorInfo);
            TryInq_MicSetting(cgiIdx, monitorInfo);
            TryInq_Ch1DspSetting(cgiIdx, monitorInfo);
            TryInq_Ch1OutputSetting(cgiIdx, monitorInfo);
            TryInq_StatusLedControl(cgiIdx, monitorInfo);
        }

        protected override void SetData_Ch1OutputSetting(Dictionary<string, string> dic, MonitorInfo monitorInfo)
        {
            var micGain = string.Empty;
            if (dic.ContainsKey("Ch1MicGain")) micGain = dic["Ch1MicGain"];

            int gain;
            if (int.TryParse(micGain, out gain)) monitorInfo.MicGain.Value = gain;

            var micMute = string.Empty;
            if (dic.ContainsKey("Ch1MicMute")) micMute = dic["Ch1MicMute"];

            if (micMute == "on") monitorInfo.MuteForCgi.Value = true;
            else monitorInfo.MuteForCgi.Value = false;

            // The displayed Mute follows the device's mute state directly, unlike output level and
            // limiter, which wait for FinishRow.
            monitorInfo.Mute.Value = monitorInfo.MuteForCgi.Value;
        }

        protected override void FinishRow(MonitorInfo monitorInfo)
        {
            // 各デバイスのCGI結果から、表示状態を確定する
            var isEnabled = true;
            // A MAC or path mismatch gives "D" and disables the row. Otherwise an inactive mic
            // gives "R", a muted one "Y", and the rest "G". For example, a row that matches, is
            // active and is muted gets "Y".
            if (monitorInfo.SuccessMacAddress.Value == false || monitorInfo.SuccessPath.Value == false)
            {
                monitorInfo.Name.Signal.Value = "D";
                isEnabled = false;
            }
            else
            {
                if (monitorInfo.IsActive.Value == false) monitorInfo.Name.Signal.Value = "R";
                else
                {
                    if (monitorInfo.MuteForCgi.Value == true) monitorInfo.Name.Signal.Value = "Y";
                    else monitorInfo.Name.Signal.Value = "G";
                }
            }

            monitorInfo.IsEnabled.Value = isEnabled;

            // Disabled rows show 0 for level and limiter rather than the values the device
            // returned.
            if (monitorInfo.IsEnabled.Value == true)
            {
                monitorInfo.OutputLevel.Value = monitorInfo.OutputLevelForCgi.Value;
                monitorInfo.Limiter.Value = monitorInfo.LimiterForCgi.Value;
            }
            else
            {
                monitorInfo.OutputLevel.Value = 0;
                monitorInfo.Limiter.Value = 0;
            }

            DecCountAll();
        }
        /// <summary>
        /// The steps run in this order: the config is written first, then the caller is notified,
        /// then polling starts.
        /// </summary>
        protected override void FinishAll()
        {
            // 反映が完了したら、ファイルを更新する
            WriteConfigFile();

            if (_callbackFinish != null) _callbackFinish();

            _monitorPollingModel.StartPolling(_pathOne, _pathTwo, _pathThree);
        }

        //---------------------
        private void WriteConfigFile()
        {
            if (_readJsonInfo == null) return;    // あり得ないと考えていい

            ReactiveCollection<MonitorInfo> monitorData = _monitorModel.MonitorData();
            // With no rows, the config is not written.
            if (monitorData.Count == 0) return;

            MonitorInfo[] monitorInfo = new MonitorInfo[monitorData.Count];
            monitorData.CopyTo(monitorInfo, 0);

            AsJsonInfo writeJsonInfo = new AsJsonInfo();
            writeJsonInfo.Search = new List<AsJsonInfoSearch>();
            var index2 = 0;
            foreach (var searchInfo in _readJsonInfo.Search)
            {
                AsJsonInfoSearch write = new AsJsonInfoSearch(searchInfo);
                // Entries that don't match are copied unchanged. Matching ones take name and
                // description from the row at the same running index that UpdateList used.
                if (_pathOne == searchInfo.PathOne && _pathTwo == searchInfo.PathTwo && _pathThree == searchInfo.PathThree)
                {
                    // Name, Descriptionは変わる可能性あり。TbName, TbDescriptionから書き換える。
                    write.Name = monitorInfo[index2].Name.Name.Value;
                    write.Description = monitorInfo[index2].Description.Value;

                    index2++;
                }
                writeJsonInfo.Search.Add(write);
            }

            // Both the info as read and the rebuilt info are handed to the JSON model.
            _jsonModel.WriteConfigFile(_readJsonInfo, writeJsonInfo);
        }

    }

}
