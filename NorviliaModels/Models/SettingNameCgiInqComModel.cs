/*
 * Shared inquiry steps for the name settings list. Subclasses call InitInq once per row to create
 * its connection, then call the TryInq_ methods, each of which registers a response callback. Each
 * callback stores what the device returned in the row and counts down the row's CountFinishRow.
 * When that count reaches zero the subclass's FinishRow runs; in the shown subclass it calls
 * DecCountAll, and the last row to finish triggers FinishAll. Two locks keep the per-row and
 * overall counters consistent when several callbacks decrement them.
 */
using System;
using System.Collections.Generic;
using System.Net;

using Norvilia.Services;

namespace Norvilia.Models
{
    public abstract class SettingNameCgiInqComModel
    {
        /// <summary>
        /// Subclasses report which kind they are. InitInq passes true for the polling flag only for
        /// KCgiInq_Polling.
        /// </summary>
        public enum CgiInqType
        {
            KCgiInq_Init,
            KCgiInq_Polling,
        };
        abstract public CgiInqType Type();

        /// <summary>
        /// Four inquiry kinds. The trailing KNum_InqType member makes KNumInqType equal 4, the
        /// starting value of each row's countdown.
        /// </summary>
        protected enum InqType
        {
            KInq_Network,
            KInq_MicInformation,
            KInq_MicSetting,
            KInq_Ch1OutputSetting,
            KNum_InqType,
        }
        protected const int KNumInqType = (int)InqType.KNum_InqType;

        /// <summary>
        /// Holds the same four kinds as InqType, which makes KNumPollingType equal 4.
        /// </summary>
        protected enum PollingType
        {
            KInq_Network,
            KInq_MicInformation,
            KInq_MicSetting,
            KInq_Ch1OutputSetting,
            KNum_PollingType,
        }
        protected const int KNumPollingType = (int)PollingType.KNum_PollingType;

        protected readonly SettingListNameModel _settingNameModel;
        protected readonly CommonJsonModel _jsonModel;
        protected readonly CommonPasswordModel _commonCryptokeyModel;

        /// <summary>
        /// Timeout value given to every connection that InitInq creates.
        /// </summary>
        protected const int KTimeout = 1000;

        /// <summary>
        /// One connection per row, indexed by the row's position among the matching config entries;
        /// subclasses size the array.
        /// </summary>
        protected AsCgiManagerInq[] _cgiInq;
        protected readonly object _lockCountFinishAll = new object();
        /// <summary>
        /// Number of rows still outstanding in the current round. When DecCountAll brings it to 0,
        /// FinishAll runs.
        /// </summary>
        protected int _countFinishAll;
        /// <summary>
        /// Single lock shared by every row's CountFinishRow.
        /// </summary>
        protected readonly object _lockCountFinishRow = new object();

        public SettingNameCgiInqComModel(SettingListNameModel settingNameModel, CommonJsonModel jsonModel, CommonPasswordModel commonCryptokeyModel)
        {
            _settingNameModel = settingNameModel;
            _jsonModel = jsonModel;
            _commonCryptokeyModel = commonCryptokeyModel;
        }

        protected void InitInq(int cgiIdx, string ipAddress, string user, string pass)
        {
            bool isPolling = false;
            if (Type() == CgiInqType.KCgiInq_Polling)
            {
                isPolling = true;
            }
            int timeout = KTimeout;

            // A connection already in the slot is kept, so a later call with a different ip, user
            // or password changes nothing for that index.
            if (_cgiInq[cgiIdx] == null)
            {
                _cgiInq[cgiIdx] = new AsCgiManagerInq(ipAddress, timeout, user, pass, isPolling);
            }
        }

        protected void TryInq_Network(int cgiIdx, string macAddress, SettingListNameInfo settingNameInfo)
        {
            string cgi = "network";
            // Exceptions from starting the inquiry are swallowed, so the row's remaining inquiries
            // are still issued.
            try
            {
                _cgiInq[cgiIdx].Inq(cgi, (statusCode, dic) => { Responce_Network(statusCode, dic, macAddress, settingNameInfo); });
            }
            catch (Exception)
            {
            }
        }

        protected void TryInq_MicInformation(int cgiIdx, string pathOne, string pathTwo, string pathThree, SettingListNameInfo settingNameInfo)
        {
            string cgi = "mic-information";
            try
            {
                _cgiInq[cgiIdx].Inq(cgi, (statusCode, dic) => { Responce_MicInformation(statusCode, dic, pathOne, pathTwo, pathThree, settingNameInfo); });
            }
            catch (Exception)
            {
            }
        }

        protected void TryInq_MicSetting(int cgiIdx, SettingListNameInfo settingNameInfo)
        {
            string cgi = "mic-setting";
            try
            {
                _cgiInq[cgiIdx].Inq(cgi, (statusCode, dic) => { Responce_MicSetting(statusCode, dic, settingNameInfo); });
            }
            catch (Exception)
            {
            }
        }

