/*
 * Shared base for models that query each configured microphone device over CGI and fold the
 * replies into that device's CalibrationListFirstInfo row. A subclass creates one AsCgiManagerInq
 * per device slot with InitInq, then fires the TryInq_* requests. Each reply passes through a
 * Responce_* handler that applies the data only on HTTP 200 and then calls DecCountRow. When a
 * row's counter reaches zero, FinishRow runs; CalibrationFirstCgiInqModel.FinishRow in turn calls
 * DecCountAll, and reaching zero there runs FinishAll. The caller must set both counters before
 * any request goes out: the per-row CntFinishRowForCgi and the shared _countFinishAll.
 */
using System;
using System.Collections.Generic;
using System.Net;
using Norvilia.Services;
using Reactive.Bindings;

namespace Norvilia.Models
{
    public abstract class CalibrationFirstCgiInqComModel
    {
        /// <summary>
        /// Type() returns one of these values, and KCgiInq_Polling makes InitInq and InitSet create
        /// their managers with the polling flag set.
        /// </summary>
        public enum CgiInqType
        {
            KCgiInq_Init = 0,
            KCgiInq_Polling,
        }

        /// <summary>
        /// The trailing KNum_ member of each enum equals the number of members before it. So
        /// KNumInqType is 5, one per TryInq_* request, and is used as the starting row counter.
        /// </summary>
        protected enum InqType
        {
            KInq_Network = 0,
            KInq_MicInformation,
            KInq_MicSetting,
            KInq_Ch1DspSetting,
            KInq_Ch1OutputSetting,
            KNum_InqType,
        }

        protected enum PollingInqType
        {
            KPollingInq_Network = 0,
            KPollingInq_MicInformation,
            KPollingInq_MicSetting,
            KPollingInq_Ch1DspSetting,
            KPollingInq_Ch1OutputSetting,
            KNum_PollingInqType,
        }

        protected enum PollingSetType
        {
            KPollingSet_Ch1CalibrationTestSignal = 0,
            KNum_PollingSetType,
        }

        protected const int KNumInqType = (int)InqType.KNum_InqType;
        protected const int KNumPollingInqType = (int)PollingInqType.KNum_PollingInqType;
        protected const int KNumPollingSetType = (int)PollingSetType.KNum_PollingSetType;

        protected readonly CalibrationListFirstModel _calibrationFirstModel;
        protected readonly CommonJsonModel _jsonModel;
        protected readonly CommonPasswordModel _commonCryptokeyModel;
        /// <summary>
        /// Used only by CorrectIsAllSelected to set the three-state select-all flag.
        /// </summary>
        private readonly CalibrationControlFirstEnableModel _calControlEnableModel;
        protected const int KTimeout = 1000;

        /// <summary>
        /// One manager per device slot, indexed by the device's position among the matching config
        /// entries. The subclass allocates the arrays, and every slot starts null.
        /// </summary>
        protected AsCgiManagerInq[] _cgiInq;
        protected AsCgiManagerSet[] _cgiSet;

        /// <summary>
        /// _countFinishAll holds the number of rows still waiting, and it is read and changed only
        /// under this lock.
        /// </summary>
        protected readonly object _lockCountFinishAll = new object();
        protected int _countFinishAll;
        /// <summary>
        /// A single lock guards the CntFinishRowForCgi counters of all rows.
        /// </summary>
        protected readonly object _lockCountFinishRow = new object();

        public abstract CgiInqType Type();

        protected abstract void SetData_Ch1OutputSetting(Dictionary<string, string> dic, CalibrationListFirstInfo calibrationFirstInfo);
        protected abstract void FinishRow(CalibrationListFirstInfo calibrationFirstInfo);
        protected abstract void FinishAll();


        public CalibrationFirstCgiInqComModel(CalibrationListFirstModel calibrationFirstModel,
                                                CommonJsonModel jsonModel,
                                                CommonPasswordModel commonCryptokeyModel,
                                                CalibrationControlFirstEnableModel calControlEnableModel)
        {
            _calibrationFirstModel = calibrationFirstModel;
            _jsonModel = jsonModel;
            _commonCryptokeyModel = commonCryptokeyModel;

            _calControlEnableModel = calControlEnableModel;
        }

