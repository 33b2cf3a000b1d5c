/*
 * Reads each microphone row's state over CGI by sending five inquiries per row: network, mic
 * information, mic setting, channel-1 DSP and channel-1 output. Each response fills fields of that
 * row's SettingListAudioInfo. A subclass first sizes _cgiInq, sets each row's CountFinishRow and
 * _countFinishAll, and then calls InitInq before the TryInq_ methods for a row. Every response
 * handler counts the row down through DecCountRow, and at zero FinishRow runs. The FinishRow in
 * SettingAudioCgiInqModel calls DecCountAll, which runs FinishAll once the last row has finished.
 */
using Norvilia.Services;
using Reactive.Bindings;
using System;
using System.Collections.Generic;
using System.Net;

namespace Norvilia.Models
{
    public abstract class SettingAudioCgiInqComModel
    {
        /// <summary>
        /// Value of Type(); InitInq turns retry on only for KCgiInq_Polling.
        /// </summary>
        public enum CgiInqType
        {
            KCgiInq_Init,
            KCgiInq_Polling,
        }

        /// <summary>
        /// One entry for each inquiry sent for a row, with KNum_InqType as the count of five.
        /// </summary>
        protected enum InqType
        {
            KInq_Network,
            KInq_MicInformation,
            KInq_MicSetting,
            KInq_Ch1DspSetting,
            KInq_Ch1OutputSetting,
            KNum_InqType
        }

        /// <summary>
        /// Has the same five entries as InqType, so KNumPollingType is also five.
        /// </summary>
        protected enum PollingType
        {
            KInq_Network,
            KInq_MicInformation,
            KInq_MicSetting,
            KInq_Ch1DspSetting,
            KInq_Ch1OutputSetting,
            KNum_PollingType
        }

        /// <summary>
        /// Five, the number of responses a row waits for before FinishRow runs for it.
        /// </summary>
        protected const Int32 KNumInqType = (Int32)InqType.KNum_InqType;
        protected const Int32 KNumPollingType = (Int32)PollingType.KNum_PollingType;

        protected readonly SettingListAudioModel _settingAudioModel;
        protected readonly CommonJsonModel _jsonModel;
        protected readonly CommonPasswordModel _commonCryptokeyModel;

        /// <summary>
        /// Passed as the timeout of every AsCgiManagerInq that InitInq builds.
        /// </summary>
        protected const Int32 KTimeout = 1000;

        /// <summary>
        /// One inquiry manager per matching config entry, indexed by cgiIdx. The subclass allocates
        /// the array, and InitInq fills only empty slots.
        /// </summary>
        protected AsCgiManagerInq[] _cgiInq = null;

        /// <summary>
        /// Number of rows not yet finished. It is only read or changed under _lockCountFinishAll,
        /// and DecCountAll runs FinishAll when it reaches zero.
        /// </summary>
        protected Int32 _countFinishAll = 0;

        public abstract CgiInqType Type();

        protected abstract void SetData_Ch1DspSetting(Dictionary<String, String> dic, SettingListAudioInfo settingAudioInfo);

        protected abstract void SetData_Ch1OutputSetting(Dictionary<String, String> dic, SettingListAudioInfo settingAudioInfo);

        protected abstract void FinishRow(SettingListAudioInfo settingAudioInfo);

        protected abstract void FinishAll();

        /// <summary>
        /// _lockCountFinishAll guards _countFinishAll, and _lockCountFinishRow guards every row's
        /// CountFinishRow.
        /// </summary>
        protected readonly Object _lockCountFinishAll = new Object();
        protected readonly Object _lockCountFinishRow = new Object();

        public SettingAudioCgiInqComModel(SettingListAudioModel settingAudioModel, CommonJsonModel jsonModel, CommonPasswordModel commonCryptokeyModel)
        {
            _settingAudioModel = settingAudioModel;
            _jsonModel = jsonModel;
            _commonCryptokeyModel = commonCryptokeyModel;
        }

        /// <summary>
        /// Prepares the manager in slot cgiIdx, and must run before any TryInq_ call for that
        /// index. _cgiInq must already be allocated with room for cgiIdx.
        /// </summary>
        protected void InitInq(Int32 cgiIdx, String ipAddress, String user, String pass)
        {
            //ポーリングの場合は、リトライする
            Boolean isRetry = false;
            if (Type() == CgiInqType.KCgiInq_Polling)
            {
                isRetry = true;
            }

            Int32 timeout = KTimeout;

            // A slot that already holds a manager is kept, together with its original address and
            // credentials.
            if (_cgiInq[cgiIdx] == null)
            {
                _cgiInq[cgiIdx] = new AsCgiManagerInq(ipAddress, timeout, user, pass, isRetry);
            }
        }

