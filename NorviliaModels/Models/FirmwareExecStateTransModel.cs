/*
 * Runs a firmware update state machine for one device, one step per call. Exec reads the current
 * internal state from firmwareInfo.SrcIntStateType and the latest reported state from
 * firmwareInfo.StateType, then picks a transition. It writes the next internal state, a finish
 * flag and sometimes a deadline or progress text back into the same FirmwareInfo. Each internal
 * state has a classifier that maps the reported state to a StateTransitType, falling back to that
 * state's Unknown transition, and a dispatcher that runs one small handler per transition. Next
 * states are never named here: each handler that moves the state copies the entry of
 * firmwareInfo.transDstInternal at its own fixed index. Repeat states hold until a deadline set on
 * entry passes, and once IsFinish is set, later calls only turn the final internal and reported
 * states into a Status string.
 */
using System;

namespace Norvilia.Models
{
    public class FirmwareExecStateTransModel
    {
        public int CountFinishAll { get; set; }
        public readonly object lockCountFinishAll = new object();

        /// <summary>
        /// How many seconds a state may stay in its repeat form before the run ends; the
        /// CalcEndOfTimeout helpers turn them into absolute tick deadlines. Idle, Error and MidIdle
        /// allow 5 s, Busy and NoReply allow 300 s.
        /// </summary>
        private const int KTimeoutSec_Idle = 5;
        private const int KTimeoutSec_Error = 5;
        private const int KTimeoutSec_Busy = 300;
        private const int KTimeoutSec_MidIdle = 5;
        private const int KTimeoutSec_NoReply = 300;

        #region ColectionProcessor
        /// <summary>
        /// Moves firmwareInfo by at most one transition per call, so it has to be called again and
        /// again until IsFinish becomes true. Every classifier reads StateType, so StateType should
        /// hold the newest reported state before each call. The call that sets IsFinish does not
        /// compute Status; the final Status is written on the next call, through SetStatus.
        /// </summary>
        public void Exec(FirmwareInfo firmwareInfo)
        {
            // Once finished, the internal state is frozen, and each further call only rewrites
            // Status from it.
            if (firmwareInfo.IsFinish.Value)
            {
                SetStatus(firmwareInfo);
                return;
            }
            // A handler's new SrcIntStateType takes effect only on the next call, because the
            // state is chosen once here and no handler is reached twice in one call.
            switch (firmwareInfo.SrcIntStateType.Value)
            {
                case FirmwareInfo.StateTypeInternal.KIntState_SrcIdle:
                    Exec_SrcIdle(firmwareInfo);
                    break;
                case FirmwareInfo.StateTypeInternal.KIntState_IdleRepeat:
                    Exec_IdleRepeat(firmwareInfo);
                    break;
                case FirmwareInfo.StateTypeInternal.KIntState_SrcError:
                    Exec_SrcError(firmwareInfo);
                    break;
                case FirmwareInfo.StateTypeInternal.KIntState_ErrorRepeat:
                    Exec_ErrorRepeat(firmwareInfo);
                    break;
                case FirmwareInfo.StateTypeInternal.KIntState_Busy:
                    Exec_Busy(firmwareInfo);
                    break;
                case FirmwareInfo.StateTypeInternal.KIntState_BusyRepeat:
                    Exec_BusyRepeat(firmwareInfo);
                    break;
                case FirmwareInfo.StateTypeInternal.KIntState_MidIdle:
                    Exec_MidIdle(firmwareInfo);
                    break;
                case FirmwareInfo.StateTypeInternal.KIntState_MidIdleRepeat:
                    Exec_MidIdleRepeat(firmwareInfo);
                    break;
                case FirmwareInfo.StateTypeInternal.KIntState_NoReply:
                    Exec_NoReply(firmwareInfo);
                    break;
                case FirmwareInfo.StateTypeInternal.KIntState_NoReplyRepeat:
                    Exec_NoReplyRepeat(firmwareInfo);
                    break;
                // Any internal state without a handler here, such as KIntState_Timeout or
                // KIntState_DstIdle, ends the run without changing SrcIntStateType; the next call
                // reports it through SetStatus.
                default:
                    firmwareInfo.IsFinish.Value = true;
                    break;
            }
        }

        /// <summary>
        /// Deadline = now + seconds × 10,000,000, since one DateTime tick is 100 ns. Example: Idle
        /// gives 5 × 10,000,000 = 50,000,000 ticks after now. The L suffix keeps the product in
        /// long; for Busy and NoReply, 300 × 10,000,000 = 3,000,000,000 would exceed int.MaxValue
        /// (2,147,483,647).
        /// </summary>
        private void CalcEndOfTimeout_Idle(FirmwareInfo firmwareInfo)
        {
            firmwareInfo.EndOfTimeoutTick.Value = DateTime.Now.Ticks + (KTimeoutSec_Idle * 10000000L);
        }
        private void CalcEndOfTimeout_Error(FirmwareInfo firmwareInfo)
        {
            firmwareInfo.EndOfTimeoutTick.Value = DateTime.Now.Ticks + (KTimeoutSec_Error * 10000000L);
        }
        /// <summary>
        /// Busy allows 300 s, a deadline 3,000,000,000 ticks ahead. This deadline is set only when
        /// entering BusyRepeat, and later Busy reports do not push it back.
        /// </summary>
        private void CalcEndOfTimeout_Busy(FirmwareInfo firmwareInfo)
        {
            firmwareInfo.EndOfTimeoutTick.Value = DateTime.Now.Ticks + (KTimeoutSec_Busy * 10000000L);
        }
        private void CalcEndOfTimeout_MidIdle(FirmwareInfo firmwareInfo)
        {
            firmwareInfo.EndOfTimeoutTick.Value = DateTime.Now.Ticks + (KTimeoutSec_MidIdle * 10000000L);
        }
        private void CalcEndOfTimeout_NoReply(FirmwareInfo firmwareInfo)
        {
            firmwareInfo.EndOfTimeoutTick.Value = DateTime.Now.Ticks + (KTimeoutSec_NoReply * 10000000L);
        }

