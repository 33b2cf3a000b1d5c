/*
 * Provides two single-request helpers for one device's mic gain. MonitorInqGainMuteModel sends the
 * ch1-output-setting query and stores gain and mute into a row, and MonitorSetGainModel sends a
 * new Ch1MicGain value. Each call builds a new non-polling manager from the given address and
 * credentials, replacing the one from the previous call. Neither class touches the row counters,
 * so no FinishRow follows these requests.
 */
using Reactive.Bindings;
using System;
using System.Collections.Generic;
using System.Net;
using Norvilia.Services;

namespace Norvilia.Models
{
    public class MonitorInqGainMuteModel
    {
        protected const int KTimeout = 1 * 1000;

        // InitInqとPollingInqはそれぞれ別に管理しないと、Cgi処理を重複して実施してしまう問題点がある
        protected AsCgiManagerInq _cgiInq;



        public void InqGain(string ipAddress, string username, string password, MonitorInfo monitorInfo)
        {
            InitInq(ipAddress, username, password);
            TryInq(monitorInfo);
        }

        private void InitInq(string ipAddress, string user, string pass)
        {
            bool isPolling = false;
            
            var timeout = KTimeout;
            // The manager is replaced on every call, whereas the base InitInq keeps an existing
            // one.
            _cgiInq = new AsCgiManagerInq(ipAddress, timeout, user, pass, isPolling);
        }

        protected void TryInq(MonitorInfo monitorInfo)
        {
            string strApi = "ch1-output-setting";

            // CGIエラーが発生する可能性がある（デバイス側からコネクションで閉じられる場合、ConnectionがNullを返すことから）
            // Exceptionを安易に全部補足するのはよくないのではないかと考えるが、今回の修正では曖昧にしておく
            try
            {
                _cgiInq.Inq(strApi, (HttpStatusCode statusCode, Dictionary<string, string> dic) => { Responce(statusCode, dic, monitorInfo); });
            }
            catch (Exception)
            {
            }
        }

        // -----------------------------------
        // 以下はHTTP Responce
        // -----------------------------------

        void Responce(HttpStatusCode statusCode, Dictionary<string, string> dic, MonitorInfo monitorInfo)
        {
            // A non-OK status leaves MicGain, MuteForCgi and Mute unchanged.
            if (statusCode == HttpStatusCode.OK) SetData(dic, monitorInfo);
        }
        private void SetData(Dictionary<string, string> dic, MonitorInfo monitorInfo)
        {
            var micGain = string.Empty;
            if (dic.ContainsKey("Ch1MicGain")) micGain = dic["Ch1MicGain"];

            int gain;
            // A missing or unparsable gain leaves the previous MicGain unchanged.
            if (int.TryParse(micGain, out gain)) monitorInfo.MicGain.Value = gain;


            var micMute = string.Empty;
            if (dic.ContainsKey("Ch1MicMute")) micMute = dic["Ch1MicMute"];

            if (micMute == "on") monitorInfo.MuteForCgi.Value = true;
            else monitorInfo.MuteForCgi.Value = false;

            // Mute is copied straight from the device's mute state, with only the exact "on"
            // counting as muted.
            monitorInfo.Mute.Value = monitorInfo.MuteForCgi.Value;
        }
    }

    public class MonitorSetGainModel
    {
        private const int KTimeout = 1 * 1000;

        // InitInqとPollingInqはそれぞれ別に管理しないと、Cgi処理を重複して実施してしまう問題点がある
        private AsCgiManagerSet _cgiSet;

        public void SetGain(string ipAddress, string username, string password, int gain)
        {
            InitSet(ipAddress, username, password);
            TrySet(gain);
        }

        private void InitSet(string ipAddress, string user, string pass)
        {
            bool isPolling = false;

            var timeout = KTimeout;
            _cgiSet = new AsCgiManagerSet(ipAddress, timeout, user, pass, isPolling);
        }

        private void TrySet(int gain)
        {
            // The gain is sent as decimal text, so 12 becomes "12".
            string strValue = gain.ToString();
            string strApi = "Ch1MicGain";

            // CGIエラーが発生する可能性がある（デバイス側からコネクションで閉じられる場合、ConnectionがNullを返すことから）
            _cgiSet.Set(strApi, strValue, (HttpStatusCode statusCode) => { Responce(statusCode); });
        }

        // -----------------------------------
        // 以下はHTTP Responce
        // -----------------------------------

        private void Responce(HttpStatusCode statusCode)
        {
        }
    }
}