        /// <summary>
        /// Sends the network inquiry and passes the status, the key/value response and the expected
        /// MAC to Responce_Network. An exception thrown by Inq is caught and discarded.
        /// </summary>
        protected void TryInq_Network(Int32 cgiIdx, String macAddress, SettingListAudioInfo settingAudioInfo)
        {
            //MacAddress
            String cgiName = "network";
            try
            {
                _cgiInq[cgiIdx].Inq(cgiName, (statusCode, dic) => {

                    Responce_Network(statusCode, dic, macAddress, settingAudioInfo);

                });
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Same pattern as TryInq_Network. The three expected path parts travel with the request so
        /// the response can be checked against them.
        /// </summary>
        protected void TryInq_MicInformation(Int32 cgiIdx, String pathOne, String pathTwo, String pathThree, SettingListAudioInfo settingAudioInfo)
        {
            //Path
            //MicName
            String cgiName = "mic-information";
            try
            {
                _cgiInq[cgiIdx].Inq(cgiName, (statusCode, dic) => {

                    Responce_MicInformation(statusCode, dic, pathOne, pathTwo, pathThree, settingAudioInfo);

                });
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Same pattern, with the response handled by Responce_MicSetting.
        /// </summary>
        protected void TryInq_MicSetting(Int32 cgiIdx, SettingListAudioInfo settingAudioInfo)
        {
            //Active
            String cgiName = "mic-setting";
            try
            {
                _cgiInq[cgiIdx].Inq(cgiName, (statusCode, dic) => {

                    Responce_MicSetting(statusCode, dic, settingAudioInfo);

                });
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Same pattern. The response is parsed by the subclass through SetData_Ch1DspSetting.
        /// </summary>
        protected void TryInq_Ch1DspSetting(Int32 cgiIdx, SettingListAudioInfo settingAudioInfo)
        {
            //Level
            //Capture
            //Noise
            //Feedback
            String cgiName = "ch1-dsp-setting";
            try
            {
                _cgiInq[cgiIdx].Inq(cgiName, (statusCode, dic) => {

                    Responce_Ch1DspSetting(statusCode, dic, settingAudioInfo);

                });
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Same pattern. The response is parsed by the subclass through SetData_Ch1OutputSetting.
        /// </summary>
        protected void TryInq_Ch1OutputSetting(Int32 cgiIdx, SettingListAudioInfo settingAudioInfo)
        {
            //Mute
            String cgiName = "ch1-output-setting";
            try
            {
                _cgiInq[cgiIdx].Inq(cgiName, (statusCode, dic) => {

                    Responce_Ch1OutputSetting(statusCode, dic, settingAudioInfo);

                });
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Sets SuccessMacAddress to whether the device reports the MAC this row expects.
        /// </summary>
        private void SetData_Network(Dictionary<String, String> dic, String macAddress, SettingListAudioInfo settingAudioInfo)
        {
            String macResponse = null;

            if (dic.ContainsKey("MacAddress"))
            {
                macResponse = dic["MacAddress"];
            }

            // Each colon becomes a hyphen before an exact, case-sensitive comparison. A missing
            // MacAddress key leaves null, which counts as a mismatch.
            var macResponse2 = macResponse?.Replace(":", "-");

            if (macResponse2 != null && macAddress == macResponse2)
            {
                settingAudioInfo.SuccessMacAddress.Value = true;
            }
            else
            {
                settingAudioInfo.SuccessMacAddress.Value = false;
            }
        }

        /// <summary>
        /// Checks the reported mic path against the expected one and copies the mic name. A missing
        /// MicPath key is treated as empty.
        /// </summary>
        private void SetData_MicInformation(Dictionary<String, String> dic, String pathOne, String pathTwo, String pathThree, SettingListAudioInfo settingAudioInfo)
        {
            String mic1 = "";

            if (dic.ContainsKey("MicPath1"))
            {
                mic1 = dic["MicPath1"];
            }

            String mic2 = "";

            if (dic.ContainsKey("MicPath2"))
            {
                mic2 = dic["MicPath2"];
            }

            String mic3 = "";

            if (dic.ContainsKey("MicPath3"))
            {
                mic3 = dic["MicPath3"];
            }

            // An empty second level means a two-level path, so MicPath3 is ignored. For example,
            // with MicPath1 "A" and no MicPath2, SuccessPath is true only for pathOne "A" with an
            // empty pathTwo, whatever pathThree is.
            if (mic2 == "")
            {
                if (pathOne == mic1 &&
                    pathTwo == mic2)
                {
                    settingAudioInfo.SuccessPath.Value = true;
                }
                else
                {
                    settingAudioInfo.SuccessPath.Value = false;
                }
            }
            else
            {
                if (pathOne == mic1 &&
                    pathTwo == mic2 &&
                    pathThree == mic3)
                {
                    settingAudioInfo.SuccessPath.Value = true;
                }
                else
                {
                    settingAudioInfo.SuccessPath.Value = false;
                }
            }

            // The name is updated only when the response carries it; otherwise the previous value
            // stays.
            if (dic.ContainsKey("MicName"))
            {
                settingAudioInfo.Name.Name.Value = dic["MicName"];
            }
        }

        private void SetData_MicSetting(Dictionary<String, String> dic, SettingListAudioInfo settingAudioInfo)
        {
            String isActive = null;

            if (dic.ContainsKey("MicActive"))
            {
                isActive = dic["MicActive"];
            }

            // Only the exact value "on" counts as active. A missing key or any other text gives
            // false.
            if (isActive == "on")
            {
                settingAudioInfo.IsActive.Value = true;
            }
            else
            {
                settingAudioInfo.IsActive.Value = false;
            }
        }

        /// <summary>
        /// Unlike the other handlers, a non-OK status here actively marks the row as failed.
        /// </summary>
        private void Responce_Network(HttpStatusCode statusCode, Dictionary<String, String> dic, String macAddress, SettingListAudioInfo settingAudioInfo)
        {
            if (statusCode == HttpStatusCode.OK)
            {
                SetData_Network(dic, macAddress, settingAudioInfo);
            }
            else
            {
                settingAudioInfo.SuccessMacAddress.Value = false;
            }

            // Runs for every status, so a failed request still counts the row down.
            DecCountRow(settingAudioInfo);
        }

        /// <summary>
        /// A non-OK status leaves SuccessPath and Name unchanged.
        /// </summary>
        private void Responce_MicInformation(HttpStatusCode statusCode, Dictionary<String, String> dic, String pathOne, String pathTwo, String pathThree, SettingListAudioInfo settingAudioInfo)
        {
            if (statusCode == HttpStatusCode.OK)
            {
                SetData_MicInformation(dic, pathOne, pathTwo, pathThree, settingAudioInfo);
            }

            DecCountRow(settingAudioInfo);
        }

        /// <summary>
        /// A non-OK status leaves IsActive unchanged.
        /// </summary>
        private void Responce_MicSetting(HttpStatusCode statusCode, Dictionary<String, String> dic, SettingListAudioInfo settingAudioInfo)
        {
            if (statusCode == HttpStatusCode.OK)
            {
                SetData_MicSetting(dic, settingAudioInfo);
            }

            DecCountRow(settingAudioInfo);
        }

        /// <summary>
        /// A non-OK status leaves the DSP fields unchanged.
        /// </summary>
        private void Responce_Ch1DspSetting(HttpStatusCode statusCode, Dictionary<String, String> dic, SettingListAudioInfo settingAudioInfo)
        {
            if (statusCode == HttpStatusCode.OK)
            {
                SetData_Ch1DspSetting(dic, settingAudioInfo);
            }

            DecCountRow(settingAudioInfo);
        }

        /// <summary>
        /// A non-OK status leaves gain and mute unchanged.
        /// </summary>
        private void Responce_Ch1OutputSetting(HttpStatusCode statusCode, Dictionary<String, String> dic, SettingListAudioInfo settingAudioInfo)
        {
            if (statusCode == HttpStatusCode.OK)
            {
                SetData_Ch1OutputSetting(dic, settingAudioInfo);
            }

            DecCountRow(settingAudioInfo);
        }

        /// <summary>
        /// Counts one response off the row and calls FinishRow when the row reaches zero. For
        /// example, a row set to 5 goes 5→4→3→2→1→0, and the fifth response triggers FinishRow.
        /// </summary>
        private void DecCountRow(SettingListAudioInfo settingAudioInfo)
        {
            Int32 countFinishRow;

            // The decrement and the read-back happen under one lock, so two responses cannot both
            // see the same value.
            lock (_lockCountFinishRow)
            {
                if (settingAudioInfo.CountFinishRow.Value > 0)
                {
                    settingAudioInfo.CountFinishRow.Value--;
                }
                else
                {
                    Type();
                }

                // The value is copied inside the lock, and FinishRow then runs outside it without
                // holding the row lock.
                countFinishRow = settingAudioInfo.CountFinishRow.Value;
            }

            // A counter that was already zero stays zero, so such a call also reaches FinishRow.
            if (countFinishRow == 0)
            {
                FinishRow(settingAudioInfo);
            }
        }

        /// <summary>
        /// Counts one finished row off _countFinishAll and runs FinishAll at zero. The counter
        /// never goes below zero, and a call made at zero runs FinishAll again.
        /// </summary>
        protected void DecCountAll()
        {
            Int32 countFinishAll;

            lock (_lockCountFinishAll)
            {
                if (_countFinishAll > 0)
                {
                    _countFinishAll--;
                }

                countFinishAll = _countFinishAll;
            }

            if (countFinishAll == 0)
            {
                FinishAll();
            }
        }
    }
}