        #region SrcIdle
        /// <summary>
        /// Classifies the report for the starting idle state. Busy, Error and Idle each get their
        /// own transition; NoReply, Unauthorized or any other value keeps the preset Unknown
        /// transition, which ends the run.
        /// </summary>
        private void Exec_SrcIdle(FirmwareInfo firmwareInfo)
        {
            FirmwareInfo.StateTransitType transitType = FirmwareInfo.StateTransitType.KTransit_SrcIdle_Unknown;
            switch (firmwareInfo.StateType.Value)
            {
                case FirmwareInfo.UpdateStateType.KState_Busy:
                    transitType = FirmwareInfo.StateTransitType.KTransit_SrcIdle_Busy;
                    break;
                case FirmwareInfo.UpdateStateType.KState_Error:
                    transitType = FirmwareInfo.StateTransitType.KTransit_SrcIdle_DstError;
                    break;
                case FirmwareInfo.UpdateStateType.KState_Idle:
                    transitType = FirmwareInfo.StateTransitType.KTransit_SrcIdle_IdleRepeat;
                    break;
                default:
                    break;
            }
            ExecMain_SrcIdle(firmwareInfo, transitType);
        }

        /// <summary>
        /// Runs the handler for the chosen transition; the default branch is where the preset
        /// Unknown value lands.
        /// </summary>
        private void ExecMain_SrcIdle(FirmwareInfo firmwareInfo, FirmwareInfo.StateTransitType transitType)
        {
            switch (transitType)
            {
                case FirmwareInfo.StateTransitType.KTransit_SrcIdle_Busy:
                    Exec_SrcIdle_Busy(firmwareInfo);
                    break;
                case FirmwareInfo.StateTransitType.KTransit_SrcIdle_DstError:
                    Exec_SrcIdle_DstError(firmwareInfo);
                    break;
                case FirmwareInfo.StateTransitType.KTransit_SrcIdle_IdleRepeat:
                    Exec_SrcIdle_IdleRepeat(firmwareInfo);
                    break;
                default:
                    Exec_SrcIdle_Unknown(firmwareInfo);
                    break;
            }
        }

        /// <summary>
        /// Busy from the starting idle state moves on via slot 0 without finishing, so the next
        /// Exec call classifies again from the new state.
        /// </summary>
        private void Exec_SrcIdle_Busy(FirmwareInfo firmwareInfo)
        {
            firmwareInfo.SrcIntStateType.Value = firmwareInfo.transDstInternal[0];
        }
        /// <summary>
        /// An Error report while idle at the start ends the run at once; Status is derived on the
        /// next call.
        /// </summary>
        private void Exec_SrcIdle_DstError(FirmwareInfo firmwareInfo)
        {
            firmwareInfo.SrcIntStateType.Value = firmwareInfo.transDstInternal[1];
            firmwareInfo.IsFinish.Value = true;
        }
        /// <summary>
        /// A second Idle report moves on via slot 2 and starts a 5 s window (50,000,000 ticks),
        /// which IdleRepeat checks on later calls.
        /// </summary>
        private void Exec_SrcIdle_IdleRepeat(FirmwareInfo firmwareInfo)
        {
            firmwareInfo.SrcIntStateType.Value = firmwareInfo.transDstInternal[2];
            CalcEndOfTimeout_Idle(firmwareInfo); // Next expected time
        }
        /// <summary>
        /// A report this state does not recognize stores slot 3 and finishes.
        /// </summary>
        private void Exec_SrcIdle_Unknown(FirmwareInfo firmwareInfo)
        {
            firmwareInfo.SrcIntStateType.Value = firmwareInfo.transDstInternal[3];
            firmwareInfo.IsFinish.Value = true;
        }
        #endregion

        #region IdleRepeat
        /// <summary>
        /// Accepts the same three reports as the starting idle state, but an Idle report here only
        /// waits for the existing deadline and does not set a new one.
        /// </summary>
        private void Exec_IdleRepeat(FirmwareInfo firmwareInfo)
        {
            FirmwareInfo.StateTransitType transitType = FirmwareInfo.StateTransitType.KTransit_IdleRepeat_Unknown;
            switch (firmwareInfo.StateType.Value)
            {
                case FirmwareInfo.UpdateStateType.KState_Idle:
                    transitType = FirmwareInfo.StateTransitType.KTransit_IdleRepeat_IdleRepeat;
                    break;
                case FirmwareInfo.UpdateStateType.KState_Busy:
                    transitType = FirmwareInfo.StateTransitType.KTransit_IdleRepeat_Busy;
                    break;
                case FirmwareInfo.UpdateStateType.KState_Error:
                    transitType = FirmwareInfo.StateTransitType.KTransit_IdleRepeat_DstError;
                    break;
                default:
                    break;
            }
            ExecMain_IdleRepeat(firmwareInfo, transitType);
        }

