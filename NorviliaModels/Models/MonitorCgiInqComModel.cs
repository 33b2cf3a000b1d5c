/*
 * Queries each monitored device over CGI and writes the answers into that device's MonitorInfo
 * row, while subclasses decide how rows are displayed and what happens when a pass completes. A
 * subclass sets up _cgiInq and _countFinishAll and sets a row's CountFinishRow to the number of
 * queries it will send. It then calls InitInq and the TryInq_ methods for that row. Each response
 * callback parses its dictionary into the row and calls DecCountRow, and the callback that brings
 * the count to zero calls FinishRow. A subclass that calls DecCountAll from FinishRow gets
 * FinishAll once every row has finished. A query whose callback never runs leaves its row's count
 * above zero.
 */
using System;
using System.Collections.Generic;
using System.Net;
using Norvilia.Models;
using Norvilia.Services;

namespace Norvilia.Models
{
    public abstract class MonitorCgiInqComModel
    {
        /// <summary>
        /// Number of InqType values before the sentinel, which is 6. A subclass can use it as the
        /// per-row count when it sends one query of each kind.
        /// </summary>
        protected const int KNumInqType = (int)InqType.KNum_InqType;
        /// <summary>
        /// Number of PollingType values before the sentinel, which is 5: the InqType list without
        /// the status LED query.
        /// </summary>
        protected const int KNumPollingType = (int)PollingType.KNum_PollingType;

        protected readonly MonitorModel _monitorModel;
        protected readonly CommonJsonModel _jsonModel;
        protected readonly CommonPasswordModel _commonCryptokeyModel;

        /// <summary>
        /// The value 1000, passed as the timeout argument of every AsCgiManagerInq this class
        /// creates.
        /// </summary>
        protected const int KTimeout = 1 * 1000;

        // InitとPollingとそれぞれ別に管理しないと、Cgi処理を重複して実施してしまう問題点がある
        protected AsCgiManagerInq[] _cgiInq;

        /// <summary>
        /// Rows still outstanding in the current pass. It is written under _lockCountFinishAll, and
        /// the decrement that leaves it at zero triggers FinishAll.
        /// </summary>
        protected int _countFinishAll;

        /// <summary>
        /// Tells InitInq whether the managers it creates run in polling mode. A subclass picks the
        /// value by overriding Type().
        /// </summary>
        public enum CgiInqType
        {
            KCgiInq_Init,
            KCgiInq_Polling
        }

        protected enum InqType
        {
            KInq_Network,
            KInq_MicInformation,
            KInq_MicSetting,
            KInq_Ch1DspSetting,
            KInq_Ch1OutputSetting,
            KInq_StatusLedControl,
            KNum_InqType,
        }

        protected enum PollingType
        {
            KInq_Network,
            KInq_MicInformation,
            KInq_MicSetting,
            KInq_Ch1DspSetting,
            KInq_Ch1OutputSetting,
            KNum_PollingType,
        }

        public MonitorCgiInqComModel(MonitorModel monitorModel, CommonJsonModel jsonModel, CommonPasswordModel commonCryptokeyModel)
        {
            _monitorModel = monitorModel;
            _jsonModel = jsonModel;
            _commonCryptokeyModel = commonCryptokeyModel;
        }

        protected readonly object _lockCountFinishAll = new object();
        /// <summary>
        /// A single lock shared by every row's CountFinishRow, so decrements for different rows
        /// also wait on each other.
        /// </summary>
        protected readonly object _lockCountFinishRow = new object();

        public abstract CgiInqType Type();


        /// <summary>
        /// Creates the manager for slot cgiIdx only when the slot is null. A second call for the
        /// same index keeps the first manager along with its address and credentials. The polling
        /// flag comes from the subclass's Type().
        /// </summary>
        protected void InitInq(int cgiIdx, string ipAddress, string user, string pass)
        {
            bool isPolling = false;
            if (Type() == CgiInqType.KCgiInq_Polling) isPolling = true;

            var timeout = KTimeout;
            if (_cgiInq[cgiIdx] == null) _cgiInq[cgiIdx] = new AsCgiManagerInq(ipAddress, timeout, user, pass, isPolling);
        }

