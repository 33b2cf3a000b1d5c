/*
 * Performs the first read of every microphone row under one path. UpdateList loads the config file
 * and pairs each entry matching all three path parts with the list row at the same position. It
 * then resolves that entry's username and password and sends the five inquiries. FinishRow turns
 * each row's results into a signal letter, enabled flag, output level and limiter. When every row
 * is done, FinishAll writes the mic names back to the config, calls the caller's callback and
 * starts polling for the same path.
 */
using Norvilia.Services;
using Reactive.Bindings;
using System;
using System.Collections.Generic;

namespace Norvilia.Models
{
    public class SettingAudioCgiInqModel : SettingAudioCgiInqComModel
    {
        /// <summary>
        /// Used by FinishAll to start polling with the stored path after the initial read.
        /// </summary>
        protected readonly SettingAudioPollingModel _settingAudioPollingModel;

        /// <summary>
        /// Saved by UpdateList because FinishAll and WriteConfigFile run only after the responses
        /// arrive.
        /// </summary>
        private String _pathOne;
        private String _pathTwo;
        private String _pathThree;

        /// <summary>
        /// May be null. It runs once on each early return of UpdateList that calls it, or from
        /// FinishAll.
        /// </summary>
        private Action _callbackFinish;
        /// <summary>
        /// The config read by UpdateList. WriteConfigFile rebuilds its Search list from this same
        /// read, so the row positions line up with it.
        /// </summary>
        private AsJsonInfo _readJsonInfo;

        public SettingAudioCgiInqModel(SettingListAudioModel settingAudioModel, CommonJsonModel jsonModel, CommonPasswordModel commonCryptokeyModel, SettingAudioPollingModel settingAudioPollingModel) : base(settingAudioModel, jsonModel, commonCryptokeyModel)
        {
            _settingAudioPollingModel = settingAudioPollingModel;
        }

        /// <summary>
        /// KCgiInq_Init makes InitInq create managers without retry.
        /// </summary>
        public override CgiInqType Type()
        {
            return CgiInqType.KCgiInq_Init;
        }

