/*
 * Shared machinery for querying devices with named requests and writing the answers into
 * SettingListSystemInfo rows. A subclass allocates _cgiInq, calls InitInq for a slot and then the
 * TryInq_ methods it needs. Each TryInq_ method passes a callback that hands the status and
 * key/value pairs to its matching Responce_ handler. On OK the handler parses the values into the
 * row, and whatever the status it lowers the row's CountFinishRow. At zero, DecCountRow calls the
 * subclass's FinishRow; DecCountAll lowers _countFinishAll and calls FinishAll at zero. Subclasses
 * must therefore set both counters before sending requests.
 */
using System;
using System.Collections.Generic;
using System.Net;
using Norvilia.Services;

namespace Norvilia.Models
{
    public abstract class SettingSystemCgiInqComModel
    {
        /// <summary>
        /// Tells InitInq whether to create managers in polling mode; each subclass reports its kind
        /// through Type().
        /// </summary>
        public enum CgiInqType
        {
            KCgiInq_Init,
            KCgiInq_Polling
        };
        
        /// <summary>
        /// One value per request this class can send; KNum_InqType is the count, 7, and feeds
        /// KNumInqType.
        /// </summary>
        protected enum InqType
        {
            KInq_Network = 0,
            KInq_System,
            KInq_MicInformation,
            KInq_MicSetting,
            KInq_Ch1OutputSetting,
            KInq_TextApi,
            KInq_Main,
            KNum_InqType
        };
        
        /// <summary>
        /// The same list without text-api and main; KNum_PollingType is the count, 5.
        /// </summary>
        protected enum PollingType
        {
            KInq_Network = 0,
            KInq_System,
            KInq_MicInformation,
            KInq_MicSetting,
            KInq_Ch1OutputSetting,
            KNum_PollingType
        };

        /// <summary>
        /// Reported by each subclass; InitInq compares it with KCgiInq_Polling to choose polling
        /// mode.
        /// </summary>
        public abstract CgiInqType Type();

        /// <summary>
        /// Called by DecCountRow when a row's counter is read as zero; the subclass decides the
        /// row's final state.
        /// </summary>
        protected abstract void FinishRow(SettingListSystemInfo settingSystemInfo);
        /// <summary>
        /// Called by DecCountAll when the round counter is read as zero.
        /// </summary>
        protected abstract void FinishAll();

        protected readonly SettingListSystemModel _settingSystemModel;
        protected readonly CommonJsonModel        _jsonModel;
        protected readonly CommonPasswordModel    _commonCryptokeyModel;
        
        /// <summary>
        /// Number of rows still outstanding in the current round. In this class it is lowered only
        /// through DecCountAll, and it is guarded by _lockCountFinishAll, which subclasses also
        /// take when setting or reading it.
        /// </summary>
        protected              int                    _countFinishAll;
        protected readonly object                     _lockCountFinishAll = new object();
        
        protected const        int                    KNumInqType    = (int)InqType.KNum_InqType;
        protected const        int                    KNumPollingType = (int)PollingType.KNum_PollingType;
        /// <summary>
        /// Passed as the timeout to each AsCgiManagerInq that InitInq creates.
        /// </summary>
        protected const        int                    KTimeout       = 1000;
        /// <summary>
        /// Guards every row's CountFinishRow, which DecCountRow reads and lowers under it.
        /// </summary>
        protected readonly object                     _lockCountFinishRow = new object();
        /// <summary>
        /// One request manager per device slot; subclasses allocate the array, and InitInq fills
        /// null slots.
        /// </summary>
        protected              AsCgiManagerInq[]      _cgiInq;

        public SettingSystemCgiInqComModel(SettingListSystemModel settingSystemModel, CommonJsonModel jsonModel, CommonPasswordModel commonCryptokeyModel)
        {
            _settingSystemModel   = settingSystemModel;
            _jsonModel            = jsonModel;
            _commonCryptokeyModel = commonCryptokeyModel;
        }

        /// <summary>
        /// Creates a manager only for an empty slot, so an existing one keeps the address and
        /// credentials it was made with. cgiIdx must lie within the array the subclass allocated.
        /// </summary>
        protected void InitInq(int cgiIdx, string ipAddress, string user, string pass)
        {
            bool isPolling = false;
            if (this.Type() == CgiInqType.KCgiInq_Polling)
            {
                isPolling = true;
            }
            int timeout = KTimeout;
            
            if (_cgiInq[cgiIdx] == null)
            {
                _cgiInq[cgiIdx] = new AsCgiManagerInq(ipAddress, timeout, user, pass, isPolling);
            }
        }