        private void ExecMain_IdleRepeat(FirmwareInfo firmwareInfo, FirmwareInfo.StateTransitType transitType)
        {
            switch (transitType)
            {
                case FirmwareInfo.StateTransitType.KTransit_IdleRepeat_IdleRepeat:
                    Exec_IdleRepeat_IdleRepeat(firmwareInfo);
                    break;
                case FirmwareInfo.StateTransitType.KTransit_IdleRepeat_Busy:
                    Exec_IdleRepeat_Busy(firmwareInfo);
                    break;
                case FirmwareInfo.StateTransitType.KTransit_IdleRepeat_DstError:
                    Exec_IdleRepeat_DstError(firmwareInfo);
                    break;
                default:
                    Exec_IdleRepeat_Unknown(firmwareInfo);
                    break;
            }
        }

        /// <summary>
        /// Nothing changes while now is before the deadline, so repeated Idle reports keep polling
        /// without resetting the 5 s window. Example: entered at tick T, a call at T + 30,000,000
        /// does nothing; a call at T + 50,000,000 or later stores slot 7, finishes and clears the
        /// deadline to 0.
        /// </summary>
        private void Exec_IdleRepeat_IdleRepeat(FirmwareInfo firmwareInfo)
        {
            if (DateTime.Now.Ticks >= firmwareInfo.EndOfTimeoutTick.Value)
            {
                firmwareInfo.SrcIntStateType.Value = firmwareInfo.transDstInternal[7];
                firmwareInfo.IsFinish.Value = true;
                firmwareInfo.EndOfTimeoutTick.Value = 0;
            }
        }
        /// <summary>
        /// Busy after a run of idle reports moves on via slot 5 without finishing and leaves the
        /// old deadline value in place.
        /// </summary>
        private void Exec_IdleRepeat_Busy(FirmwareInfo firmwareInfo)
        {
            firmwareInfo.SrcIntStateType.Value = firmwareInfo.transDstInternal[5];
        }
        private void Exec_IdleRepeat_DstError(FirmwareInfo firmwareInfo)
        {
            firmwareInfo.SrcIntStateType.Value = firmwareInfo.transDstInternal[6];
            firmwareInfo.IsFinish.Value = true;
        }
        private void Exec_IdleRepeat_Unknown(FirmwareInfo firmwareInfo)
        {
            firmwareInfo.SrcIntStateType.Value = firmwareInfo.transDstInternal[8];
            firmwareInfo.IsFinish.Value = true;
        }
        #endregion

        #region SrcError
        /// <summary>
        /// From an error state only Busy and Error are recognized; an Idle or NoReply report falls
        /// through to the Unknown transition and ends the run.
        /// </summary>
        private void Exec_SrcError(FirmwareInfo firmwareInfo)
        {
            FirmwareInfo.StateTransitType transitType = FirmwareInfo.StateTransitType.KTransit_SrcError_Unknown;
            switch (firmwareInfo.StateType.Value)
            {
                case FirmwareInfo.UpdateStateType.KState_Busy:
                    transitType = FirmwareInfo.StateTransitType.KTransit_SrcError_Busy;
                    break;
                case FirmwareInfo.UpdateStateType.KState_Error:
                    transitType = FirmwareInfo.StateTransitType.KTransit_SrcError_ErrorRepeat;
                    break;
                default:
                    break;
            }
            ExecMain_SrcError(firmwareInfo, transitType);
        }

        private void ExecMain_SrcError(FirmwareInfo firmwareInfo, FirmwareInfo.StateTransitType transitType)
        {
            switch (transitType)
            {
                case FirmwareInfo.StateTransitType.KTransit_SrcError_Busy:
                    Exec_SrcError_Busy(firmwareInfo);
                    break;
                case FirmwareInfo.StateTransitType.KTransit_SrcError_ErrorRepeat:
                    Exec_SrcError_ErrorRepeat(firmwareInfo);
                    break;
                default:
                    Exec_SrcError_Unknown(firmwareInfo);
                    break;
            }
        }

        private void Exec_SrcError_Busy(FirmwareInfo firmwareInfo)
        {
            firmwareInfo.SrcIntStateType.Value = firmwareInfo.transDstInternal[9];
        }
        /// <summary>
        /// A second Error report moves on via slot 10 and opens a 5 s window, which ErrorRepeat
        /// checks.
        /// </summary>
        private void Exec_SrcError_ErrorRepeat(FirmwareInfo firmwareInfo)
        {
            firmwareInfo.SrcIntStateType.Value = firmwareInfo.transDstInternal[10];
            CalcEndOfTimeout_Error(firmwareInfo); // Next expected time
        }
        private void Exec_SrcError_Unknown(FirmwareInfo firmwareInfo)
        {
            firmwareInfo.SrcIntStateType.Value = firmwareInfo.transDstInternal[11];
            firmwareInfo.IsFinish.Value = true;
        }
        #endregion

        #region ErrorRepeat
        /// <summary>
        /// As in SrcError, only Busy and Error are recognized; anything else, Idle included, ends
        /// the run as Unknown.
        /// </summary>
        private void Exec_ErrorRepeat(FirmwareInfo firmwareInfo)
        {
            FirmwareInfo.StateTransitType transitType = FirmwareInfo.StateTransitType.KTransit_ErrorRepeat_Unknown;
            switch (firmwareInfo.StateType.Value)
            {
                case FirmwareInfo.UpdateStateType.KState_Busy:
                    transitType = FirmwareInfo.StateTransitType.KTransit_ErrorRepeat_Busy;
                    break;
                case FirmwareInfo.UpdateStateType.KState_Error:
                    transitType = FirmwareInfo.StateTransitType.KTransit_ErrorRepeat_ErrorRepeat;
                    break;
                default:
                    break;
            }
            ExecMain_ErrorRepeat(firmwareInfo, transitType);
        }

