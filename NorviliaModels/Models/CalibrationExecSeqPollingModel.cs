/*
 * Polls one device's ch1-calibration state until it reports a score, reports an error, or a 20
 * second deadline passes, blocking the caller of Exec meanwhile. Init sizes the inquiry manager
 * array; Exec sets the deadline, hands a Param with the device details to AsPollingManager, starts
 * it and waits on _isFinish. LocalExec, the manager's first delegate, checks the deadline and
 * sends one inquiry, and the response writes ResultForPageTwo and asks the manager to finish on
 * any final outcome. The second delegate, LocalFinish, sets _isFinish and so releases Exec.
 */
using Norvilia.Services;
using System;
using System.Collections.Generic;
using System.Net;
using System.Threading;

namespace Norvilia.Models
{
    public class CalibrationExecSeqPollingModel
    {
        //
        // Public functions.
        //
        public CalibrationExecSeqPollingModel(CalibrationExecSeqModel parent)
        {
            // The manager is given the interval and two delegates: LocalExec receives the stored
            // Param, and LocalFinish ends the wait in Exec.
            _pollingManager = new AsPollingManager(KInterval, delegate (object param)
            {
                LocalExec(param);
            }, delegate ()
            {
                LocalFinish();
            });
        }
        /// <summary>
        /// Must run before Exec, since InitInq indexes _cgiInq by cgiIdx; slots stay null until
        /// first used and are then kept for later ticks.
        /// </summary>
        public void Init(int numCgiInq)
        {
            _cgiInq = new AsCgiManagerInq[numCgiInq];
            for (int cgiIdx = 0; cgiIdx < numCgiInq; cgiIdx++)
            {
                _cgiInq[cgiIdx] = null;
            }
        }
        public void Exec(int cgiIdx, string ipAddress, string user, string pass, CalibrationListFirstInfo calibrationFirstInfo)
        {
            // Reset before polling starts, so the wait loop below cannot exit on the flag left by
            // a previous run.
            lock (_lockIsFinish)
            {
                _isFinish = false;
            }

            ExecMain(cgiIdx, ipAddress, user, pass, calibrationFirstInfo);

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
        // Public type.
        //
        public class Param
        {
            /// <summary>
            /// Carries the device details through AsPollingManager, which passes it back to
            /// LocalExec as an object.
            /// </summary>
            public int cgiIdx;
            public string ipAddress;
            public string user;
            public string pass;
            public CalibrationListFirstInfo calibrationFirstInfo;
        }

        //
        // Private functions.
        //
        private void ExecMain(int cgiIdx, string ipAddress, string user, string pass, CalibrationListFirstInfo calibrationFirstInfo)
        {
            lock (_lockEndOfTimeoutTick)
            {
                // The deadline is 20 s ahead in ticks: 20 × 10,000,000 = 200,000,000 ticks after
                // now.
                _endOfTimeoutTick = DateTime.Now.Ticks + (long)KTimeoutSec * TimeSpan.TicksPerSecond;
            }

            StartPolling(cgiIdx, ipAddress, user, pass, calibrationFirstInfo);
        }
        private void StartPolling(int cgiIdx, string ipAddress, string user, string pass, CalibrationListFirstInfo calibrationFirstInfo)
        {
            // The Param is stored before Start, so the first LocalExec call already has the device
            // details.
            SetParam(cgiIdx, ipAddress, user, pass, calibrationFirstInfo);

            _pollingManager.Start();
        }
        private void FinishPolling()
        {
            _pollingManager.Finish();
        }
        private void SetParam(int cgiIdx, string ipAddress, string user, string pass, CalibrationListFirstInfo calibrationFirstInfo)
        {
            var param = new Param();
            param.cgiIdx = cgiIdx;
            param.ipAddress = ipAddress;
            param.user = user;
            param.pass = pass;
            param.calibrationFirstInfo = calibrationFirstInfo;
            _pollingManager.SetParam(param);
        }
        /// <summary>
        /// The deadline is checked before each inquiry; once it has passed, the row is marked
        /// Failed with IsSuccessExecSeq false and polling is finished without sending.
        /// </summary>
        private void LocalExec(object param)
        {
            var typedParam = param as Param;
            if (IsTimeout() == true)
            {
                typedParam.calibrationFirstInfo.ResultForPageTwo.Value = KMessage_Failed;
                typedParam.calibrationFirstInfo.IsSuccessExecSeq.Value = false;
                FinishPolling();
                return;
            }
            LocalExecMain(typedParam.cgiIdx, typedParam.ipAddress, typedParam.user, typedParam.pass, typedParam.calibrationFirstInfo);
        }
        private void LocalExecMain(int cgiIdx, string ipAddress, string user, string pass, CalibrationListFirstInfo calibrationFirstInfo)
        {
            InitInq(cgiIdx, ipAddress, user, pass);

            TryInq(cgiIdx, calibrationFirstInfo);
        }
        private void InitInq(int cgiIdx, string ipAddress, string user, string pass)
        {
            int timeout = KTimeout;

            if (_cgiInq[cgiIdx] == null)
            {
                // Created on the first tick for this slot and reused on every later tick; the last
                // argument is true here.
                _cgiInq[cgiIdx] = new AsCgiManagerInq(ipAddress, timeout, user, pass, true);
            }
        }
        private void LocalFinish()
        {
            lock (_lockIsFinish)
            {
                _isFinish = true;
            }
        }

        protected enum InqType : int
        {
            KInq_Ch1Calibration,

            KNum_InqType
        }

        /// <summary>
        /// Sends one inquiry per tick; its response is handled asynchronously in ResponceInq.
        /// </summary>
        protected void TryInq(int cgiIdx, CalibrationListFirstInfo calibrationFirstInfo)
        {
            var path = "ch1-calibration";

            _cgiInq[cgiIdx].Inq(path, delegate (HttpStatusCode statusCode, Dictionary<string, string> dic)
            {
                ResponceInq(statusCode, dic, calibrationFirstInfo);
            });
        }
        /// <summary>
        /// OK goes to SetDataInq; RequestTimeout does nothing, so polling continues and the next
        /// tick retries until the deadline; any other status marks the row Failed and finishes
        /// polling.
        /// </summary>
        private void ResponceInq(HttpStatusCode statusCode, Dictionary<string, string> dic, CalibrationListFirstInfo calibrationFirstInfo)
        {
            if (statusCode == HttpStatusCode.OK)
            {
                SetDataInq(dic, calibrationFirstInfo);
                return;
            }
            else
            {
                if (statusCode != HttpStatusCode.RequestTimeout)
                {
                    calibrationFirstInfo.ResultForPageTwo.Value = KMessage_Failed;
                    calibrationFirstInfo.IsSuccessExecSeq.Value = false;
                    FinishPolling();
                }
            }
        }
        /// <summary>
        /// "busy" keeps polling; "score1" to "score5" write a label and finish, for example
        /// "score3" gives "Average (3)"; any other value or a missing Ch1CalibrationResult marks
        /// the row Failed with IsSuccessExecSeq false and finishes. Scores leave IsSuccessExecSeq
        /// as it was.
        /// </summary>
        private void SetDataInq(Dictionary<string, string> dic, CalibrationListFirstInfo calibrationFirstInfo)
        {
            string calibrationResult = null;
            if (dic.ContainsKey("Ch1CalibrationResult"))
            {
                calibrationResult = dic["Ch1CalibrationResult"];
            }

            bool isFinish = false;
            if (calibrationResult != null)
            {
                switch (calibrationResult)
                {
                    case "busy":
                        break;
                    case "score1":
                        calibrationFirstInfo.ResultForPageTwo.Value = KMessage_Poor;
                        isFinish = true;
                        break;
                    case "score2":
                        calibrationFirstInfo.ResultForPageTwo.Value = KMessage_Fair;
                        isFinish = true;
                        break;
                    case "score3":
                        calibrationFirstInfo.ResultForPageTwo.Value = KMessage_Average;
                        isFinish = true;
                        break;
                    case "score4":
                        calibrationFirstInfo.ResultForPageTwo.Value = KMessage_Good;
                        isFinish = true;
                        break;
                    case "score5":
                        calibrationFirstInfo.ResultForPageTwo.Value = KMessage_Excellent;
                        isFinish = true;
                        break;
                    default:
                        calibrationFirstInfo.ResultForPageTwo.Value = KMessage_Failed;
                        calibrationFirstInfo.IsSuccessExecSeq.Value = false;
                        isFinish = true;
                        break;
                }
            }
            else
            {
                calibrationFirstInfo.ResultForPageTwo.Value = KMessage_Failed;
                calibrationFirstInfo.IsSuccessExecSeq.Value = false;
                isFinish = true;
            }

            if (isFinish == true)
            {
                FinishPolling();
            }
        }
        /// <summary>
        /// Reads the deadline under its lock and compares it with the current tick count; the
        /// deadline is reached once now is equal to it or later.
        /// </summary>
        bool IsTimeout()
        {
            long endOfTimeoutTick;
            lock (_lockEndOfTimeoutTick)
            {
                endOfTimeoutTick = _endOfTimeoutTick;
            }
            if (DateTime.Now.Ticks >= endOfTimeoutTick)
            {
                return true;
            }
            return false;
        }
        private readonly string KMessage_Failed = "Failed";
        private readonly string KMessage_Poor = "Poor (1)";
        private readonly string KMessage_Fair = "Fair (2)";
        private readonly string KMessage_Average = "Average (3)";
        private readonly string KMessage_Good = "Good (4)";
        private readonly string KMessage_Excellent = "Excellent (5)";

        //
        // Private variables.
        //
        private bool _isFinish = false;

        //
        // Private variables.
        //
        private const int KInterval = 1000;
        /// <summary>
        /// Seconds, converted to ticks in ExecMain.
        /// </summary>
        private const int KTimeoutSec = 20;
        private long _endOfTimeoutTick;
        private readonly AsPollingManager _pollingManager;

        //
        // Protected const variables.
        //
        protected const int KNumInqType = (int)InqType.KNum_InqType;

        //
        // Private const variables.
        //
        private const int KTimeout = 1000;
        /// <summary>
        /// Sized by Init; slots are indexed by cgiIdx from Param.
        /// </summary>
        private AsCgiManagerInq[] _cgiInq;

        //
        // Private variables.
        //
        private readonly object _lockIsFinish = new object();
        /// <summary>
        /// Guards _endOfTimeoutTick, written by Exec's thread and read in IsTimeout from polling
        /// ticks.
        /// </summary>
        private readonly object _lockEndOfTimeoutTick = new object();
    }
}