        /// <summary>
        /// Creates the query manager for a slot only while that slot is still null, so an existing
        /// manager is reused. The polling flag follows Type().
        /// </summary>
        protected void InitInq(int cgiIdx, string ipAddress, string user, string pass)
        {
            bool bPolling = false;
            if (Type() == CgiInqType.KCgiInq_Polling)
            {
                bPolling = true;
            }
            int timeout = KTimeout;

            if (_cgiInq[cgiIdx] == null)
            {
                _cgiInq[cgiIdx] = new AsCgiManagerInq(ipAddress, timeout, user, pass, bPolling);
            }
        }

        /// <summary>
        /// Works like InitInq but fills the _cgiSet slot with a set manager.
        /// </summary>
        protected void InitSet(int cgiIdx, string ipAddress, string user, string pass)
        {
            bool bPolling = false;
            if (Type() == CgiInqType.KCgiInq_Polling)
            {
                bPolling = true;
            }
            int timeout = KTimeout;

            if (_cgiSet[cgiIdx] == null)
            {
                _cgiSet[cgiIdx] = new AsCgiManagerSet(ipAddress, timeout, user, pass, bPolling);
            }
        }

        /// <summary>
        /// Requests the "network" section. The reply is handled in the callback, not when Inq
        /// returns, and an exception thrown while sending is caught and ignored.
        /// </summary>
        protected void TryInq_Network(int cgiIdx, string macAddress, CalibrationListFirstInfo calibrationFirstInfo)
        {
            string device = "network";
            
            try
            {
                _cgiInq[cgiIdx].Inq(device, (statusCode, dic) =>
                {
                    Responce_Network(statusCode, dic, macAddress, calibrationFirstInfo);
                });                
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// The three expected path strings travel with the callback so the reply can be compared
        /// against them.
        /// </summary>
        protected void TryInq_MicInformation(int cgiIdx, string pathOne, string pathTwo, string pathThree, CalibrationListFirstInfo calibrationFirstInfo)
        {
            string device = "mic-information";

            try
            {
                _cgiInq[cgiIdx].Inq(device, (statusCode, dic) =>
                {
                    Responce_MicInformation(statusCode, dic, pathOne, pathTwo, pathThree, calibrationFirstInfo);
                });
            }
            catch (Exception)
            {
            }
        }

        protected void TryInq_MicSetting(int cgiIdx, CalibrationListFirstInfo calibrationFirstInfo)
        {
            string device = "mic-setting";

            try
            {
                _cgiInq[cgiIdx].Inq(device, (statusCode, dic) =>
                {
                    Responce_MicSetting(statusCode, dic, calibrationFirstInfo);
                });
            }
            catch (Exception)
            {
            }
        }

        protected void TryInq_Ch1DspSetting(int cgiIdx, CalibrationListFirstInfo calibrationFirstInfo)
        {
            string device = "ch1-dsp-setting";

            try
            {
                _cgiInq[cgiIdx].Inq(device, (statusCode, dic) =>
                {
                    Responce_Ch1DspSetting(statusCode, dic, calibrationFirstInfo);
                });
            }
            catch (Exception)
            {
            }
        }

        protected void TryInq_Ch1OutputSetting(int cgiIdx, CalibrationListFirstInfo calibrationFirstInfo)
        {
            string device = "ch1-output-setting";

            try
            {
                _cgiInq[cgiIdx].Inq(device, (statusCode, dic) =>
                {
                    Responce_Ch1OutputSetting(statusCode, dic, calibrationFirstInfo);
                });
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Succeeds when the reported MacAddress, with its colons replaced by hyphens, equals
        /// macAddress exactly. The comparison is ordinal and case-sensitive, and a missing key
        /// counts as a mismatch.
        /// </summary>
        private void SetData_Network(Dictionary<string, string> dic, string macAddress, CalibrationListFirstInfo calibrationFirstInfo)
        {
            string macResp = null;
            if (dic.ContainsKey("MacAddress"))
            {
                macResp = dic["MacAddress"];
            }

            if (macResp != null && macAddress == macResp.Replace(":","-"))
            {
                calibrationFirstInfo.SuccessMacAddress.Value = true;
            }
            else
            {
                calibrationFirstInfo.SuccessMacAddress.Value = false;
            }
        }

        private void SetData_MicInformation(Dictionary<string, string> dic, string pathOne, string pathTwo, string pathThree, CalibrationListFirstInfo calibrationFirstInfo)
        {
            string path1Resp = "";
            if (dic.ContainsKey("MicPath1"))
            {
                path1Resp = dic["MicPath1"];
            }

            string path2Resp = "";
            if (dic.ContainsKey("MicPath2"))
            {
                path2Resp = dic["MicPath2"];
            }

            // MicPath3 is read only when MicPath2 is non-empty; otherwise path3Resp stays empty.
            // So a reply carrying only MicPath1 matches only when pathTwo and pathThree are both
            // empty.
            string path3Resp = "";
            if (path2Resp != "")
            {
                if (dic.ContainsKey("MicPath3"))
                {
                    path3Resp = dic["MicPath3"];
                }
            }

            if (pathOne == path1Resp && pathTwo == path2Resp && pathThree == path3Resp)
            {
                calibrationFirstInfo.SuccessPath.Value = true;
            }
            else
            {
                calibrationFirstInfo.SuccessPath.Value = false;
            }

            // Name and description are overwritten only when present in the reply.
            // CalibrationFirstCgiInqModel.WriteConfigFile later copies them back into the config.
            if (dic.ContainsKey("MicName"))
            {
                calibrationFirstInfo.Name.Name.Value = dic["MicName"];
            }
            if (dic.ContainsKey("MicDescription"))
            {
                calibrationFirstInfo.Description.Value = dic["MicDescription"];
            }
        }

        private void SetData_MicSetting(Dictionary<string, string> dic, CalibrationListFirstInfo calibrationFirstInfo)
        {
            string micActive = null;
            if (dic.ContainsKey("MicActive"))
            {
                micActive = dic["MicActive"];
            }

            // Only the exact value "on" marks the device active; a missing key or any other value
            // gives false.
            if (micActive == "on")
            {
                calibrationFirstInfo.IsActive.Value = true;
            }
            else
            {
                calibrationFirstInfo.IsActive.Value = false;
            }
        }

        private void SetData_Ch1DspSetting(Dictionary<string, string> dic, CalibrationListFirstInfo calibrationFirstInfo)
        {
            string outputLevel = null;
            if (dic.ContainsKey("Ch1OutputLevel"))
            {
                outputLevel = dic["Ch1OutputLevel"];
            }

            int outputLevelInt;
            if (int.TryParse(outputLevel, out outputLevelInt))
            {
                // The integer is offset by 96 and divided by 96: -96 gives 0.0, -48 gives 0.5 and
                // 0 gives 1.0. A missing or non-integer value leaves OutputLevelForCgi unchanged.
                calibrationFirstInfo.OutputLevelForCgi.Value = (outputLevelInt + 96) / 96.0;
            }

            string autoLimitter = null;
            if (dic.ContainsKey("Ch1AutoLimiter"))
            {
                autoLimitter = dic["Ch1AutoLimiter"];
            }

            // lv0, lv1 and lv2 map to 0, 1 and 2, and any other value or a missing key maps to 0.
            if (autoLimitter != null)
            {
                switch (autoLimitter)
                {
                    case "lv0":
                        calibrationFirstInfo.LimiterForCgi.Value = 0;
                        break;
                    case "lv1":
                        calibrationFirstInfo.LimiterForCgi.Value = 1;
                        break;
                    case "lv2":
                        calibrationFirstInfo.LimiterForCgi.Value = 2;
                        break;
                    default:
                        calibrationFirstInfo.LimiterForCgi.Value = 0;
                        break;
                }
            }
            else
            {
                calibrationFirstInfo.LimiterForCgi.Value = 0;
            }
        }

        /// <summary>
        /// On a non-OK status only this handler forces its result field to false; the other
        /// handlers leave the row unchanged. Every handler calls DecCountRow whatever the status,
        /// so a failed request still counts as finished.
        /// </summary>
        private void Responce_Network(HttpStatusCode statusCode, Dictionary<string, string> dic, string macAddress, CalibrationListFirstInfo calibrationFirstInfo)
        {
            if (statusCode == HttpStatusCode.OK)
            {
                SetData_Network(dic, macAddress, calibrationFirstInfo);
            }
            else
            {
                calibrationFirstInfo.SuccessMacAddress.Value = false;
            }

            DecCountRow(calibrationFirstInfo);
        }

        private void Responce_MicInformation(HttpStatusCode statusCode, Dictionary<string, string> dic, string pathOne, string pathTwo, string pathThree, CalibrationListFirstInfo calibrationFirstInfo)
        {
            if (statusCode == HttpStatusCode.OK)
            {
                SetData_MicInformation(dic, pathOne, pathTwo, pathThree, calibrationFirstInfo);
            }

            DecCountRow(calibrationFirstInfo);
        }

        private void Responce_MicSetting(HttpStatusCode statusCode, Dictionary<string, string> dic, CalibrationListFirstInfo calibrationFirstInfo)
        {
            if (statusCode == HttpStatusCode.OK)
            {
                SetData_MicSetting(dic, calibrationFirstInfo);
            }

            DecCountRow(calibrationFirstInfo);
        }

        private void Responce_Ch1DspSetting(HttpStatusCode statusCode, Dictionary<string, string> dic, CalibrationListFirstInfo calibrationFirstInfo)
        {
            if (statusCode == HttpStatusCode.OK)
            {
                SetData_Ch1DspSetting(dic, calibrationFirstInfo);
            }

            DecCountRow(calibrationFirstInfo);
        }

        private void Responce_Ch1OutputSetting(HttpStatusCode statusCode, Dictionary<string, string> dic, CalibrationListFirstInfo calibrationFirstInfo)
        {
            if (statusCode == HttpStatusCode.OK)
            {
                SetData_Ch1OutputSetting(dic, calibrationFirstInfo);
            }

            DecCountRow(calibrationFirstInfo);
        }

        /// <summary>
        /// Decrements the row counter without letting it go below zero, and reads it inside the
        /// same lock so the caller acts on the value its own decrement produced. FinishRow runs
        /// outside the lock when that value is zero. Example: starting at 5, five replies leave 4,
        /// 3, 2, 1, 0, and the fifth call runs FinishRow.
        /// </summary>
        protected void DecCountRow(CalibrationListFirstInfo calibrationFirstInfo)
        {
            int cnt;
            lock (_lockCountFinishRow)
            {
                if (calibrationFirstInfo.CntFinishRowForCgi.Value > 0)
                {
                    --calibrationFirstInfo.CntFinishRowForCgi.Value;
                }

                cnt = calibrationFirstInfo.CntFinishRowForCgi.Value;
            }

            if (cnt == 0)
            {
                FinishRow(calibrationFirstInfo);
            }
        }

        /// <summary>
        /// Follows the same pattern for the shared all-rows counter; reaching zero runs FinishAll.
        /// </summary>
        protected void DecCountAll()
        {
            int cnt;
            lock (_lockCountFinishAll)
            {
                if (_countFinishAll > 0)
                {
                    --_countFinishAll;
                }

                cnt = _countFinishAll;
            }

            if (cnt == 0)
            {
                FinishAll();
            }
        }

        /// <summary>
        /// Counts the selected rows and sets IsAllSelected to false for none, true for all and null
        /// for some. An empty list has zero selected and yields false, because that test comes
        /// first.
        /// </summary>
        protected void CorrectIsAllSelected()
        {
            var calibrationList = _calibrationFirstModel.CalibrationListFirstData();

            int cntSelected = 0;
            foreach (CalibrationListFirstInfo info in calibrationList)
            {
                if (info.IsSelected.Value == true)
                {
                    ++cntSelected;
                }
            }

            if (cntSelected == 0)
            {
                _calControlEnableModel.IsAllSelected.Value = false;
            }
            else if (cntSelected == calibrationList.Count)
            {
                _calControlEnableModel.IsAllSelected.Value = true;
            }
            else
            {
                _calControlEnableModel.IsAllSelected.Value = null;
            }
        }
    }
}
