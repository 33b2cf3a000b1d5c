/*
 * Performs a one-time inquiry of the second calibration list's rows against the devices in the
 * config file, then writes back, calls the caller's callback and starts polling. UpdateList keeps
 * the paths, callback and config in fields because FinishAll needs them after the responses
 * arrive. Rows are paired in order with config entries that match the paths and the current row's
 * IP address; each paired row gets five inquiries through the base class. The
 * SetData_Ch1OutputSetting and FinishRow overrides fill in gain, mute, the signal letter and the
 * displayed levels, and FinishRow counts the row down on the shared counter. FinishAll writes
 * names and descriptions back to the config, calls the callback and hands over to
 * CalibrationSecondPollingModel.
 */
using Norvilia.Services;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Norvilia.Models
{
    public class CalibrationSecondCgiInqModel : CalibrationSecondCgiInqComModel
    {
        protected readonly CalibrationSecondPollingModel _calibrationSecondPollingModel;

        /// <summary>
        /// Kept from the last UpdateList call for WriteConfigFile and StartPolling, which run from
        /// FinishAll.
        /// </summary>
        private string _pathOne;
        private string _pathTwo;
        private string _pathThree;
        private Action _callbackFinish;
        private AsJsonInfo _readJsonInfo;

        // 定期処理を止めて取得する
        public CalibrationSecondCgiInqModel(
            CalibrationListSecondModel calibrationSecondModel,
            CommonJsonModel jsonModel,
            CommonPasswordModel commonCryptokeyModel,
            CalibrationSecondPollingModel calibrationSecondPollingModel
            ) :
            base(
                calibrationSecondModel,
                jsonModel,
                commonCryptokeyModel
                )
        {
            _calibrationSecondPollingModel = calibrationSecondPollingModel;
        }

        public override CgiInqType Type()
        {
            return CgiInqType.KCgiInq_Init;
        }

        public void UpdateList(
            string pathOne,
            string pathTwo,
            string pathThree,
            Action callbackFinish
            )
        {
            _pathOne = pathOne;
            _pathTwo = pathTwo;
            _pathThree = pathThree;
            _callbackFinish = callbackFinish;

            var collection = _calibrationSecondModel.CalibrationListSecondData();
            var calibrationSecondData = new CalibrationListSecondInfo[collection.Count];
            collection.CopyTo(calibrationSecondData, 0);

            _readJsonInfo = _jsonModel.ReadConfigFile();
            // An unreadable config returns without calling the callback and without starting
            // polling.
            if (_readJsonInfo == null)
            {
                return;
            }

            // _countFinishAllは子スレッドで到達したらデクリメントしてくのでロックしておく
            lock (_lockCountFinishAll)
            {
                _countFinishAll = collection.Count;
            }

            // リストに要素がない場合はそのまま処理を抜ける
            if (collection.Count == 0)
            {
                if (_callbackFinish != null)
                {
                    _callbackFinish();
                }

                return;
            }

            // 取得すべきcgi情報をリストアップ
            var cgiInfoCount = 0;
            // An entry counts only if its IP equals the row at the current position, so rows are
            // matched as an ordered subsequence. Example: rows A, B and matching entries A, C, B
            // give a count of 2, and C is skipped.
            foreach (var unitSearch in _readJsonInfo.Search)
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

            // Only matched rows are queried, so only they will count down.
            lock (_lockCountFinishAll)
            {
                // Overrides the row count set above, so rows without a matching entry do not hold
                // up completion.
                _countFinishAll = cgiInfoCount;
            }

            if (cgiInfoCount == 0)
            {
                // No responses will arrive, so the finish work is done directly.
                FinishAll();
                return;
            }

            // _cgiInq is the base-class slot array used by InitInq and the TryInq_ calls, one slot
            // per paired row.
            _cgiInq = new AsCgiManagerInq[cgiInfoCount];
            for (int i = 0; i < cgiInfoCount; i++)
            {
                _cgiInq[i] = null;
            }

            // 取得
            var cgiCount = 0;
            foreach (var unitSearch in _readJsonInfo.Search)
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
                // Uses the same ordered pairing as the counting loop, so cgiCount stays below
                // cgiInfoCount.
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

                // The credentials are resolved exactly as in the all-mute model: the default or
                // the entry's username, and the admin cryptokey or the decrypted entry key.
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
                // 5 matches the five inquiries TryInq starts. It is set under the lock before any
                // of them is issued, so no response can see an unset count.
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
        /// Gain is taken only when the key is present and parses as an integer, otherwise
        /// GainSetting keeps its value. Mute is true only for the exact value "on"; a missing key
        /// or any other text gives false.
        /// </summary>
        protected override void SetData_Ch1OutputSetting(Dictionary<string, string> dic, CalibrationListSecondInfo calibrationSecondInfo)
        {
            string gainStr = null;
            if (dic.ContainsKey("Ch1MicGain"))
            {
                gainStr = dic["Ch1MicGain"];
            }
            if (int.TryParse(gainStr, out var gain))
            {
                calibrationSecondInfo.GainSetting.Value = gain;
            }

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
        /// The letters are checked in priority order: "D" when the MAC address or path check
        /// failed, which also disables the row, then "R" when inactive, "Y" when muted, and "G"
        /// otherwise. Disabled rows show 0 for output level and limiter; enabled rows show the
        /// values read from the device.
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

        protected override void FinishAll()
        {
            // The config is written before the callback runs, and polling is started last.
            WriteConfigFile();

            // 終了の処理に進む
            if (_callbackFinish != null)
            {
                _callbackFinish();
            }

            // 次のポーリング処理開始
            _calibrationSecondPollingModel.StartPolling(_pathOne, _pathTwo, _pathThree);
        }

        /// <summary>
        /// Copies every config entry and replaces only Name and Description of entries paired with
        /// rows, using the same positional IP matching as UpdateList. The read and new
        /// configurations are both passed to the JSON model.
        /// </summary>
        private void WriteConfigFile()
        {
            if (_readJsonInfo == null)
            {
                return;
            }

            var collection = _calibrationSecondModel.CalibrationListSecondData();
            if (collection.Count == 0)
            {
                return;
            }

            var calibrationSecondData = new CalibrationListSecondInfo[collection.Count];
            collection.CopyTo(calibrationSecondData, 0);

            AsJsonInfo writeJsonInfo = new AsJsonInfo();
            writeJsonInfo.Search = new List<AsJsonInfoSearch>();

            // 該当する情報を更新してから書き込み
            int count = 0;
            foreach (var unitSearch in _readJsonInfo.Search)
            {
                var unitSearchNew = new AsJsonInfoSearch(unitSearch);

                if (
                    _pathOne == unitSearch.PathOne &&
                    _pathTwo == unitSearch.PathTwo &&
                    _pathThree == unitSearch.PathThree
                )
                {
                    var ipAddress = unitSearch.IpAddress;
                    // The bound check stops pairing once all rows are used; later matching entries
                    // are copied unchanged.
                    if (count < collection.Count && ipAddress == calibrationSecondData[count].Name.IpAddress.Value)
                    {
                        unitSearchNew.Name = calibrationSecondData[count].Name.Name.Value;
                        unitSearchNew.Description = calibrationSecondData[count].Description.Value;
                        count++;
                    }
                }

                writeJsonInfo.Search.Add(unitSearchNew);
            }

            _jsonModel.WriteConfigFile(_readJsonInfo, writeJsonInfo);
        }
    }
}