        /// <summary>
        /// Each TryInq_ method sends one request named by its method string. An exception from Inq
        /// is dropped here, so the caller goes on to its next request.
        /// </summary>
        protected void TryInq_Network(int cgiIdx, string macAddress, SettingListSystemInfo settingSystemInfo)
        {
            string method = "network";
            try
            {
                _cgiInq[cgiIdx].Inq(method, (HttpStatusCode statusCode, Dictionary<string, string> dic) => 
                {
                    Responce_Network(statusCode, dic, macAddress, settingSystemInfo);
                });
            }
            catch(Exception)
            {
            }
        }

        protected void TryInq_System(int cgiIdx, SettingListSystemInfo settingSystemInfo)
        {
            string method = "system";
            try
            {
                _cgiInq[cgiIdx].Inq(method, (HttpStatusCode statusCode, Dictionary<string, string> dic) => 
                {
                    Responce_System(statusCode, dic, settingSystemInfo);
                });
            }
            catch(Exception)
            {
            }
        }
        
        protected void TryInq_MicInformation(int cgiIdx, string pathOne, string pathTwo, string pathThree, SettingListSystemInfo settingSystemInfo)
        {
            string method = "mic-information";
            try
            {
                _cgiInq[cgiIdx].Inq(method, (HttpStatusCode statusCode, Dictionary<string, string> dic) => 
                {
                    Responce_MicInformation(statusCode, dic, pathOne, pathTwo, pathThree, settingSystemInfo);
                });
            }
            catch(Exception)
            {
            }
        }

        protected void TryInq_MicSetting(int cgiIdx, SettingListSystemInfo settingSystemInfo)
        {
            string method = "mic-setting";
            try
            {
                _cgiInq[cgiIdx].Inq(method, (HttpStatusCode statusCode, Dictionary<string, string> dic) => 
                {
                    Responce_MicSetting(statusCode, dic, settingSystemInfo);
                });
            }
            catch(Exception)
            {
            }
        }
        
        protected void TryInq_Ch1OutputSetting(int cgiIdx, SettingListSystemInfo settingSystemInfo)
        {
            string method = "ch1-output-setting";
            try
            {
                _cgiInq[cgiIdx].Inq(method, (HttpStatusCode statusCode, Dictionary<string, string> dic) => 
                {
                    Responce_Ch1OutputSetting(statusCode, dic, settingSystemInfo);
                });
            }
            catch(Exception)
            {
            }
        }
        
        protected void TryInq_TextApi(int cgiIdx, SettingListSystemInfo settingSystemInfo)
        {
            string method = "text-api";
            try
            {
                _cgiInq[cgiIdx].Inq(method, (HttpStatusCode statusCode, Dictionary<string, string> dic) => 
                {
                    Responce_TextApi(statusCode, dic, settingSystemInfo);
                });
            }
            catch(Exception)
            {
            }
        }
        
        protected void TryInq_Main(int cgiIdx, SettingListSystemInfo settingSystemInfo)
        {
            string method = "main";
            try
            {
                _cgiInq[cgiIdx].Inq(method, (HttpStatusCode statusCode, Dictionary<string, string> dic) => 
                {
                    Responce_Main(statusCode, dic, settingSystemInfo);
                });
            }
            catch(Exception)
            {
            }
        }

        /// <summary>
        /// Colons in the device's MAC are turned into hyphens before the exact comparison with the
        /// configured value, e.g. "a:b" becomes "a-b". A missing key gives an empty string, which
        /// matches only an empty configured value.
        /// </summary>
        private void SetData_Network(Dictionary<string, string> dic, string macAddress, SettingListSystemInfo settingSystemInfo)
        {
            string curMacAddress = "";
            if (dic.ContainsKey("MacAddress"))
            {
                curMacAddress = dic["MacAddress"];
            }
            
            string modifyMacAddress = curMacAddress.Replace(":", "-");
            settingSystemInfo.MacAddress.Value = modifyMacAddress;

            if(macAddress == modifyMacAddress)
            {
                settingSystemInfo.SuccessMacAddress.Value = true;
            }
            else
            {
                settingSystemInfo.SuccessMacAddress.Value = false;
            }
        }

