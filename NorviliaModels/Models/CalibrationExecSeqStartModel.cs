/*
 * Performs the start step of the calibration sequence for one device: it sends two settings,
 * calibration mode "on" and microphone mute "off", and waits until both responses arrive. Exec
 * resets the flags and arms a counter with the number of requests. Each response callback then
 * records success, or writes a failure message to the row, and decrements the counter. The
 * callback that reaches zero calls FinishRow, which sets the parent's IsSuccessSeqStart when both
 * requests succeeded and then raises _isFinish. Exec polls _isFinish every 100 ms, so it returns
 * only after the outcome is stored on the parent.
 */
using System;
using System.Net;
using System.Threading;
using Norvilia.Services;

namespace Norvilia.Models 
{
    public class CalibrationExecSeqStartModel
    {
        /// <summary>
        /// Responses still expected for the current Exec; it starts at KNumSetType.
        /// </summary>
        private int _countFinishRow;
        private bool _successCalMode;
        private bool _successUnmute;
        private bool _isFinish;
        private const int KTimeout = 1000;
        /// <summary>
        /// Replaced on each Exec; one client serves both requests of the step.
        /// </summary>
        private AsCgiManagerSet _cgiSet;
        private readonly CalibrationExecSeqModel _parent;
        private readonly Object _lockCountFinishRow = new Object();
        private readonly Object _lockSuccessCalMode = new Object();
        private readonly Object _lockSuccessUnmute = new Object();
        private readonly Object _lockIsFinish = new Object();
        /// <summary>
        /// The entries before KNum_SetType name the requests that are sent; KNum_SetType itself is
        /// their count.
        /// </summary>
        private enum SetType {
            KSet_Ch1CalibrationMode,
            KSet_Ch1MicMute,
            KNum_SetType
        };
        /// <summary>
        /// KSet_Ch1CalibrationMode is 0 and KSet_Ch1MicMute is 1, so KNumSetType is 2, matching the
        /// two Set calls in TrySet.
        /// </summary>
        private const int KNumSetType = (int) SetType.KNum_SetType;
        private readonly string KMessage_IpAddressIsnotAccessible = "IP address is not accessible.";
        private readonly string KMessage_ErrorResponse = "Error response";
        private readonly string KMessage_Failed = "Failed";

        public CalibrationExecSeqStartModel(CalibrationExecSeqModel parent)
        {
            _parent = parent;
        }

        public void Exec(string ipAddress, string user, string pass, CalibrationListFirstInfo calibrationFirstInfo)
        {
            // Resetting the parent flag first means that a run whose responses are not both OK
            // leaves it false.
            lock (_parent.LockIsSuccessSeqStart)
            {
                _parent.IsSuccessSeqStart = false;
            }
            lock (_lockIsFinish)
            {
                _isFinish = false;
            }
            lock (_lockSuccessCalMode)
            {
                _successCalMode = false;
            }
            lock (_lockSuccessUnmute)
            {
                _successUnmute = false;
            }
            lock (_lockCountFinishRow)
            {
                // The counter is armed before any request is sent, so an early response cannot
                // find it already at zero.
                _countFinishRow = KNumSetType;
            }
            ExecMain(ipAddress, user, pass, calibrationFirstInfo);

            // Blocks the calling thread until FinishRow has run; the loop ends only when a
            // response callback sets _isFinish.
            while (true)
            {
                var success = false;
                lock (_lockIsFinish)
                {
                    success = _isFinish;
                }
                if (success)
                {
                    break;
                }
                                
                Thread.Sleep(100);
            }
        }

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
            TrySet_CalMode(calibrationFirstInfo);
            TrySet_Unmute(calibrationFirstInfo);
        }
        
        private void TrySet_CalMode(CalibrationListFirstInfo calibrationFirstInfo)
        {
            string key = "Ch1CalibrationMode";
            _cgiSet.Set(key, "on", (statusCode) => { ResponceSet_CalMode(statusCode, calibrationFirstInfo);});
        }
        
        private void ResponceSet_CalMode(HttpStatusCode statusCode, CalibrationListFirstInfo calibrationFirstInfo)
        {
            // Only HTTP 200 counts as success; a timeout status reports the address as
            // unreachable, any other status reports an error response, and both mark the row
            // Failed.
            if (statusCode == HttpStatusCode.OK)
            {
                lock (_lockSuccessCalMode)
                {
                    _successCalMode = true;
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
        
        private void TrySet_Unmute(CalibrationListFirstInfo calibrationFirstInfo)
        {
            string key = "Ch1MicMute";
            _cgiSet.Set(key, "off", (statusCode) => { ResponceSet_Unmute(statusCode, calibrationFirstInfo);});
        }
        
        private void ResponceSet_Unmute(HttpStatusCode statusCode, CalibrationListFirstInfo calibrationFirstInfo)
        {
            if (statusCode == HttpStatusCode.OK)
            {
                lock (_lockSuccessUnmute)
                {
                    _successUnmute = true;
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
        
        private void DecCountRow(CalibrationListFirstInfo calibrationFirstInfo)
        {
            int countFinishRow;
            lock (_lockCountFinishRow)
            {
                // The guard keeps the count from going below zero if extra responses arrive.
                if (_countFinishRow > 0)
                {
                    _countFinishRow--;
                }
                countFinishRow = _countFinishRow;
            }

            // The outcome is evaluated only when both responses are in; with one still pending,
            // nothing is decided.
            if (countFinishRow == 0)
            {
                FinishRow(calibrationFirstInfo);
            }
        }
        
        private void FinishRow(CalibrationListFirstInfo calibrationFirstInfo)
        {
            bool successCalMode = false;
            lock (_lockSuccessCalMode)
            {
                successCalMode = _successCalMode;
            }
            bool successUnmute = false;
            lock (_lockSuccessUnmute)
            {
                successUnmute = _successUnmute;
            }
            // Both settings must succeed; e.g. calibration mode OK but unmute timed out leaves
            // IsSuccessSeqStart false.
            if (successCalMode && successUnmute)
            {
                lock (_parent.LockIsSuccessSeqStart)
                {
                    _parent.IsSuccessSeqStart = true;
                }
            }
            // Set last, so Exec sees _isFinish only after the parent flag has been updated.
            lock (_lockIsFinish)
            {
                _isFinish = true;
            }
        }
    }
}
