/*
 * Shared base for second-stage calibration models, holding one CGI inquiry client per device index
 * and five inquiries that update a list row from the device's replies. Each response handler
 * applies the data only on HTTP 200, then calls DecCountRow. When a row's CountFinishRow reaches
 * zero, the derived FinishRow runs. DecCountAll, available to derived classes, counts
 * _countFinishAll down and calls FinishAll at zero. Both counters change only under their own
 * locks, and the derived class supplies the row and cycle completion logic and the output-setting
 * parser.
 */
using Norvilia.Services;
using System;
using System.Collections.Generic;
using System.Net;

namespace Norvilia.Models
{
    public abstract class CalibrationSecondCgiInqComModel
    {
        /// <summary>
        /// Tells InitInq whether new clients are created in polling mode.
        /// </summary>
        public enum CgiInqType
        {
            KCgiInq_Init = 0,
            KCgiInq_Polling,
        }

        /// <summary>
        /// Both enums list the same five inquiries, and the final member of each is the count, 5.
        /// </summary>
        protected enum PollingType
        {
            KInq_Network = 0,
            KInq_MicInformation,
            KInq_MicSetting,
            KInq_Ch1DspSetting,
            KInq_Ch1OutputSetting,
            KNum_PollingType,
        }

        // CGI問い合わせ種別
        protected enum InqType
        {
            KInq_Network = 0,
            KInq_MicInformation,
            KInq_MicSetting,
            KInq_Ch1DspSetting,
            KInq_Ch1OutputSetting,
            KNum_InqType,
        }

        /// <summary>
        /// Taken from the trailing enum members, so adding an inquiry before them updates both
        /// constants.
        /// </summary>
        protected const int KNumInqType = (int)InqType.KNum_InqType;
        protected const int KNumPollingType = (int)PollingType.KNum_PollingType;

        protected readonly CalibrationListSecondModel _calibrationSecondModel;

        protected readonly CommonJsonModel _jsonModel;
        protected readonly CommonPasswordModel _commonCryptokeyModel;

        // CGIタイムアウト値
        protected const int KTimeout = 1000;

        /// <summary>
        /// Indexed by device slot. The array must exist before InitInq, which indexes it directly.
        /// </summary>
        protected AsCgiManagerInq[] _cgiInq;

        /// <summary>
        /// Rows still outstanding in the current cycle; DecCountAll counts it down under
        /// _lockCountFinishAll.
        /// </summary>
        protected int _countFinishAll;

        public abstract CgiInqType Type();
        protected abstract void SetData_Ch1OutputSetting(Dictionary<string, string> dic, CalibrationListSecondInfo calibrationSecondInfo);
        protected abstract void FinishRow(CalibrationListSecondInfo calibrationSecondInfo);
        protected abstract void FinishAll();

        // 問い合わせ終了処理用排他変数
        protected readonly object _lockCountFinishAll = new object();
        /// <summary>
        /// Guards each row's CountFinishRow in DecCountRow.
        /// </summary>
        protected readonly object _lockCountFinishRow = new object();
        
        public CalibrationSecondCgiInqComModel(CalibrationListSecondModel calibrationSecondModel, CommonJsonModel jsonModel, CommonPasswordModel commonCryptokeyModel)
        {
            _calibrationSecondModel = calibrationSecondModel;
            _jsonModel = jsonModel;
            _commonCryptokeyModel = commonCryptokeyModel;
        }

        /// <summary>
        /// Creates a client only when the slot is empty, so a slot keeps its first address and
        /// credentials until the array is replaced. Polling mode is on exactly when Type() is
        /// KCgiInq_Polling.
        /// </summary>
        protected void InitInq(int cgiIdx, string ipAddress, string user, string pass)
        {
            bool doPolling = false;
            if (Type() == CgiInqType.KCgiInq_Polling)
            {
                doPolling = true;
            }
            int timeout = KTimeout;

            if (_cgiInq[cgiIdx] == null)
            {
                _cgiInq[cgiIdx] = new AsCgiManagerInq(ipAddress, timeout, user, pass, doPolling);
            }
        }

        /// <summary>
        /// Only exceptions thrown while issuing the inquiry are caught and discarded, and the
        /// method returns normally. The result arrives later through the callback, which carries
        /// macAddress on to the comparison.
        /// </summary>
        protected void TryInq_Network(int cgiIdx, string macAddress, CalibrationListSecondInfo calibrationSecondInfo)
        {
            string requestUrl = "network";
            try
            {
                _cgiInq[cgiIdx].Inq(requestUrl, (HttpStatusCode statusCode, Dictionary<string, string> dic) =>
                {
                    Responce_Network(statusCode, dic, macAddress, calibrationSecondInfo);
                });
            }
            catch (Exception) { }
        }