        /// <summary>
        /// The serial number is updated only when the key is present; otherwise the previous value
        /// stays.
        /// </summary>
        private void SetData_System(Dictionary<string, string> dic, SettingListSystemInfo settingSystemInfo)
        {
            if (dic.ContainsKey("Serial"))
            {
                settingSystemInfo.SerialNumber.Value = dic["Serial"];
            }
        }
        
        /// <summary>
        /// Uses the same path rule as the name list: with no second path reported, only paths one
        /// and two are compared. The names are overwritten only when their keys are present.
        /// </summary>
        private void SetData_MicInformation(Dictionary<string, string> dic, string pathOne, string pathTwo, string pathThree, SettingListSystemInfo settingSystemInfo)
        {
            string micPath1 = "";
            if (dic.ContainsKey("MicPath1"))
            {
                micPath1 = dic["MicPath1"];
            }
            string micPath2 = "";
            if(dic.ContainsKey("MicPath2"))
            {
                micPath2 = dic["MicPath2"];
            }
            string micPath3 = "";
            if(dic.ContainsKey("MicPath3"))
            {
                micPath3 = dic["MicPath3"];
            }

            if (micPath2 == "")
            {
                if( pathOne   == micPath1 && 
                    pathTwo   == micPath2)
                {
                    settingSystemInfo.SuccessPath.Value = true;
                }
                else
                {
                    settingSystemInfo.SuccessPath.Value = false;
                }
            }
            else
            {
                if( pathOne   == micPath1 && 
                    pathTwo   == micPath2 && 
                    pathThree == micPath3)
                {
                    settingSystemInfo.SuccessPath.Value = true;
                }
                else
                {
                    settingSystemInfo.SuccessPath.Value = false;
                }
            }
            
            if (dic.ContainsKey("MicName"))
            {
                settingSystemInfo.Name.Name.Value = dic["MicName"];
            }
            if (dic.ContainsKey("AudioDeviceName"))
            {
                settingSystemInfo.AudioDevName.Value = dic["AudioDeviceName"];
            }
        }
        
        /// <summary>
        /// Only the exact value "on" sets IsActive; any other value or a missing key clears it.
        /// </summary>
        private void SetData_MicSetting(Dictionary<string, string> dic, SettingListSystemInfo settingSystemInfo)
        {
            string micActive = null;
            if(dic.ContainsKey("MicActive"))
            {
                micActive = dic["MicActive"];
            }
            if (micActive == "on")
            {
                settingSystemInfo.IsActive.Value = true;
            }
            else
            {
                settingSystemInfo.IsActive.Value = false;
            }
        }
        
        /// <summary>
        /// Only "on" sets MuteForCgi; anything else, including a missing key, clears it.
        /// </summary>
        private void SetData_Ch1OutputSetting(Dictionary<string, string> dic, SettingListSystemInfo settingSystemInfo)
        {
            string ch1MicMute = null;
            if (dic.ContainsKey("Ch1MicMute"))
            {
                ch1MicMute = dic["Ch1MicMute"];
            }
            if (ch1MicMute == "on")
            {
                settingSystemInfo.MuteForCgi.Value = true;
            }
            else
            {
                settingSystemInfo.MuteForCgi.Value = false;
            }
        }

        /// <summary>
        /// ApiControl becomes 1 only for "on" and 0 otherwise, including when the key is missing.
        /// </summary>
        private void SetData_TextApi(Dictionary<string, string> dic, SettingListSystemInfo settingSystemInfo)
        {
            string textApiEnable = null;
            if (dic.ContainsKey("TextApiEnable"))
            {
                textApiEnable = dic["TextApiEnable"];
            }
            if (textApiEnable == "on")
            {
                settingSystemInfo.ApiControl.Value = 1;
            }
            else
            {
                settingSystemInfo.ApiControl.Value = 0;
            }
        }

        /// <summary>
        /// Schedule is 0 when the reboot timer is off, the hour is missing or not an integer, or it
        /// lies outside 0 to 23. Otherwise it is the hour plus one: "on" with "5" gives 6, and "on"
        /// with "24" gives 0. Both branches store the same computed value.
        /// </summary>
        private void SetData_Main(Dictionary<string, string> dic, SettingListSystemInfo settingSystemInfo)
        {
            string rebootTimerEnable = "off";
            if (dic.ContainsKey("RebootTimerEnable"))
            {
                rebootTimerEnable = dic["RebootTimerEnable"];
            }
            string rebootTimer       = "0";
            if (dic.ContainsKey("RebootTimer"))
            {
                rebootTimer = dic["RebootTimer"];
            }

            int curSchedule = 0;
            int tmp;
            if (rebootTimerEnable == "on")
            {
                if (int.TryParse(rebootTimer, out tmp))
                {
                    if (0 <= tmp && tmp <= 23)
                    {
                        curSchedule = tmp + 1;
                    }
                }

                settingSystemInfo.Schedule.Value = curSchedule;
            }
            else
            {
                settingSystemInfo.Schedule.Value = curSchedule;
            }
        }