        private void ExecMain_ErrorRepeat(FirmwareInfo firmwareInfo, FirmwareInfo.StateTransitType transitType)
        {
            switch (transitType)
            {
                case FirmwareInfo.StateTransitType.KTransit_ErrorRepeat_ErrorRepeat:
                    Exec_ErrorRepeat_ErrorRepeat(firmwareInfo);
                    break;
                case FirmwareInfo.StateTransitType.KTransit_ErrorRepeat_Busy:
                    Exec_ErrorRepeat_Busy(firmwareInfo);
                    break;
                default:
                    Exec_ErrorRepeat_Unknown(firmwareInfo);
                    break;
            }
        }

        /// <summary>
        /// Finishes via slot 14 only once the 5 s error window has passed; until then each Error
        /// report leaves everything unchanged.
        /// </summary>
        private void Exec_ErrorRepeat_ErrorRepeat(FirmwareInfo firmwareInfo)
        {
            if (DateTime.Now.Ticks >= firmwareInfo.EndOfTimeoutTick.Value)
            {
                firmwareInfo.SrcIntStateType.Value = firmwareInfo.transDstInternal[14];
                firmwareInfo.IsFinish.Value = true;
                firmwareInfo.EndOfTimeoutTick.Value = 0;
            }
        }
        /// <summary>
        /// Busy reported during the error window moves on via slot 13 without finishing and without
        /// touching the deadline.
        /// </summary>
        private void Exec_ErrorRepeat_Busy(FirmwareInfo firmwareInfo)
        {
            firmwareInfo.SrcIntStateType.Value = firmwareInfo.transDstInternal[13];
        }
        private void Exec_ErrorRepeat_Unknown(FirmwareInfo firmwareInfo)
        {
            firmwareInfo.SrcIntStateType.Value = firmwareInfo.transDstInternal[15];
            firmwareInfo.IsFinish.Value = true;
        }
        #endregion

        #region Busy
        /// <summary>
        /// The busy state recognizes four reports: Idle and NoReply each move on without finishing,
        /// Error ends the run, and a repeated Busy starts the long wait. Only Unauthorized or an
        /// unlisted value ends the run as Unknown.
        /// </summary>
        private void Exec_Busy(FirmwareInfo firmwareInfo)
        {
            FirmwareInfo.StateTransitType transitType = FirmwareInfo.StateTransitType.KTransit_Busy_Unknown;
            switch (firmwareInfo.StateType.Value)
            {
                case FirmwareInfo.UpdateStateType.KState_Idle:
                    transitType = FirmwareInfo.StateTransitType.KTransit_Busy_MidIdle;
                    break;
                case FirmwareInfo.UpdateStateType.KState_NoReply:
                    transitType = FirmwareInfo.StateTransitType.KTransit_Busy_NoReply;
                    break;
                case FirmwareInfo.UpdateStateType.KState_Error:
                    transitType = FirmwareInfo.StateTransitType.KTransit_Busy_DstError;
                    break;
                case FirmwareInfo.UpdateStateType.KState_Busy:
                    transitType = FirmwareInfo.StateTransitType.KTransit_Busy_BusyRepeat;
                    break;
                default:
                    break;
            }
            ExecMain_Busy(firmwareInfo, transitType);
        }

        private void ExecMain_Busy(FirmwareInfo firmwareInfo, FirmwareInfo.StateTransitType transitType)
        {
            switch (transitType)
            {
                case FirmwareInfo.StateTransitType.KTransit_Busy_MidIdle:
                    Exec_Busy_MidIdle(firmwareInfo);
                    break;
                case FirmwareInfo.StateTransitType.KTransit_Busy_NoReply:
                    Exec_Busy_NoReply(firmwareInfo);
                    break;
                case FirmwareInfo.StateTransitType.KTransit_Busy_DstError:
                    Exec_Busy_DstError(firmwareInfo);
                    break;
                case FirmwareInfo.StateTransitType.KTransit_Busy_BusyRepeat:
                    Exec_Busy_BusyRepeat(firmwareInfo);
                    break;
                default:
                    Exec_Busy_Unknown(firmwareInfo);
                    break;
            }
        }

        /// <summary>
        /// Idle after busy does not finish the run; it moves on via slot 16, and the outcome
        /// depends on the reports that follow.
        /// </summary>
        private void Exec_Busy_MidIdle(FirmwareInfo firmwareInfo)
        {
            firmwareInfo.SrcIntStateType.Value = firmwareInfo.transDstInternal[16];
        }
        private void Exec_Busy_NoReply(FirmwareInfo firmwareInfo)
        {
            firmwareInfo.SrcIntStateType.Value = firmwareInfo.transDstInternal[17];
        }
        private void Exec_Busy_DstError(FirmwareInfo firmwareInfo)
        {
            firmwareInfo.SrcIntStateType.Value = firmwareInfo.transDstInternal[18];
            firmwareInfo.IsFinish.Value = true;
        }
        /// <summary>
        /// A second Busy report moves on via slot 19, opens a 300 s window (3,000,000,000 ticks)
        /// and sets the progress text "Installing". That text stays until another handler sets text
        /// or SetStatus overwrites it after finishing.
        /// </summary>
        private void Exec_Busy_BusyRepeat(FirmwareInfo firmwareInfo)
        {
            firmwareInfo.SrcIntStateType.Value = firmwareInfo.transDstInternal[19];
            CalcEndOfTimeout_Busy(firmwareInfo); // Next expected time
            firmwareInfo.Status.Value = "Installing";
        }
        private void Exec_Busy_Unknown(FirmwareInfo firmwareInfo)
        {
            firmwareInfo.SrcIntStateType.Value = firmwareInfo.transDstInternal[20];
            firmwareInfo.IsFinish.Value = true;
        }
        #endregion