        /// <summary>
        /// Starts the read for one path and returns before the responses arrive. Completion is
        /// reported through callbackFinish.
        /// </summary>
        public void UpdateList(String pathOne, String pathTwo, String pathThree, Action callbackFinish)
        {
            _pathOne = pathOne;
            _pathTwo = pathTwo;
            _pathThree = pathThree;

            _callbackFinish = callbackFinish;

            //保持しているリストを取得
            ReactiveCollection<SettingListAudioInfo> list = _settingAudioModel.SettingListAudioData();

            // A snapshot array lets rows be indexed by cgiIdx.
            SettingListAudioInfo[] listList = new SettingListAudioInfo[list.Count];
            list.CopyTo(listList, 0);

            //情報を取得
            _readJsonInfo = _jsonModel.ReadConfigFile(null);

            // If the config cannot be read, the call ends without calling callbackFinish.
            if (_readJsonInfo == null)
            {
                return;
            }

            //リストのカウントを設定
            lock (_lockCountFinishAll)
            {
                _countFinishAll = list.Count;
            }

            //リストが空の時
            if (list.Count == 0)
            {
                //Callback
                if (_callbackFinish != null)
                {
                    _callbackFinish();
                }

                return;
            }

            //CGIの数を取得
            Int32 numListCgi = 0;

            // Counts the config entries whose three path parts all equal the requested ones. This
            // count becomes the number of rows that must finish.
            foreach (var json in _readJsonInfo.Search)
            {
                if (pathOne == json.PathOne &&
                    pathTwo == json.PathTwo &&
                    pathThree == json.PathThree)
                {
                    numListCgi++;
                }
            }

            // Overwrites the list count with the matching count. It is set before any request is
            // sent, so DecCountAll counts down from the right value.
            lock (_lockCountFinishAll)
            {
                _countFinishAll = numListCgi;
            }

            // With no matching entry, the caller is called back at once, with no write and no
            // polling.
            if (numListCgi == 0)
            {
                //Callback
                if (_callbackFinish != null)
                {
                    _callbackFinish();
                }

                return;
            }

            //一時的なリストを生成
            _cgiInq = new AsCgiManagerInq[numListCgi];

            //Nullで初期化
            for (Int32 loop = 0; loop < numListCgi; loop++)
            {
                _cgiInq[loop] = null;
            }

            Int32 cgiIdx = 0;

            // The k-th matching entry is paired with listList[k]. The list must therefore hold at
            // least numListCgi rows, in config order.
            foreach (var json in _readJsonInfo.Search)
            {
                if (pathOne == json.PathOne &&
                    pathTwo == json.PathTwo &&
                    pathThree == json.PathThree)
                {
                    //CGIの直指定
                    String ipAddress = json.IpAddress;
                    String macAddress = json.MacAddress;
                    String username;

                    // An entry marked default takes the shared username from the common model.
                    // Otherwise it uses its own.
                    if (json.Username.IsDefault == true)
                    {
                        username = _commonCryptokeyModel.Username();
                    }
                    else
                    {
                        username = json.Username.Username;
                    }

                    String cryptokey;

                    // SameAsAdmin reuses the shared cryptokey as the password. Otherwise the
                    // entry's stored value is decrypted.
                    if (json.Cryptokey.SameAsAdmin == true)
                    {
                        cryptokey = _commonCryptokeyModel.Cryptokey();
                    }
                    else
                    {
                        Byte[] key = null;
                        Byte[] iv = null;

                        // The key and IV are derived from the shared cryptokey and then used to
                        // decrypt the entry's own stored value.
                        _commonCryptokeyModel.GenKeyFromPassword(_commonCryptokeyModel.Cryptokey(), out key, out iv);

                        cryptokey = _commonCryptokeyModel.Decrypt(json.Cryptokey.Cryptokey, key, iv);
                    }

                    //CGI
                    GetListMain(cgiIdx, ipAddress, username, cryptokey, macAddress, pathOne, pathTwo, pathThree, listList[cgiIdx]);
                    // The index advances only on a match, so slot and row numbers stay dense from
                    // zero.
                    cgiIdx++;
                }
            }
        }

        /// <summary>
        /// Sets the row's counter, creates its manager and sends its five inquiries, in that order.
        /// </summary>
        private void GetListMain(Int32 cgiIdx, String ipAddress, String user, String pass, String macAddress, String pathOne, String pathTwo, String pathThree, SettingListAudioInfo settingAudioInfo)
        {
            lock (_lockCountFinishRow)
            {
                // The counter is set to five before any request goes out, so an early response
                // counts down from the full value.
                settingAudioInfo.CountFinishRow.Value = KNumInqType;
            }

            //CGIを設定
            InitInq(cgiIdx, ipAddress, user, pass);

            //Try
            TryInq(cgiIdx, macAddress, pathOne, pathTwo, pathThree, settingAudioInfo);
        }

        /// <summary>
        /// Sends all five inquiries for one row, one for each InqType entry. Each response counts
        /// the row down once.
        /// </summary>
        private void TryInq(Int32 cgiIdx, String macAddress, String pathOne, String pathTwo, String pathThree, SettingListAudioInfo settingAudioInfo)
        {
            TryInq_Network(cgiIdx, macAddress, settingAudioInfo);

            TryInq_MicInformation(cgiIdx, pathOne, pathTwo, pathThree, settingAudioInfo);

            TryInq_MicSetting(cgiIdx, settingAudioInfo);

            TryInq_Ch1DspSetting(cgiIdx, settingAudioInfo);

            TryInq_Ch1OutputSetting(cgiIdx, settingAudioInfo);
        }