        /// <summary>
        /// The expected paths are captured in the callback so the reply can be checked against
        /// them.
        /// </summary>
        protected void TryInq_MicInformation(int cgiIdx, string pathOne, string pathTwo, string pathThree, 
                                             CalibrationListSecondInfo calibrationSecondInfo)
        {
            string requestUrl = "mic-information";
            try
            {
                _cgiInq[cgiIdx].Inq(requestUrl, (HttpStatusCode statusCode, Dictionary<string, string> dic) =>
                {
                    Responce_MicInformation(statusCode, dic, pathOne, pathTwo, pathThree, calibrationSecondInfo);
                });
            }
            catch (Exception) { }
        }

        protected void TryInq_MicSetting(int cgiIdx, CalibrationListSecondInfo calibrationSecondInfo)
        {
            string requestUrl = "mic-setting";
            try
            {
                _cgiInq[cgiIdx].Inq(requestUrl, (HttpStatusCode statusCode, Dictionary<string, string> dic) =>
                {
                    Responce_MicSetting(statusCode, dic, calibrationSecondInfo);
                });
            }
            catch (Exception) { }
        }

        protected void TryInq_Ch1DspSetting(int cgiIdx, CalibrationListSecondInfo calibrationSecondInfo)
        {
            string requestUrl = "ch1-dsp-setting";
            try
            {
                _cgiInq[cgiIdx].Inq(requestUrl, (HttpStatusCode statusCode, Dictionary<string, string> dic) =>
                {
                    Responce_Ch1DspSetting(statusCode, dic, calibrationSecondInfo);
                });
            }
            catch (Exception) { }
        }

        protected void TryInq_Ch1OutputSetting(int cgiIdx, CalibrationListSecondInfo calibrationSecondInfo)
        {
            string requestUrl = "ch1-output-setting";
            try
            {
                _cgiInq[cgiIdx].Inq(requestUrl, (HttpStatusCode statusCode, Dictionary<string, string> dic) =>
                {
                    Responce_Ch1OutputSetting(statusCode, dic, calibrationSecondInfo);
                });
            }
            catch (Exception) { }
        }

        /// <summary>
        /// The comparison is exact and case-sensitive after the replacement. A missing MacAddress
        /// key counts as a mismatch.
        /// </summary>
        private void SetData_Network(Dictionary<string, string> dic, string macAddress, 
                                     CalibrationListSecondInfo calibrationSecondInfo)
        {
            string mac = null;
            if (dic.ContainsKey("MacAddress"))
            {
                mac = dic["MacAddress"];
            }

            // Database のハイフン区切りのデータと比較するため ":" 区切りのデータを変換する
            if (mac != null && macAddress == mac.Replace(":", "-"))
            {
                calibrationSecondInfo.SuccessMacAddress.Value = true;
            }
            else
            {
                calibrationSecondInfo.SuccessMacAddress.Value = false;
            }
        }

        /// <summary>
        /// Missing keys read as empty strings, and MicPath3 is consulted only when MicPath2 is
        /// non-empty. A device reporting no second path therefore matches only when pathTwo and
        /// pathThree are both empty.
        /// </summary>
        private void SetData_MicInformation(Dictionary<string, string> dic, string pathOne, string pathTwo, string pathThree, 
                                            CalibrationListSecondInfo calibrationSecondInfo)
        {
            string result = "";
            if (dic.ContainsKey("MicPath1"))
            {
                result = dic["MicPath1"];
            }
            string result_pathTwo = "";
            if (dic.ContainsKey("MicPath2"))
            {
                result_pathTwo = dic["MicPath2"];
            }
            string result_pathThree = "";
            if (result_pathTwo != "")
            {
                if (dic.ContainsKey("MicPath3"))
                {
                    result_pathThree = dic["MicPath3"];
                }
            }

            if (pathOne == result && pathTwo == result_pathTwo && pathThree == result_pathThree)
            {
                calibrationSecondInfo.SuccessPath.Value = true;
            }
            else
            {
                calibrationSecondInfo.SuccessPath.Value = false;
            }

            // Name and description are overwritten only when present, so an absent key keeps the
            // previous text.
            if (dic.ContainsKey("MicName"))
            {
                calibrationSecondInfo.Name.Name.Value = dic["MicName"];
            }
            if (dic.ContainsKey("MicDescription"))
            {
                calibrationSecondInfo.Description.Value = dic["MicDescription"];
            }
        }

        private void SetData_MicSetting(Dictionary<string, string> dic, CalibrationListSecondInfo calibrationSecondInfo)
        {
            string active = null;
            if (dic.ContainsKey("MicActive"))
            {
                active = dic["MicActive"];
            }
            // Only the exact value "on" marks the device active; a missing key or any other value
            // marks it stopped.
            if (active == "on")
            {
                calibrationSecondInfo.IsActive.Value = true;    // 動作
            }
            else
            {
                calibrationSecondInfo.IsActive.Value = false;   // 停止
            }
        }

