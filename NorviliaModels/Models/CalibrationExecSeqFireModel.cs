/*
 * Sends Ch1CalibrationStart on to one device, blocks until the response arrives, and reports
 * success through the parent's IsSuccessSeqFire under the parent's lock. Exec clears the parent
 * flag, the finish flag and the success flag and sets the pending count to 1, then sends the
 * request and checks the finish flag every 100 ms. The response callback records success on OK, or
 * writes a timeout or error status and Failed to the row, then decrements the count. At zero,
 * FinishRow copies success into the parent and then releases the wait.
 */
using Norvilia.Services;
using System.Net;
using System.Threading;

namespace Norvilia.Models
{
    public class CalibrationExecSeqFireModel
    {
        //
        // Public functions.
        //
        public CalibrationExecSeqFireModel(CalibrationExecSeqModel parent)
        {
            _parent = parent;
        }

        public void Exec(string ipAddress, string user, string pass, CalibrationListFirstInfo calibrationFirstInfo)
        {
            // Cleared under the parent's lock before sending, so the parent flag ends true only if
            // this run's response is OK.
            lock (_parent.LockIsSuccessSeqFire)
            {
                _parent.IsSuccessSeqFire = false;
            }
            lock (_lockIsFinish)
            {
                _isFinish = false;
            }
            lock (_lockSuccessCalStart)
            {
                _successCalStart = false;
            }
            lock (_lockCountFinishRow)
            {
                // One setting is sent, so a single response finishes the row.
                _countFinishRow = (int)SetType.KNum_SetType;
            }

            // Exec returns only after FinishRow has set _isFinish.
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
            KSet_Ch1CalibrationStart,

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

            _cgiSet = new AsCgiManagerSet(ipAddress, timeout, user, pass, false);
        }
        private void TrySet(CalibrationListFirstInfo calibrationFirstInfo)
        {
            var type = "Ch1CalibrationStart";

            _cgiSet.Set(type, "on",
                delegate (HttpStatusCode statusCode)
                {
                    ResponceSet(statusCode, calibrationFirstInfo);
                });
        }
        /// <summary>
        /// OK only records success; any other status leaves _successCalStart false, reports a
        /// timeout apart from other errors and marks the row Failed, and both paths go on to
        /// DecCountRow.
        /// </summary>
        private void ResponceSet(HttpStatusCode statusCode, CalibrationListFirstInfo calibrationFirstInfo)
        {
            if (statusCode == HttpStatusCode.OK)
            {
                lock (_lockSuccessCalStart)
                {
                    _successCalStart = true;
                }
            }
            else
            {
                if (statusCode == HttpStatusCode.RequestTimeout)
                {
                    calibrationFirstInfo.Status.Value = KMessage_IpAddressIsnotAccessible;
                }
                else
                {
                    calibrationFirstInfo.Status.Value = KMessage_ErrorResponse;
                }
                calibrationFirstInfo.ResultForPageTwo.Value = KMessage_Failed;
            }
            DecCountRow(calibrationFirstInfo);
        }
        /// <summary>
        /// The decrement stops at zero; FinishRow runs outside the lock when the value read is
        /// zero.
        /// </summary>
        private void DecCountRow(CalibrationListFirstInfo calibrationFirstInfo)
        {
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
        /// The parent flag is written before _isFinish, so when Exec returns the parent already
        /// holds this run's result; it is only ever set to true here, never back to false.
        /// </summary>
        private void FinishRow(CalibrationListFirstInfo calibrationFirstInfo)
        {
            bool successCalStart;
            lock (_lockSuccessCalStart)
            {
                successCalStart = _successCalStart;
            }
            if (successCalStart == true)
            {
                lock (_parent.LockIsSuccessSeqFire)
                {
                    _parent.IsSuccessSeqFire = true;
                }
            }

            lock (_lockIsFinish)
            {
                _isFinish = true;
            }
        }
        private readonly string KMessage_IpAddressIsnotAccessible = "IP address is not accessible.";
        private readonly string KMessage_ErrorResponse = "Error response";
        private readonly string KMessage_Failed = "Failed";


        //
        // Private variables.
        //
        private int _countFinishRow = 0;
        /// <summary>
        /// Written by the response callback and read by FinishRow, each time under
        /// _lockSuccessCalStart.
        /// </summary>
        private bool _successCalStart = false;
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
        // Private variables.
        //
        private readonly object _lockCountFinishRow = new object();
        /// <summary>
        /// Each flag and the counter has its own lock object; none is held while another is taken,
        /// except the parent lock taken by itself.
        /// </summary>
        private readonly object _lockSuccessCalStart = new object();
        private readonly object _lockIsFinish = new object();
    }
}