        /// <summary>
        /// Fills output level, limiter and the other channel-1 DSP fields from the response.
        /// </summary>
        protected override void SetData_Ch1DspSetting(Dictionary<String, String> dic, SettingListAudioInfo settingAudioInfo)
        {
            String levelString = null;
            if (dic.ContainsKey("Ch1OutputLevel"))
            {
                levelString = dic["Ch1OutputLevel"];
            }

            Int32 level;
            if (Int32.TryParse(levelString, out level))
            {
                // The level is mapped to a fraction: -96 gives 0.0, -48 gives 0.5 and 0 gives 1.0.
                // A missing or non-numeric level leaves the previous value.
                settingAudioInfo.OutputLevelForCgi.Value = (level + 96) / 96.0;
            }

            String autoLimiter = null;

            if (dic.ContainsKey("Ch1AutoLimiter"))
            {
                autoLimiter = dic["Ch1AutoLimiter"];
            }

            // "lv0", "lv1" and "lv2" map to 0, 1 and 2. A missing or unknown value also gives 0.
            switch (autoLimiter)
            {
                case "lv0":
                    settingAudioInfo.LimiterForCgi.Value = 0;
                    break;
                case "lv1":
                    settingAudioInfo.LimiterForCgi.Value = 1;
                    break;
                case "lv2":
                    settingAudioInfo.LimiterForCgi.Value = 2;
                    break;
                default:
                    settingAudioInfo.LimiterForCgi.Value = 0;
                    break;
            }

            Ch1DspSetting0(dic, settingAudioInfo);

            Ch1DspSetting1(dic, settingAudioInfo);
        }

        /// <summary>
        /// Copies mic gain and mute from the response. A gain that does not parse leaves the
        /// previous value.
        /// </summary>
        protected override void SetData_Ch1OutputSetting(Dictionary<String, String> dic, SettingListAudioInfo settingAudioInfo)
        {
            String gainString = null;
            if (dic.ContainsKey("Ch1MicGain"))
            {
                gainString = dic["Ch1MicGain"];
            }

            Int32 gain;
            if (Int32.TryParse(gainString, out gain))
            {
                settingAudioInfo.MicGain.Value = gain;
            }

            String mute = null;

            if (dic.ContainsKey("Ch1MicMute"))
            {
                mute = dic["Ch1MicMute"];
            }

            // Only the exact value "on" sets mute, and anything else clears it.
            if (mute == "on")
            {
                settingAudioInfo.MuteForCgi.Value = true;
            }
            else
            {
                settingAudioInfo.MuteForCgi.Value = false;
            }
        }

        /// <summary>
        /// Turns one row's collected results into its displayed state and then counts the row as
        /// finished.
        /// </summary>
        protected override void FinishRow(SettingListAudioInfo settingAudioInfo)
        {
            Boolean isEnabled = true;

            // The checks run in order. A MAC or path mismatch gives "D" and disables the row.
            // Otherwise inactive gives "R", muted gives "Y", and anything else gives "G".
            if (settingAudioInfo.SuccessMacAddress.Value == false || settingAudioInfo.SuccessPath.Value == false)
            {
                settingAudioInfo.Name.Signal.Value = "D";
                isEnabled = false;
            }
            else if (settingAudioInfo.IsActive.Value == false)
            {
                settingAudioInfo.Name.Signal.Value = "R";
            }
            else if (settingAudioInfo.MuteForCgi.Value == true)
            {
                settingAudioInfo.Name.Signal.Value = "Y";
            }
            else
            {
                settingAudioInfo.Name.Signal.Value = "G";
            }

            settingAudioInfo.IsEnabled.Value = isEnabled;

            // Enabled rows take the values read from the device. Disabled rows get 0 for output
            // level and limiter.
            if (settingAudioInfo.IsEnabled.Value == true)
            {
                settingAudioInfo.OutputLevel.Value = settingAudioInfo.OutputLevelForCgi.Value;
                settingAudioInfo.Limiter.Value = settingAudioInfo.LimiterForCgi.Value;
            }
            else
            {
                settingAudioInfo.OutputLevel.Value = 0;
                settingAudioInfo.Limiter.Value = 0;
            }

            // Runs last, so FinishAll sees every row's final values.
            DecCountAll();
        }

