/*
 * Sends two settings to one device, Ch1CalibrationMode off and Ch1MicMute on, and blocks the
 * caller until both responses have arrived. Exec resets the finish flag and the pending count
 * before sending, then checks _isFinish every 100 ms. Each response callback decrements the count
 * under its lock, and the call that brings it to zero sets _isFinish through FinishRow. Response
 * status codes are not examined, so a failed set counts as finished just like a successful one.
 */
using Norvilia.Services;
using System.Net;
using System.Threading;

namespace Norvilia.Models
{
    public class CalibrationExecSeqEndModel
    {
        //
        // Public functions.
        //
        public CalibrationExecSeqEndModel(CalibrationExecSeqModel parent)
        {
            _parent = parent;
        }

        /// <summary>
        /// Returns only after FinishRow has set _isFinish, checking it every 100 ms on the calling
        /// thread.
        /// </summary>
        public void Exec(string ipAddress, string user, string pass, CalibrationListFirstInfo calibrationFirstInfo)
        {
            lock (_lockIsFinish)
            {
                _isFinish = false;
            }
            lock (_lockCountFinishRow)
            {
                // Set to 2 before either request is sent, so the first callback to arrive takes it
                // to 1 and the second to 0.
                _countFinishRow = (int)SetType.KNum_SetType;
            }

            ExecMain(ipAddress, user, pass, calibrationFirstInfo);

            while (true)
            {
                bool isFinish;
                lock (_lockIsFinish)
                {
                    isFinish = _isFinish;
                }
                if (isFinish == true)
                {
                    break;
                }
                Thread.Sleep(100);
            }
        }
        //
        // Private type.
        //
        private enum SetType : int
        {
            KSet_Ch1CalibrationMode,
            KSet_Ch1MicMute,

            KNum_SetType
        }
        //
        // Private functions.
        //
        private void ExecMain(string ipAddress, string user, string pass, CalibrationListFirstInfo calibrationFirstInfo)
        {
            InitSet(ipAddress, user, pass);

            TrySet(calibrationFirstInfo);
        }
        private void InitSet(string ipAddress, string user, string pass)
        {
            int timeout = KTimeout;

            // A new manager is created on each call, bound to this device's address and
            // credentials; the last argument is false.
            _cgiSet = new AsCgiManagerSet(ipAddress, timeout, user, pass, false);
        }
        private void TrySet(CalibrationListFirstInfo calibrationFirstInfo)
        {
            TrySet_CalMode(calibrationFirstInfo);

            TrySet_Mute(calibrationFirstInfo);
        }
        private void TrySet_CalMode(CalibrationListFirstInfo calibrationFirstInfo)
        {
            var type = "Ch1CalibrationMode";

            _cgiSet.Set(type, "off",
                delegate (HttpStatusCode statusCode)
                {
                    ResponceSet_CalMode(statusCode, calibrationFirstInfo);
                });
        }
        /// <summary>
        /// The status code is not examined; the response only counts toward finishing.
        /// </summary>
        private void ResponceSet_CalMode(HttpStatusCode statusCode, CalibrationListFirstInfo calibrationFirstInfo)
        {
            DecCountRow(calibrationFirstInfo);
        }
        private void TrySet_Mute(CalibrationListFirstInfo calibrationFirstInfo)
        {
            var type = "Ch1MicMute";

            _cgiSet.Set(type, "on",
                delegate (HttpStatusCode statusCode)
                {
                    ResponceSet_Mute(statusCode, calibrationFirstInfo);
                });
        }
        private void ResponceSet_Mute(HttpStatusCode statusCode, CalibrationListFirstInfo calibrationFirstInfo)
        {
            DecCountRow(calibrationFirstInfo);
        }

        //
        // Private variables.
        //
        private int _countFinishRow = 0;
        private bool _isFinish = false;

        //
        // Private variables.
        //
        private const int KTimeout = 1000;
        private AsCgiManagerSet _cgiSet;

        //
        // Private const variables.
        //
        private const int KNumSetType = (int)SetType.KNum_SetType;

        //
        // Private variables.
        //
        private readonly CalibrationExecSeqModel _parent;

        //
        // Private functions.
        //
        private void DecCountRow(CalibrationListFirstInfo calibrationFirstInfo)
        {
            // The decrement stops at zero; the value read under the lock decides whether FinishRow
            // runs, which happens outside the lock.
            int num;
            lock (_lockCountFinishRow)
            {
                if (_countFinishRow > 0)
                {
                    _countFinishRow--;
                }
                num = _countFinishRow;
            }
            if (num == 0)
            {
                FinishRow(calibrationFirstInfo);
            }
        }
        /// <summary>
        /// Setting _isFinish releases the wait loop in Exec.
        /// </summary>
        private void FinishRow(CalibrationListFirstInfo calibrationFirstInfo)
        {
            lock (_lockIsFinish)
            {
                _isFinish = true;
            }
        }

        //
        // Private variables.
        //
        private readonly object _lockCountFinishRow = new object();
        /// <summary>
        /// Guards _isFinish, written by the callback thread and read by the thread waiting in Exec.
        /// </summary>
        private readonly object _lockIsFinish = new object();
    }
}
