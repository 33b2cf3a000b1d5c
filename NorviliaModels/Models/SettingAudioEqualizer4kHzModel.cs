/*
 * Sends a single Ch1Equalizer4kHz value to a device over CGI. Each call builds a fresh set manager
 * with retry off and ignores the returned status.
 */
using Norvilia.Services;
using System;
using System.Net;

namespace Norvilia.Models
{
    public class SettingAudioEqualizer4kHzModel
    {
        private const Int32 KTimeout = 1000;

        private AsCgiManagerSet _cgiSet = null;

        /// <summary>
        /// InitSet must run first because TrySet uses the _cgiSet it creates. Each call replaces
        /// the previous manager.
        /// </summary>
        public void SetEqualizer(String ipAddress, String username, String password, Int32 gain)
        {
            InitSet(ipAddress, username, password);

            TrySet(gain);
        }

        private void InitSet(String ipAddress, String user, String pass)
        {
            Int32 timeout = KTimeout;
            _cgiSet = new AsCgiManagerSet(ipAddress, timeout, user, pass, false);
        }

        private void TrySet(Int32 gain)
        {
            // The gain is sent as its decimal text, so -3 becomes "-3".
            String value = gain.ToString();
            String name = "Ch1Equalizer4kHz";
            _cgiSet.Set(name, value, (statusCode) => {

                Responce(statusCode);

            });
        }

        /// <summary>
        /// The status code is received but not acted on.
        /// </summary>
        private void Responce(HttpStatusCode statusCode)
        {
        }
    }
}