        /// <summary>
        /// Writes the config first, then calls the caller back, then starts polling.
        /// </summary>
        protected override void FinishAll()
        {
            //書き出し
            WriteConfigFile();

            //Callback
            if (_callbackFinish != null)
            {
                _callbackFinish();
            }

            //Polling
            _settingAudioPollingModel.StartPolling(_pathOne, _pathTwo, _pathThree);
        }

        /// <summary>
        /// Writes the config back with each matching entry's Name replaced by the name read from
        /// its row. Non-matching entries are copied unchanged.
        /// </summary>
        private void WriteConfigFile()
        {
            if (_readJsonInfo == null)
            {
                return;
            }

            //保持しているリストを取得
            ReactiveCollection<SettingListAudioInfo> resultList = _settingAudioModel.SettingListAudioData();

            // An empty list skips writing.
            if (resultList.Count == 0)
            {
                return;
            }

            //リストに変換
            SettingListAudioInfo[] settingList = new SettingListAudioInfo[resultList.Count];
            resultList.CopyTo(settingList, 0);

            //出力リストを生成
            AsJsonInfo info = new AsJsonInfo();
            info.Search = new List<AsJsonInfoSearch>();

            Int32 cgiIdx = 0;

            foreach (var search in _readJsonInfo.Search)
            {
                // Every entry is copied from the original read, so non-matching entries keep their
                // data.
                AsJsonInfoSearch write = new AsJsonInfoSearch(search);

                // Uses the same matching rule and running index as UpdateList, so the k-th match
                // gets listList[k]'s name.
                if (_pathOne == search.PathOne &&
                    _pathTwo == search.PathTwo &&
                    _pathThree == search.PathThree)
                {
                    write.Name = settingList[cgiIdx].Name.Name.Value;
                    cgiIdx++;
                }

                info.Search.Add(write);
            }

            // Receives both the original read and the rebuilt info.
            _jsonModel.WriteConfigFile(_readJsonInfo, info);
        }