        protected void TryInq_Ch1OutputSetting(int cgiIdx, SettingListNameInfo settingNameInfo)
        {
            string cgi = "ch1-output-setting";
            try
            {
                _cgiInq[cgiIdx].Inq(cgi, (statusCode, dic) => { Responce_Ch1OutputSetting(statusCode, dic, settingNameInfo); });
            }
            catch (Exception)
            {
            }
        }

        private void SetData_Network(Dictionary<string, string> dic, string macAddress, SettingListNameInfo settingNameInfo)
        {
            string macAddrWithSep = null;
            if (dic.ContainsKey("MacAddress"))
            {
                macAddrWithSep = dic["MacAddress"];
            }

            // The device reports the MAC with colons while the config stores it with hyphens. For
            // example, "00:11:22:AA:BB:CC" becomes "00-11-22-AA-BB-CC" and must then equal the
            // config value exactly, including case. A missing key counts as a mismatch.
            if (macAddrWithSep != null && macAddress == macAddrWithSep.Replace(":", "-"))
            {
                settingNameInfo.SuccessMacAddress.Value = true;
            }
            else
            {
                settingNameInfo.SuccessMacAddress.Value = false;
            }
        }

        protected abstract void SetData_MicInformation(Dictionary<string, string> dic, string pathOne, string pathTwo, string pathThree, SettingListNameInfo settingNameInfo);

        private void SetData_MicSetting(Dictionary<string, string> dic, SettingListNameInfo settingNameInfo)
        {
            string micActive = null;
            if (dic.ContainsKey("MicActive"))
            {
                micActive = dic["MicActive"];
            }

            // Only "on" marks the mic active; a missing key or any other value marks it inactive.
            if (micActive == "on")
            {
                settingNameInfo.IsActive.Value = true;
            }
            else
            {
                settingNameInfo.IsActive.Value = false;
            }
        }

        private void SetData_Ch1OutputSetting(Dictionary<string, string> dic, SettingListNameInfo settingNameInfo)
        {
            string Ch1MicMute = null;
            if (dic.ContainsKey("Ch1MicMute"))
            {
                Ch1MicMute = dic["Ch1MicMute"];
            }
            if (Ch1MicMute == "on")
            {
                settingNameInfo.MuteForCgi.Value = true;
            }
            else
            {
                settingNameInfo.MuteForCgi.Value = false;
            }
        }

        private void Responce_Network(HttpStatusCode statusCode, Dictionary<string, string> dic, string macAddress, SettingListNameInfo settingNameInfo)
        {
            // A non-OK status counts as a MAC failure, which leads to the D signal. The countdown
            // step happens in both cases.
            if (statusCode == HttpStatusCode.OK)
            {
                // Data
                SetData_Network(dic, macAddress, settingNameInfo);
            }
            else
            {
                // Error
                settingNameInfo.SuccessMacAddress.Value = false;
            }
            DecCountRow(settingNameInfo);
        }

        private void Responce_MicInformation(HttpStatusCode statusCode, Dictionary<string, string> dic, string pathOne, string pathTwo, string pathThree, SettingListNameInfo settingNameInfo)
        {
            // On a non-OK status the row's path fields keep their earlier values.
            if (statusCode == HttpStatusCode.OK)
            {
                // Data
                SetData_MicInformation(dic, pathOne, pathTwo, pathThree, settingNameInfo);
            }
            DecCountRow(settingNameInfo);
        }

        private void Responce_MicSetting(HttpStatusCode statusCode, Dictionary<string, string> dic, SettingListNameInfo settingNameInfo)
        {
            if (statusCode == HttpStatusCode.OK)
            {
                // Data
                SetData_MicSetting(dic, settingNameInfo);
            }
            DecCountRow(settingNameInfo);
        }

        private void Responce_Ch1OutputSetting(HttpStatusCode statusCode, Dictionary<string, string> dic, SettingListNameInfo settingNameInfo)
        {
            if (statusCode == HttpStatusCode.OK)
            {
                // Data
                SetData_Ch1OutputSetting(dic, settingNameInfo);
            }
            DecCountRow(settingNameInfo);
        }

        private void DecCountRow(SettingListNameInfo settingNameInfo)
        {
            int countFinishRow;

            lock (_lockCountFinishRow)
            {
                // The decrement and the read happen under one lock, so two responses finishing
                // together see different values. With 4 outstanding, the fourth response reads 0
                // and finishes the row. FinishRow itself is called outside the lock.
                if (settingNameInfo.CountFinishRow.Value > 0)
                {
                    settingNameInfo.CountFinishRow.Value--;
                }
                countFinishRow = settingNameInfo.CountFinishRow.Value;
            }

            if (countFinishRow == 0)
            {
                FinishRow(settingNameInfo);
            }
        }

        abstract protected void FinishRow(SettingListNameInfo settingNameInfo);

        protected void DecCountAll()
        {
            int countFinishAll;

            // Same pattern for the overall count: the row that brings it to 0 triggers FinishAll,
            // which is called outside the lock.
            lock (_lockCountFinishAll)
            {
                if (_countFinishAll > 0)
                {
                    --_countFinishAll;
                }
                countFinishAll = _countFinishAll;
            }

            if (countFinishAll == 0)
            {
                FinishAll();
            }
        }

        protected abstract void FinishAll();
    }
}