        #region BusyRepeat
        /// <summary>
        /// Accepts the same four reports as Busy; the difference is that a Busy report here only
        /// checks the existing deadline.
        /// </summary>
        private void Exec_BusyRepeat(FirmwareInfo firmwareInfo)
        {
            FirmwareInfo.StateTransitType transitType = FirmwareInfo.StateTransitType.KTransit_BusyRepeat_Unknown;
            switch (firmwareInfo.StateType.Value)
            {
                case FirmwareInfo.UpdateStateType.KState_Busy:
                    transitType = FirmwareInfo.StateTransitType.KTransit_BusyRepeat_BusyRepeat;
                    break;
                case FirmwareInfo.UpdateStateType.KState_Idle:
                    transitType = FirmwareInfo.StateTransitType.KTransit_BusyRepeat_MidIdle;
                    break;
                case FirmwareInfo.UpdateStateType.KState_NoReply:
                    transitType = FirmwareInfo.StateTransitType.KTransit_BusyRepeat_NoReply;
                    break;
                case FirmwareInfo.UpdateStateType.KState_Error:
                    transitType = FirmwareInfo.StateTransitType.KTransit_BusyRepeat_DstError;
                    break;
                default:
                    break;
            }
            ExecMain_BusyRepeat(firmwareInfo, transitType);
        }

        private void ExecMain_BusyRepeat(FirmwareInfo firmwareInfo, FirmwareInfo.StateTransitType transitType)
        {
            switch (transitType)
            {
                case FirmwareInfo.StateTransitType.KTransit_BusyRepeat_BusyRepeat:
                    Exec_BusyRepeat_BusyRepeat(firmwareInfo);
                    break;
                case FirmwareInfo.StateTransitType.KTransit_BusyRepeat_MidIdle:
                    Exec_BusyRepeat_MidIdle(firmwareInfo);
                    break;
                case FirmwareInfo.StateTransitType.KTransit_BusyRepeat_NoReply:
                    Exec_BusyRepeat_NoReply(firmwareInfo);
                    break;
                case FirmwareInfo.StateTransitType.KTransit_BusyRepeat_DstError:
                    Exec_BusyRepeat_DstError(firmwareInfo);
                    break;
                default:
                    Exec_BusyRepeat_Unknown(firmwareInfo);
                    break;
            }
        }

        /// <summary>
        /// Busy reports are tolerated for up to 300 s; the first call at or after the deadline
        /// finishes via slot 25 and clears the deadline. Example: with a deadline of T +
        /// 3,000,000,000, a Busy report at T + 2,999,999,999 waits, and one at T + 3,000,000,000
        /// finishes.
        /// </summary>
        private void Exec_BusyRepeat_BusyRepeat(FirmwareInfo firmwareInfo)
        {
            if (DateTime.Now.Ticks >= firmwareInfo.EndOfTimeoutTick.Value)
            {
                firmwareInfo.SrcIntStateType.Value = firmwareInfo.transDstInternal[25];
                firmwareInfo.IsFinish.Value = true;
                firmwareInfo.EndOfTimeoutTick.Value = 0;
            }
        }
        /// <summary>
        /// Idle during the long busy wait moves on via slot 22 without finishing; the stored 300 s
        /// deadline is not cleared here.
        /// </summary>
        private void Exec_BusyRepeat_MidIdle(FirmwareInfo firmwareInfo)
        {
            firmwareInfo.SrcIntStateType.Value = firmwareInfo.transDstInternal[22];
        }
        private void Exec_BusyRepeat_NoReply(FirmwareInfo firmwareInfo)
        {
            firmwareInfo.SrcIntStateType.Value = firmwareInfo.transDstInternal[23];
        }
        /// <summary>
        /// Error at any point in the busy wait ends the run at once, however much time is left.
        /// </summary>
        private void Exec_BusyRepeat_DstError(FirmwareInfo firmwareInfo)
        {
            firmwareInfo.SrcIntStateType.Value = firmwareInfo.transDstInternal[24];
            firmwareInfo.IsFinish.Value = true;
        }
        private void Exec_BusyRepeat_Unknown(FirmwareInfo firmwareInfo)
        {
            firmwareInfo.SrcIntStateType.Value = firmwareInfo.transDstInternal[26];
            firmwareInfo.IsFinish.Value = true;
        }
        #endregion

        #region MidIdle
        /// <summary>
        /// Mid-idle recognizes NoReply, Error and Idle; a Busy report here falls through to Unknown
        /// and ends the run.
        /// </summary>
        private void Exec_MidIdle(FirmwareInfo firmwareInfo)
        {
            FirmwareInfo.StateTransitType transitType = FirmwareInfo.StateTransitType.KTransit_MidIdle_Unknown;
            switch (firmwareInfo.StateType.Value)
            {
                case FirmwareInfo.UpdateStateType.KState_NoReply:
                    transitType = FirmwareInfo.StateTransitType.KTransit_MidIdle_NoReply;
                    break;
                case FirmwareInfo.UpdateStateType.KState_Error:
                    transitType = FirmwareInfo.StateTransitType.KTransit_MidIdle_DstError;
                    break;
                case FirmwareInfo.UpdateStateType.KState_Idle:
                    transitType = FirmwareInfo.StateTransitType.KTransit_MidIdle_MidIdleRepeat;
                    break;
                default:
                    break;
            }
            ExecMain_MidIdle(firmwareInfo, transitType);
        }

