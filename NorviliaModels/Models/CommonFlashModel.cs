/*
 * Sends the "StatusLedFlash" setting with value "on" through an AsCgiManagerSet built from the
 * given address and credentials and a timeout of 1000.
 */
using System.Net;
using Norvilia.Services;

namespace Norvilia.Models
{
    public class CommonFlashModel
    {
        const int KTimeout = 1000;

        AsCgiManagerSet _cgiSet;

        public void Flashing(string ipAddress, string username, string password)
        {
            // InitSet must run first, because it replaces _cgiSet on every call and TrySet uses
            // that new instance.
            InitSet(ipAddress, username, password);
            TrySet();
        }
        
        void InitSet(string ipAddress, string user, string pass)
        {
            int timeout = KTimeout;
            _cgiSet = new AsCgiManagerSet(ipAddress, timeout, user, pass, false);
        }

        void TrySet()
        {
            string com = "StatusLedFlash";
            _cgiSet.Set(com, "on", (statusCode) =>
            {
                Responce(statusCode);

            });
        }

        void Responce(HttpStatusCode statusCode)
        {
        }
    }
}
