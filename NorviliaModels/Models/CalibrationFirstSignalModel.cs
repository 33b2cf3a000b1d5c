/*
 * Sends a single on or off request for a device's channel 1 calibration test signal, then invokes
 * the caller's callback when the response arrives, whatever its status.
 */
using Norvilia.Services;
using System;
using System.Net;

namespace Norvilia.Models
{
    public class CalibrationFirstSignalModel
    {
        public void TestSignal(string ipAddress, string username, string password, bool beep, Action callback)
        {
            InitSet(ipAddress, username, password);
            TrySet(beep, callback);
        }

        private void InitSet(string ipAddress, string user, string pass)
        {
            int timeout = KTimeout;
            // A new client is created on every call, with polling disabled, so each call talks to
            // the device whose address and credentials it was given.
            _cgiSet = new AsCgiManagerSet(ipAddress, timeout, user, pass, false);
        }

        private void TrySet(bool beep, Action callback)
        {
            string body = "off";
            if (beep)
            {
                body = "on";
            }

            string requestUrl = "Ch1CalibrationTestSignal";
            _cgiSet.Set(requestUrl, body, (HttpStatusCode statusCode) =>
            {
                Responce(statusCode);
                callback();
            });
        }

        private void Responce(HttpStatusCode statusCode)
        {
        }

        private const int KTimeout = 1000;

        private AsCgiManagerSet _cgiSet;
    }
}