        private void ExecMain_MidIdle(FirmwareInfo firmwareInfo, FirmwareInfo.StateTransitType transitType)
        {
            switch (transitType)
            {
                case FirmwareInfo.StateTransitType.KTransit_MidIdle_NoReply:
                    Exec_MidIdle_NoReply(firmwareInfo);
                    break;
                case FirmwareInfo.StateTransitType.KTransit_MidIdle_DstError:
                    Exec_MidIdle_DstError(firmwareInfo);
                    break;
                case FirmwareInfo.StateTransitType.KTransit_MidIdle_MidIdleRepeat:
                    Exec_MidIdle_MidIdleRepeat(firmwareInfo);
                    break;
                default:
                    Exec_MidIdle_Unknown(firmwareInfo);
                    break;
            }
        }

        private void Exec_MidIdle_NoReply(FirmwareInfo firmwareInfo)
        {
            firmwareInfo.SrcIntStateType.Value = firmwareInfo.transDstInternal[27];
        }
        private void Exec_MidIdle_DstError(FirmwareInfo firmwareInfo)
        {
            firmwareInfo.SrcIntStateType.Value = firmwareInfo.transDstInternal[28];
            firmwareInfo.IsFinish.Value = true;
        }
        /// <summary>
        /// A second Idle in mid-idle moves on via slot 29 and opens a 5 s window, which
        /// MidIdleRepeat checks.
        /// </summary>
        private void Exec_MidIdle_MidIdleRepeat(FirmwareInfo firmwareInfo)
        {
            firmwareInfo.SrcIntStateType.Value = firmwareInfo.transDstInternal[29];
            CalcEndOfTimeout_MidIdle(firmwareInfo); // Next expected time
        }
        private void Exec_MidIdle_Unknown(FirmwareInfo firmwareInfo)
        {
            firmwareInfo.SrcIntStateType.Value = firmwareInfo.transDstInternal[30];
            firmwareInfo.IsFinish.Value = true;
        }
        #endregion

        #region MidIdleRepeat
        /// <summary>
        /// As in MidIdle, a Busy report is not accepted here and ends the run as Unknown.
        /// </summary>
        private void Exec_MidIdleRepeat(FirmwareInfo firmwareInfo)
        {
            FirmwareInfo.StateTransitType transitType = FirmwareInfo.StateTransitType.KTransit_MidIdleRepeat_Unknown;
            switch (firmwareInfo.StateType.Value)
            {
                case FirmwareInfo.UpdateStateType.KState_Idle:
                    transitType = FirmwareInfo.StateTransitType.KTransit_MidIdleRepeat_MidIdleRepeat;
                    break;
                case FirmwareInfo.UpdateStateType.KState_NoReply:
                    transitType = FirmwareInfo.StateTransitType.KTransit_MidIdleRepeat_NoReply;
                    break;
                case FirmwareInfo.UpdateStateType.KState_Error:
                    transitType = FirmwareInfo.StateTransitType.KTransit_MidIdleRepeat_DstError;
                    break;
                default:
                    break;
            }
            ExecMain_MidIdleRepeat(firmwareInfo, transitType);
        }

        private void ExecMain_MidIdleRepeat(FirmwareInfo firmwareInfo, FirmwareInfo.StateTransitType transitType)
        {
            switch (transitType)
            {
                case FirmwareInfo.StateTransitType.KTransit_MidIdleRepeat_MidIdleRepeat:
                    Exec_MidIdleRepeat_MidIdleRepeat(firmwareInfo);
                    break;
                case FirmwareInfo.StateTransitType.KTransit_MidIdleRepeat_NoReply:
                    Exec_MidIdleRepeat_NoReply(firmwareInfo);
                    break;
                case FirmwareInfo.StateTransitType.KTransit_MidIdleRepeat_DstError:
                    Exec_MidIdleRepeat_DstError(firmwareInfo);
                    break;
                default:
                    Exec_MidIdleRepeat_Unknown(firmwareInfo);
                    break;
            }
        }

        /// <summary>
        /// Once the 5 s window that started on entry has passed, stores slot 34, finishes and
        /// clears the deadline. SetStatus reports "Success" only if that slot holds
        /// KIntState_DstIdle and the last report is still Idle.
        /// </summary>
        private void Exec_MidIdleRepeat_MidIdleRepeat(FirmwareInfo firmwareInfo)
        {
            if (DateTime.Now.Ticks >= firmwareInfo.EndOfTimeoutTick.Value)
            {
                firmwareInfo.SrcIntStateType.Value = firmwareInfo.transDstInternal[34];
                firmwareInfo.IsFinish.Value = true;
                firmwareInfo.EndOfTimeoutTick.Value = 0;
            }
        }
        /// <summary>
        /// NoReply after settling to idle moves on via slot 32 without finishing and without
        /// touching the deadline.
        /// </summary>
        private void Exec_MidIdleRepeat_NoReply(FirmwareInfo firmwareInfo)
        {
            firmwareInfo.SrcIntStateType.Value = firmwareInfo.transDstInternal[32];
        }
        private void Exec_MidIdleRepeat_DstError(FirmwareInfo firmwareInfo)
        {
            firmwareInfo.SrcIntStateType.Value = firmwareInfo.transDstInternal[33];
            firmwareInfo.IsFinish.Value = true;
        }
        private void Exec_MidIdleRepeat_Unknown(FirmwareInfo firmwareInfo)
        {
            firmwareInfo.SrcIntStateType.Value = firmwareInfo.transDstInternal[35];
            firmwareInfo.IsFinish.Value = true;
        }
        #endregion

