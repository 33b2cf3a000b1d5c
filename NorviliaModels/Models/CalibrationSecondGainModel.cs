/*
 * Sends one "Ch1MicGain" set request to a device, with the gain as a decimal string and a 1000 ms
 * timeout; the response status is received but nothing is done with it.
 */
using Norvilia.Services;
using System.Net;

namespace Norvilia.Models
{
    public class CalibrationSecondGainModel
    {
        // タイムアウト [msec]
        private const int KTimeout = 1000;

        /// <summary>
        /// Replaced on every SetGain call, so only the most recent request object is held.
        /// </summary>
        private AsCgiManagerSet _cgiSet;

        public void SetGain(string ipAddress, string username, string password, int gain)
        {
            InitSet(ipAddress, username, password);
            TrySet(gain);
        }

        private void InitSet(string ipAddress, string user, string pass)
        {
            var timeout = KTimeout;

            _cgiSet = new AsCgiManagerSet(ipAddress, timeout, user, pass, false);
        }

        private void TrySet(int gain)
        {
            var gainStr = gain.ToString();

            var key = "Ch1MicGain";

            _cgiSet.Set(key, gainStr, (HttpStatusCode statusCode) =>
            {
                Responce(statusCode);
            });
        }

        private void Responce(HttpStatusCode statusCode)
        {
        }
    }
}