        /// <summary>
        /// Maps the text levels of capture range, noise canceller, feedback reducer and noise gate
        /// to list indexes, where index 0 is the widest or strongest setting.
        /// </summary>
        private void Ch1DspSetting0(Dictionary<String, String> dic, SettingListAudioInfo settingAudioInfo)
        {
            //CaptureRange
            String captureRange = null;
            if (dic.ContainsKey("Ch1CaptureRange"))
            {
                captureRange = dic["Ch1CaptureRange"];
            }

            // narrow→2, standard→1, wide→0. Missing or unknown values fall back to 2, the same as
            // narrow.
            switch (captureRange)
            {
                case "narrow":
                    settingAudioInfo.CaptureRangeIndex.Value = 2;
                    break;
                case "standard":
                    settingAudioInfo.CaptureRangeIndex.Value = 1;
                    break;
                case "wide":
                    settingAudioInfo.CaptureRangeIndex.Value = 0;
                    break;
                default:
                    settingAudioInfo.CaptureRangeIndex.Value = 2;
                    break;
            }

            //Noise
            String noise = null;
            if (dic.ContainsKey("Ch1NoiseCanceller"))
            {
                noise = dic["Ch1NoiseCanceller"];
            }

            // low→2, middle→1, high→0. Missing or unknown values fall back to 2. The feedback
            // reducer below uses the same mapping.
            switch (noise)
            {
                case "low":
                    settingAudioInfo.NoiseReductionIndex.Value = 2;
                    break;
                case "middle":
                    settingAudioInfo.NoiseReductionIndex.Value = 1;
                    break;
                case "high":
                    settingAudioInfo.NoiseReductionIndex.Value = 0;
                    break;
                default:
                    settingAudioInfo.NoiseReductionIndex.Value = 2;
                    break;
            }

            //Feedback
            String feedback = null;
            if (dic.ContainsKey("Ch1FeedbackReducer"))
            {
                feedback = dic["Ch1FeedbackReducer"];
            }

            switch (feedback)
            {
                case "low":
                    settingAudioInfo.FeedbackReducerIndex.Value = 2;
                    break;
                case "middle":
                    settingAudioInfo.FeedbackReducerIndex.Value = 1;
                    break;
                case "high":
                    settingAudioInfo.FeedbackReducerIndex.Value = 0;
                    break;
                default:
                    settingAudioInfo.FeedbackReducerIndex.Value = 2;
                    break;
            }

            //NoiseGate
            String gateEnabled = null;
            if (dic.ContainsKey("Ch1NoiseGateEnable"))
            {
                gateEnabled = dic["Ch1NoiseGateEnable"];
            }

            String gate = null;
            if (dic.ContainsKey("Ch1NoiseGate"))
            {
                gate = dic["Ch1NoiseGate"];
            }

            // The gate level is used only when enabling is exactly "on". A disabled gate, or an
            // unknown level, gives index 3.
            if (gateEnabled == "on")
            {
                switch (gate)
                {
                    case "low":
                        settingAudioInfo.NoiseGateIndex.Value = 2;
                        break;
                    case "middle":
                        settingAudioInfo.NoiseGateIndex.Value = 1;
                        break;
                    case "high":
                        settingAudioInfo.NoiseGateIndex.Value = 0;
                        break;
                    default:
                        settingAudioInfo.NoiseGateIndex.Value = 3;
                        break;
                }
            }
            else
            {
                settingAudioInfo.NoiseGateIndex.Value = 3;
            }
        }

        /// <summary>
        /// Copies the five equalizer bands. Each band that is missing or does not parse keeps its
        /// previous value.
        /// </summary>
        private void Ch1DspSetting1(Dictionary<String, String> dic, SettingListAudioInfo settingAudioInfo)
        {
            //EQ
            String eq60 = null;

            if (dic.ContainsKey("Ch1Equalizer60Hz"))
            {
                eq60 = dic["Ch1Equalizer60Hz"];
            }

            Int32 equalizer60;
            if (Int32.TryParse(eq60, out equalizer60))
            {
                settingAudioInfo.Equalizer60.Value = equalizer60;
            }

            String eq250 = null;

            if (dic.ContainsKey("Ch1Equalizer250Hz"))
            {
                eq250 = dic["Ch1Equalizer250Hz"];
            }

            Int32 equalizer250;
            if (Int32.TryParse(eq250, out equalizer250))
            {
                settingAudioInfo.Equalizer250.Value = equalizer250;
            }

            String eq1k = null;

            if (dic.ContainsKey("Ch1Equalizer1kHz"))
            {
                eq1k = dic["Ch1Equalizer1kHz"];
            }

            Int32 equalizer1k;
            if (Int32.TryParse(eq1k, out equalizer1k))
            {
                settingAudioInfo.Equalizer1k.Value = equalizer1k;
            }

            String eq4k = null;

            if (dic.ContainsKey("Ch1Equalizer4kHz"))
            {
                eq4k = dic["Ch1Equalizer4kHz"];
            }

            Int32 equalizer4k;
            if (Int32.TryParse(eq4k, out equalizer4k))
            {
                settingAudioInfo.Equalizer4k.Value = equalizer4k;
            }

            String eq12k = null;

            if (dic.ContainsKey("Ch1Equalizer12kHz"))
            {
                eq12k = dic["Ch1Equalizer12kHz"];
            }

            Int32 equalizer12k;
            if (Int32.TryParse(eq12k, out equalizer12k))
            {
                settingAudioInfo.Equalizer12k.Value = equalizer12k;
            }
        }
    }
}