        #region NoReply
        /// <summary>
        /// The no-reply state recognizes Idle, Error and NoReply; a Busy or Unauthorized report
        /// here ends the run as Unknown.
        /// </summary>
        private void Exec_NoReply(FirmwareInfo firmwareInfo)
        {
            FirmwareInfo.StateTransitType transitType = FirmwareInfo.StateTransitType.KTransit_NoReply_Unknown;
            switch (firmwareInfo.StateType.Value)
            {
                case FirmwareInfo.UpdateStateType.KState_Idle:
                    transitType = FirmwareInfo.StateTransitType.KTransit_NoReply_DstIdle;
                    break;
                case FirmwareInfo.UpdateStateType.KState_Error:
                    transitType = FirmwareInfo.StateTransitType.KTransit_NoReply_DstError;
                    break;
                case FirmwareInfo.UpdateStateType.KState_NoReply:
                    transitType = FirmwareInfo.StateTransitType.KTransit_NoReply_NoReplyRepeat;
                    break;
                default:
                    break;
            }
            ExecMain_NoReply(firmwareInfo, transitType);
        }

        private void ExecMain_NoReply(FirmwareInfo firmwareInfo, FirmwareInfo.StateTransitType transitType)
        {
            switch (transitType)
            {
                case FirmwareInfo.StateTransitType.KTransit_NoReply_DstIdle:
                    Exec_NoReply_DstIdle(firmwareInfo);
                    break;
                case FirmwareInfo.StateTransitType.KTransit_NoReply_DstError:
                    Exec_NoReply_DstError(firmwareInfo);
                    break;
                case FirmwareInfo.StateTransitType.KTransit_NoReply_NoReplyRepeat:
                    Exec_NoReply_NoReplyRepeat(firmwareInfo);
                    break;
                default:
                    Exec_NoReply_Unknown(firmwareInfo);
                    break;
            }
        }

        /// <summary>
        /// Idle right after the first NoReply finishes at once via slot 36; SetStatus shows
        /// "Success" only if that slot is KIntState_DstIdle.
        /// </summary>
        private void Exec_NoReply_DstIdle(FirmwareInfo firmwareInfo)
        {
            firmwareInfo.SrcIntStateType.Value = firmwareInfo.transDstInternal[36];
            firmwareInfo.IsFinish.Value = true;
        }
        private void Exec_NoReply_DstError(FirmwareInfo firmwareInfo)
        {
            firmwareInfo.SrcIntStateType.Value = firmwareInfo.transDstInternal[37];
            firmwareInfo.IsFinish.Value = true;
        }
        /// <summary>
        /// A second NoReply moves on via slot 38, opens a 300 s window and sets the progress text
        /// "Restarting".
        /// </summary>
        private void Exec_NoReply_NoReplyRepeat(FirmwareInfo firmwareInfo)
        {
            firmwareInfo.SrcIntStateType.Value = firmwareInfo.transDstInternal[38];
            CalcEndOfTimeout_NoReply(firmwareInfo); // Next expected time
            firmwareInfo.Status.Value = "Restarting";
        }
        private void Exec_NoReply_Unknown(FirmwareInfo firmwareInfo)
        {
            firmwareInfo.SrcIntStateType.Value = firmwareInfo.transDstInternal[39];
            firmwareInfo.IsFinish.Value = true;
        }
        #endregion

        #region NoReplyRepeat
        /// <summary>
        /// This is the only classifier that recognizes an Unauthorized report; every other
        /// classifier sends it to Unknown.
        /// </summary>
        private void Exec_NoReplyRepeat(FirmwareInfo firmwareInfo)
        {
            FirmwareInfo.StateTransitType transitType = FirmwareInfo.StateTransitType.KTransit_NoReplyRepeat_Unknown;
            switch (firmwareInfo.StateType.Value)
            {
                case FirmwareInfo.UpdateStateType.KState_NoReply:
                    transitType = FirmwareInfo.StateTransitType.KTransit_NoReplyRepeat_NoReplyRepeat;
                    break;
                case FirmwareInfo.UpdateStateType.KState_Idle:
                    transitType = FirmwareInfo.StateTransitType.KTransit_NoReplyRepeat_DstIdle;
                    break;
                case FirmwareInfo.UpdateStateType.KState_Error:
                    transitType = FirmwareInfo.StateTransitType.KTransit_NoReplyRepeat_DstError;
                    break;
                case FirmwareInfo.UpdateStateType.KState_Unauthorized:
                    transitType = FirmwareInfo.StateTransitType.KTransit_NoReplyRepeat_Unauthorized;
                    break;
                default:
                    break;
            }
            ExecMain_NoReplyRepeat(firmwareInfo, transitType);
        }