        /// <summary>
        /// On a non-OK status only the network handler marks its check as failed; the other
        /// handlers leave the row's fields as they were. Every handler lowers the row counter
        /// whatever the status, so a failed request still counts toward finishing the row.
        /// </summary>
        private void Responce_Network(HttpStatusCode statusCode, Dictionary<string, string> dic, string macAddress, SettingListSystemInfo settingSystemInfo)
        {
            if (statusCode == HttpStatusCode.OK)
            {
                this.SetData_Network(dic, macAddress, settingSystemInfo);
            }
            else
            {
                settingSystemInfo.SuccessMacAddress.Value = false;
            }
            DecCountRow(settingSystemInfo);
        }

        private void Responce_System(HttpStatusCode statusCode, Dictionary<string, string> dic, SettingListSystemInfo settingSystemInfo)
        {
            if (statusCode == HttpStatusCode.OK)
            {
                this.SetData_System(dic, settingSystemInfo);
            }
            DecCountRow(settingSystemInfo);
        }

        private void Responce_MicInformation(HttpStatusCode statusCode, Dictionary<string, string> dic, string pathOne, string pathTwo, string pathThree, SettingListSystemInfo settingSystemInfo)
        {
            if (statusCode == HttpStatusCode.OK)
            {
                this.SetData_MicInformation(dic, pathOne, pathTwo, pathThree, settingSystemInfo);
            }
            DecCountRow(settingSystemInfo);
        }

        private void Responce_MicSetting(HttpStatusCode statusCode, Dictionary<string, string> dic, SettingListSystemInfo settingSystemInfo)
        {
            if (statusCode == HttpStatusCode.OK)
            {
                this.SetData_MicSetting(dic, settingSystemInfo);
            }
            DecCountRow(settingSystemInfo);
        }
        
        private void Responce_Ch1OutputSetting(HttpStatusCode statusCode, Dictionary<string, string> dic, SettingListSystemInfo settingSystemInfo)
        {
            if (statusCode == HttpStatusCode.OK)
            {
                this.SetData_Ch1OutputSetting(dic, settingSystemInfo);
            }
            DecCountRow(settingSystemInfo);
        }
        
        private void Responce_TextApi(HttpStatusCode statusCode, Dictionary<string, string> dic, SettingListSystemInfo settingSystemInfo)
        {
            if (statusCode == HttpStatusCode.OK)
            {
                this.SetData_TextApi(dic, settingSystemInfo);
            }
            DecCountRow(settingSystemInfo);
        }

        private void Responce_Main(HttpStatusCode statusCode, Dictionary<string, string> dic, SettingListSystemInfo settingSystemInfo)
        {
            if (statusCode == HttpStatusCode.OK)
            {
                this.SetData_Main(dic, settingSystemInfo);
            }
            DecCountRow(settingSystemInfo);
        }

        /// <summary>
        /// Decrements under the row lock without going below zero and reads the new value inside
        /// the same lock. FinishRow is called outside the lock once that value is 0; e.g. a row set
        /// to 4 reaches FinishRow on its fourth response.
        /// </summary>
        private void DecCountRow(SettingListSystemInfo settingSystemInfo)
        {
            int num;
            
            lock(_lockCountFinishRow)
            {
                if (settingSystemInfo.CountFinishRow.Value > 0)
                {
                    settingSystemInfo.CountFinishRow.Value--;
                }
                else
                {
                    Type();
                }

                num = settingSystemInfo.CountFinishRow.Value;
            }

            if (num == 0)
            {
                this.FinishRow(settingSystemInfo);
            }
        }

        /// <summary>
        /// Same pattern for the round: the decrement and read happen under _lockCountFinishAll, and
        /// FinishAll is called after the lock is released when the count is 0.
        /// </summary>
        protected void DecCountAll()
        {
            int num;
            
            lock(_lockCountFinishAll)
            {
                if (_countFinishAll > 0)
                {
                    _countFinishAll--;
                }
                
                num = _countFinishAll;
            }

            if (num == 0)
            {
                this.FinishAll();
            }
        }
    }
}