        private void SetData_Ch1DspSetting(Dictionary<string, string> dic, CalibrationListSecondInfo calibrationSecondInfo)
        {
            string outputLevel = null;
            if (dic.ContainsKey("Ch1OutputLevel"))
            {
                outputLevel = dic["Ch1OutputLevel"];
            }

            int output;
            // A missing or non-numeric level leaves OutputLevelForCgi unchanged. For example, 0
            // gives (0 + 96) / 96 = 1.0, -48 gives 0.5 and -96 gives 0.0.
            if(int.TryParse(outputLevel, out output))
            {
                // 取得した値は 0dB を 0 としたゲイン値。小数にして比率に変換
                calibrationSecondInfo.OutputLevelForCgi.Value = (output + 96) / (double)96;
            }

            string limiter = null;
            if (dic.ContainsKey("Ch1AutoLimiter"))
            {
                limiter = dic["Ch1AutoLimiter"];
            }
            // lv0 to lv2 map to 0 to 2; any other string, or a missing key, gives 0.
            if (limiter != null)
            {
                switch (limiter)
                {
                    case "lv0":
                        calibrationSecondInfo.LimiterForCgi.Value = 0;
                        break;
                    case "lv1":
                        calibrationSecondInfo.LimiterForCgi.Value = 1;
                        break;
                    case "lv2":
                        calibrationSecondInfo.LimiterForCgi.Value = 2;
                        break;
                    default:
                        calibrationSecondInfo.LimiterForCgi.Value = 0;
                        break;
                }
            }
            else
            {
                calibrationSecondInfo.LimiterForCgi.Value = 0;
            }
        }

        private void Responce_Network(HttpStatusCode statusCode, Dictionary<string, string> dic, string macAddress, 
                                      CalibrationListSecondInfo calibrationSecondInfo)
        {
            // Only the network handler records failure on a non-OK status; the other handlers keep
            // the row's previous values.
            if (statusCode == HttpStatusCode.OK)
            {
                SetData_Network(dic, macAddress, calibrationSecondInfo);
            }
            else
            {
                calibrationSecondInfo.SuccessMacAddress.Value = false;
            }
            // Every response counts once toward the row, successful or not, so a row completes
            // even when requests fail.
            DecCountRow(calibrationSecondInfo);
        }

        private void Responce_MicInformation(HttpStatusCode statusCode, Dictionary<string, string> dic, string pathOne, string pathTwo, string pathThree, 
                                             CalibrationListSecondInfo calibrationSecondInfo)
        {
            if (statusCode == HttpStatusCode.OK)
            {
                SetData_MicInformation(dic, pathOne, pathTwo, pathThree, calibrationSecondInfo);
            }
            DecCountRow(calibrationSecondInfo);
        }

        private void Responce_MicSetting(HttpStatusCode statusCode, Dictionary<string, string> dic, CalibrationListSecondInfo calibrationSecondInfo)
        {
            if (statusCode == HttpStatusCode.OK)
            {
                SetData_MicSetting(dic, calibrationSecondInfo);
            }
            DecCountRow(calibrationSecondInfo);
        }

        private void Responce_Ch1DspSetting(HttpStatusCode statusCode, Dictionary<string, string> dic, CalibrationListSecondInfo calibrationSecondInfo)
        {
            if (statusCode == HttpStatusCode.OK)
            {
                SetData_Ch1DspSetting(dic, calibrationSecondInfo);
            }
            DecCountRow(calibrationSecondInfo);
        }

        private void Responce_Ch1OutputSetting(HttpStatusCode statusCode, Dictionary<string, string> dic, CalibrationListSecondInfo calibrationSecondInfo)
        {
            if (statusCode == HttpStatusCode.OK)
            {
                SetData_Ch1OutputSetting(dic, calibrationSecondInfo);
            }
            DecCountRow(calibrationSecondInfo);
        }

        /// <summary>
        /// The row count never goes below zero and is read inside the same lock. FinishRow then
        /// runs outside the lock whenever the value read is zero.
        /// </summary>
        private void DecCountRow(CalibrationListSecondInfo calibrationSecondInfo)
        {
            int cntFinish;
            lock (_lockCountFinishRow)
            {
                if (calibrationSecondInfo.CountFinishRow.Value > 0)
                {
                    calibrationSecondInfo.CountFinishRow.Value--;
                }
                else
                {
                    Type();
                }
                cntFinish = calibrationSecondInfo.CountFinishRow.Value;
            }

            if (cntFinish == 0)
            {
                // 完了
                FinishRow(calibrationSecondInfo);
            }
        }

        /// <summary>
        /// Follows the same pattern for the whole cycle: the count never goes below zero, and
        /// FinishAll runs outside the lock whenever the value read is zero.
        /// </summary>
        protected void DecCountAll()
        {
            int cnt;
            lock (_lockCountFinishAll)
            {
                if (_countFinishAll > 0)
                {
                    _countFinishAll--;
                }
                cnt = _countFinishAll;
            }

            if (cnt == 0)
            {
                //定周期実行完了
                FinishAll();
            }
        }
    }
}