        private void ExecMain_NoReplyRepeat(FirmwareInfo firmwareInfo, FirmwareInfo.StateTransitType transitType)
        {
            switch (transitType)
            {
                case FirmwareInfo.StateTransitType.KTransit_NoReplyRepeat_NoReplyRepeat:
                    Exec_NoReplyRepeat_NoReplyRepeat(firmwareInfo);
                    break;
                case FirmwareInfo.StateTransitType.KTransit_NoReplyRepeat_DstIdle:
                    Exec_NoReplyRepeat_DstIdle(firmwareInfo);
                    break;
                case FirmwareInfo.StateTransitType.KTransit_NoReplyRepeat_DstError:
                    Exec_NoReplyRepeat_DstError(firmwareInfo);
                    break;
                case FirmwareInfo.StateTransitType.KTransit_NoReplyRepeat_Unauthorized:
                    Exec_NoReplyRepeat_Unauthorized(firmwareInfo);
                    break;
                default:
                    Exec_NoReplyRepeat_Unknown(firmwareInfo);
                    break;
            }
        }

        /// <summary>
        /// Finishes via slot 43 once the 300 s window that started on entry has passed; before
        /// that, repeated NoReply reports change nothing.
        /// </summary>
        private void Exec_NoReplyRepeat_NoReplyRepeat(FirmwareInfo firmwareInfo)
        {
            if (DateTime.Now.Ticks >= firmwareInfo.EndOfTimeoutTick.Value)
            {
                firmwareInfo.SrcIntStateType.Value = firmwareInfo.transDstInternal[43];
                firmwareInfo.IsFinish.Value = true;
                firmwareInfo.EndOfTimeoutTick.Value = 0;
            }
        }
        /// <summary>
        /// Idle after a run of NoReply reports finishes at once via slot 41, without waiting for
        /// the deadline.
        /// </summary>
        private void Exec_NoReplyRepeat_DstIdle(FirmwareInfo firmwareInfo)
        {
            firmwareInfo.SrcIntStateType.Value = firmwareInfo.transDstInternal[41];
            firmwareInfo.IsFinish.Value = true;
        }
        private void Exec_NoReplyRepeat_DstError(FirmwareInfo firmwareInfo)
        {
            firmwareInfo.SrcIntStateType.Value = firmwareInfo.transDstInternal[42];
            firmwareInfo.IsFinish.Value = true;
        }
        /// <summary>
        /// Unauthorized finishes via slot 44; SetStatus shows "Unauthorized" when the stored
        /// internal state is KIntState_Unauthorized.
        /// </summary>
        private void Exec_NoReplyRepeat_Unauthorized(FirmwareInfo firmwareInfo)
        {
            firmwareInfo.SrcIntStateType.Value = firmwareInfo.transDstInternal[44];
            firmwareInfo.IsFinish.Value = true;
        }
        private void Exec_NoReplyRepeat_Unknown(FirmwareInfo firmwareInfo)
        {
            firmwareInfo.SrcIntStateType.Value = firmwareInfo.transDstInternal[45];
            firmwareInfo.IsFinish.Value = true;
        }
        #endregion
        #endregion

        /// <summary>
        /// Turns a finished item into its Status text. The internal Timeout, Unauthorized and
        /// Unknown states take priority over the reported state. Otherwise "Success" needs the
        /// reported state to be Idle and the internal state to be DstIdle, and every other
        /// combination falls back to SetStatusDefault.
        /// </summary>
        private void SetStatus(FirmwareInfo firmwareInfo)
        {
            switch (firmwareInfo.SrcIntStateType.Value)
            {
                case FirmwareInfo.StateTypeInternal.KIntState_Timeout:
                    firmwareInfo.Status.Value = "Timeout";
                    break;
                case FirmwareInfo.StateTypeInternal.KIntState_Unauthorized:
                    firmwareInfo.Status.Value = "Unauthorized";
                    break;
                case FirmwareInfo.StateTypeInternal.KIntState_Unknown:
                    firmwareInfo.Status.Value = "Other error";
                    break;
                default:
                    // Example: an internal DstIdle with Error as the last report is not a success;
                    // it goes to SetStatusDefault and becomes "Failed", or empty for a name whose
                    // Signal value is "D".
                    if ((firmwareInfo.StateType.Value == FirmwareInfo.UpdateStateType.KState_Idle) &&
                        (firmwareInfo.SrcIntStateType.Value == FirmwareInfo.StateTypeInternal.KIntState_DstIdle))
                    {
                        firmwareInfo.Status.Value = "Success";
                    }
                    else
                    {
                        SetStatusDefault(firmwareInfo);
                    }
                    break;
            }
        }

        /// <summary>
        /// Builds fallback text from the reported state alone. Idle gives "OK", Busy gives "Busy",
        /// Error gives "Failed", and NoReply, Unauthorized or any other value gives "Other error".
        /// A null Signal value is not equal to "D", so it takes the switch.
        /// </summary>
        private void SetStatusDefault(FirmwareInfo firmwareInfo)
        {
            // This is checked before the reported state, so even an Error report gives an empty
            // Status for a name whose Signal value is exactly "D".
            if (firmwareInfo.Name.Signal.Value == "D")
            {
                firmwareInfo.Status.Value = "";
            }
            else
            {
                switch (firmwareInfo.StateType.Value)
                {
                    case FirmwareInfo.UpdateStateType.KState_Idle:
                        firmwareInfo.Status.Value = "OK";
                        break;
                    case FirmwareInfo.UpdateStateType.KState_Busy:
                        firmwareInfo.Status.Value = "Busy";
                        break;
                    case FirmwareInfo.UpdateStateType.KState_Error:
                        firmwareInfo.Status.Value = "Failed";
                        break;
                    default:
                        firmwareInfo.Status.Value = "Other error";
                        break;
                }
            }
        }
    }
}
