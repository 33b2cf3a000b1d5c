/*
 * Sends one set request with command System and value reboot to the device at the given address,
 * using the given credentials. Each call builds a new set manager, replacing the previous one.
 */
using Norvilia.Services;
using System.Net;

namespace Norvilia.Models
{
    public class SettingSystemRebootModel
    {
        /// <summary>
        /// Passed to the set manager as its timeout.
        /// </summary>
        private const int KTimeout = 1000;

        private AsCgiManagerSet _cgiSet;

        public void Rebooting(string ipAddress, string username, string password)
        {
            InitSet(
                ipAddress,
                username,
                password
            );

            TrySet();
        }

        private void InitSet(string ipAddress, string user, string pass)
        {
            var timeout = KTimeout;

            _cgiSet = new AsCgiManagerSet(
                ipAddress,
                timeout,
                user,
                pass,
                false
            );
        }

        private void TrySet()
        {
            var command = "System";
            _cgiSet.Set(
                command,
                "reboot",
                (statusCode)=>
                {
                    Responce(statusCode);
                }
            );
        }

        /// <summary>
        /// The status code is received but discarded, so callers get no result from Rebooting.
        /// </summary>
        private void Responce(HttpStatusCode statusCode)
        {
            // Nothing.
        }
    }
}