        /// <summary>
        /// If Inq throws, the exception is dropped and this method never calls DecCountRow, so the
        /// row's count only drops if the callback still runs.
        /// </summary>
        protected void TryInq_Network(int cgiIdx, string macAddress, MonitorInfo monitorInfo)
        {
            string strApi = "network";

            // CGIエラーが発生する可能性がある（デバイス側からコネクションで閉じられる場合、ConnectionがNullを返すことから）
            // Exceptionを安易に全部補足するのはよくないのではないかと考えるが、今回の修正では曖昧にしておく
            try
            {
                // The lambda captures macAddress and monitorInfo, so the response is compared and
                // stored against this row whenever it arrives.
                _cgiInq[cgiIdx].Inq(strApi, (HttpStatusCode statusCode, Dictionary<string, string> dic) => { Responce_Network(statusCode, dic, macAddress, monitorInfo); });
            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// Follows the same pattern as TryInq_Network. The three expected path parts travel in the
        /// closure to SetData_MicInformation.
        /// </summary>
        protected void TryInq_MicInformation(int cgiIdx, string pathOne, string pathTwo, string pathThree, MonitorInfo monitorInfo)
        {
            string strApi = "mic-information";

            // CGIエラーが発生する可能性がある（デバイス側からコネクションで閉じられる場合、ConnectionがNullを返すことから）
            // Exceptionを安易に全部補足するのはよくないのではないかと考えるが、今回の修正では曖昧にしておく
            try
            {
                _cgiInq[cgiIdx].Inq(strApi, (HttpStatusCode statusCode, Dictionary<string, string> dic) => { Responce_MicInformation(statusCode, dic, pathOne, pathTwo, pathThree, monitorInfo); });
            }
            catch (Exception)
            {
            }
        }

        protected void TryInq_MicSetting(int cgiIdx, MonitorInfo monitorInfo)
        {
            string strApi = "mic-setting";

            // CGIエラーが発生する可能性がある（デバイス側からコネクションで閉じられる場合、ConnectionがNullを返すことから）
            // Exceptionを安易に全部補足するのはよくないのではないかと考えるが、今回の修正では曖昧にしておく
            try
            {
                _cgiInq[cgiIdx].Inq(strApi, (HttpStatusCode statusCode, Dictionary<string, string> dic) => { Responce_MicSetting(statusCode, dic, monitorInfo); });
            }
            catch (Exception)
            {
            }
        }
        protected void TryInq_Ch1DspSetting(int cgiIdx, MonitorInfo monitorInfo)
        {
            string strApi = "ch1-dsp-setting";

            // CGIエラーが発生する可能性がある（デバイス側からコネクションで閉じられる場合、ConnectionがNullを返すことから）
            // Exceptionを安易に全部補足するのはよくないのではないかと考えるが、今回の修正では曖昧にしておく
            try
            {
                _cgiInq[cgiIdx].Inq(strApi, (HttpStatusCode statusCode, Dictionary<string, string> dic) => { Responce_Ch1DspSetting(statusCode, dic, monitorInfo); });
            }
            catch (Exception)
            {
            }
        }
        protected void TryInq_Ch1OutputSetting(int cgiIdx, MonitorInfo monitorInfo)
        {
            string strApi = "ch1-output-setting";

            // CGIエラーが発生する可能性がある（デバイス側からコネクションで閉じられる場合、ConnectionがNullを返すことから）
            // Exceptionを安易に全部補足するのはよくないのではないかと考えるが、今回の修正では曖昧にしておく
            try
            {
                // The response reaches the subclass's SetData_Ch1OutputSetting through
                // Responce_Ch1OutputSetting.
                _cgiInq[cgiIdx].Inq(strApi, (HttpStatusCode statusCode, Dictionary<string, string> dic) => { Responce_Ch1OutputSetting(statusCode, dic, monitorInfo); });
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// This is the one query in InqType with no PollingType counterpart.
        /// </summary>
        protected void TryInq_StatusLedControl(int cgiIdx, MonitorInfo monitorInfo)
        {
            string strApi = "status-led-control";

            // CGIエラーが発生する可能性がある（デバイス側からコネクションで閉じられる場合、ConnectionがNullを返すことから）
            // Exceptionを安易に全部補足するのはよくないのではないかと考えるが、今回の修正では曖昧にしておく
            try
            {
                _cgiInq[cgiIdx].Inq(strApi, (HttpStatusCode statusCode, Dictionary<string, string> dic) => { Responce_StatusLedControl(statusCode, dic, monitorInfo); });
            }
            catch (Exception)
            {
            }
        }

        // -----------------------------------
        // 以下はHTTP Responce
        // -----------------------------------
        void SetData_Network(Dictionary<string, string> dic, string macAddress, MonitorInfo monitorInfo)
        {
            var macAddrDevice = string.Empty;
            if (dic.ContainsKey("MacAddress")) macAddrDevice = dic["MacAddress"];
            var macAddrExport = macAddress;

            // Colons in the device value are turned into hyphens before an exact, case-sensitive
            // comparison. For example, "0A:1B" becomes "0A-1B", which matches a stored "0A-1B" but
            // not "0a-1b". A missing key gives an empty string, which matches only an empty stored
            // value.
            if (macAddrExport == macAddrDevice.Replace(":", "-")) monitorInfo.SuccessMacAddress.Value = true;
            else monitorInfo.SuccessMacAddress.Value = false;
        }
        void SetData_MicInformation(Dictionary<string, string> dic, string pathOne, string pathTwo, string pathThree, MonitorInfo monitorInfo)
        {
            var path1Device = "";
            if (dic.ContainsKey("MicPath1")) path1Device = dic["MicPath1"];
            var path2Device = "";
            if (dic.ContainsKey("MicPath2")) path2Device = dic["MicPath2"];
            var path3Device = "";
            // MicPath3 is read only when MicPath2 is non-empty. With an empty MicPath2, the
            // device's third path counts as "", so pathThree must also be "" for a match.
            if (path2Device != "" && dic.ContainsKey("MicPath3")) path3Device = dic["MicPath3"];

            var path1Export = pathOne;
            var path2Export = pathTwo;
            var path3Export = pathThree;

            // All three parts must be equal, so a single differing part sets SuccessPath to false.
            if (path1Export == path1Device && path2Export == path2Device && path3Export == path3Device) monitorInfo.SuccessPath.Value = true;
            else monitorInfo.SuccessPath.Value = false;

            // Name, Descriptionは変わる可能性あり。TbName, TbDescriptionを上書き更新する。
            if (dic.ContainsKey("MicName")) monitorInfo.Name.Name.Value = dic["MicName"];
            // Name and description are overwritten whenever the keys are present, even when the
            // paths did not match.
            if (dic.ContainsKey("MicDescription")) monitorInfo.Description.Value = dic["MicDescription"];
        }

        void SetData_MicSetting(Dictionary<string, string> dic, MonitorInfo monitorInfo)
        {
            var isActive = string.Empty;
            if (dic.ContainsKey("MicActive")) isActive = dic["MicActive"];

            // Only the exact string "on" means active. A missing key, "off" or "ON" all give
            // false.
            if (isActive == "on") monitorInfo.IsActive.Value = true;
            else monitorInfo.IsActive.Value = false;
        }

        void SetData_Ch1DspSetting(Dictionary<string, string> dic, MonitorInfo monitorInfo)
        {
            var outputLevel = string.Empty;
            if (dic.ContainsKey("Ch1OutputLevel")) outputLevel = dic["Ch1OutputLevel"];

            int level;
            // Maps the device level to a ratio as (level + 96) / 96, so -96 gives 0.0, -48 gives
            // 0.5 and 0 gives 1.0. The 1.0 factor forces floating division; in integer arithmetic
            // 48 / 96 would be 0. A missing or unparsable value leaves OutputLevelForCgi
            // unchanged.
            if (int.TryParse(outputLevel, out level)) monitorInfo.OutputLevelForCgi.Value = 1.0 * (level + 96) / 96;


            var autoLimiter = string.Empty;
            if (dic.ContainsKey("Ch1AutoLimiter")) autoLimiter = dic["Ch1AutoLimiter"];

            // "lv0", "lv1" and "lv2" map to 0, 1 and 2. Any other value, including a missing key,
            // falls to 0.
            switch (autoLimiter)
            {
                case "lv0":
                    monitorInfo.LimiterForCgi.Value = 0;
                    break;
                case "lv1":
                    monitorInfo.LimiterForCgi.Value = 1;
                    break;
                case "lv2":
                    monitorInfo.LimiterForCgi.Value = 2;
                    break;
                default:
                    monitorInfo.LimiterForCgi.Value = 0;
                    break;
            }

        }

        void SetData_StatusLedControl(Dictionary<string, string> dic, MonitorInfo monitorInfo)
        {
            var ledActive = string.Empty;
            if (dic.ContainsKey("StatusLedEnable")) ledActive = dic["StatusLedEnable"];

            // Only the exact string "on" turns Led on.
            if (ledActive == "on") monitorInfo.Led.Value = true;
            else monitorInfo.Led.Value = false;
        }

        /// <summary>
        /// The subclass chooses which fields of the ch1-output-setting response it stores.
        /// </summary>
        protected abstract void SetData_Ch1OutputSetting(Dictionary<string, string> dic, MonitorInfo monitorInfo);


        //---------------------

        void Responce_Network(HttpStatusCode statusCode, Dictionary<string, string> dic, string macAddress, MonitorInfo monitorInfo)
        {
            // Only the network response clears its success flag when the status is not OK. The
            // other Responce_ methods leave the row's earlier values in place.
            if (statusCode == HttpStatusCode.OK) SetData_Network(dic, macAddress, monitorInfo);
            else monitorInfo.SuccessMacAddress.Value = false;

            // Every Responce_ method decrements exactly once, whatever the status, so a failed
            // HTTP answer still counts toward finishing the row.
            DecCountRow(monitorInfo);
        }
        void Responce_MicInformation(HttpStatusCode statusCode, Dictionary<string, string> dic, string pathOne, string pathTwo, string pathThree, MonitorInfo monitorInfo)
        {
            // On a non-OK status, SuccessPath keeps whatever value it had before, and its initial
            // value is false.
            if (statusCode == HttpStatusCode.OK) SetData_MicInformation(dic, pathOne, pathTwo, pathThree, monitorInfo);

            DecCountRow(monitorInfo);
        }

        void Responce_MicSetting(HttpStatusCode statusCode, Dictionary<string, string> dic, MonitorInfo monitorInfo)
        {
            if (statusCode == HttpStatusCode.OK) SetData_MicSetting(dic, monitorInfo);

            DecCountRow(monitorInfo);
        }
        void Responce_Ch1DspSetting(HttpStatusCode statusCode, Dictionary<string, string> dic, MonitorInfo monitorInfo)
        {
            if (statusCode == HttpStatusCode.OK) SetData_Ch1DspSetting(dic, monitorInfo);

            DecCountRow(monitorInfo);
        }
        void Responce_Ch1OutputSetting(HttpStatusCode statusCode, Dictionary<string, string> dic, MonitorInfo monitorInfo)
        {
            if (statusCode == HttpStatusCode.OK) SetData_Ch1OutputSetting(dic, monitorInfo);

            DecCountRow(monitorInfo);
        }
        void Responce_StatusLedControl(HttpStatusCode statusCode, Dictionary<string, string> dic, MonitorInfo monitorInfo)
        {
            if (statusCode == HttpStatusCode.OK) SetData_StatusLedControl(dic, monitorInfo);

            DecCountRow(monitorInfo);
        }

        /// <summary>
        /// The count is decremented and read inside the same lock, so only one caller sees each new
        /// value. For example, with the count at 6, the sixth response brings it to 0 and that
        /// caller runs FinishRow. If the count is already 0 on entry, it stays at 0 and FinishRow
        /// runs again.
        /// </summary>
        void DecCountRow(MonitorInfo monitorInfo)
        {
            var zeroCountRow = 0;
            lock (_lockCountFinishRow)
            {
                if (monitorInfo.CountFinishRow.Value > 0) monitorInfo.CountFinishRow.Value--;
                else
                {
                    var type = Type();
                }
                zeroCountRow = monitorInfo.CountFinishRow.Value;
            }
            // FinishRow runs after the lock is released, so its work does not hold the row lock.
            // In the Init subclass that work is DecCountAll, which may go on to FinishAll.
            if (zeroCountRow == 0)
            {
                FinishRow(monitorInfo);
            }

        }
        /// <summary>
        /// Works like DecCountRow but for the whole pass: each call removes one row, and the call
        /// that sees zero runs FinishAll outside _lockCountFinishAll. A call made when the count is
        /// already zero runs FinishAll again.
        /// </summary>
        protected void DecCountAll()
        {
            var zeroCountAll = 0;
            lock (_lockCountFinishAll)
            {
                if (_countFinishAll > 0) _countFinishAll--;

                zeroCountAll = _countFinishAll;
            }
            if (zeroCountAll == 0)
            {
                FinishAll();
            }
        }

        /// <summary>
        /// Called for a row when its last outstanding response has been handled.
        /// </summary>
        protected abstract void FinishRow(MonitorInfo monitorInfo);
        /// <summary>
        /// Called when _countFinishAll reaches zero through DecCountAll.
        /// </summary>
        protected abstract void FinishAll();
    }
}
