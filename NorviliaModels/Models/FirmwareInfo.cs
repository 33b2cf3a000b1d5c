/*
 * Defines the per-row data for a firmware list, exposed through ReactiveProperty bindings, along
 * with the table of internal state transitions each row carries. FirmwareInfo holds display
 * fields, query results and two views of state: a fine-grained StateTypeInternal in
 * SrcIntStateType and a coarse UpdateStateType in StateType. Its constructor fills a per-instance
 * array that maps each StateTransitType to the internal state it reaches, then passes the finished
 * object to a callback supplied by the caller. FirmwareModel owns the one shared
 * ReactiveCollection of rows. The polling model copies that collection to an array each round,
 * writes these properties and turns them into the Status text.
 */
using System;

using Reactive.Bindings;

namespace Norvilia.Models
{
    // ファームウェア情報

    public class FirmwareInfoName
    {
        /// <summary>
        /// FinishRow sets this to one of the single letters "D", "R", "Y" or "G" each round. In
        /// DistinctUntilChanged mode, writing the same letter again raises no notification, so a
        /// row that keeps its letter across rounds notifies only once.
        /// </summary>
        public ReactiveProperty<String> Signal { get; set; } = new ReactiveProperty<String>("", mode: ReactivePropertyMode.DistinctUntilChanged);
        public ReactiveProperty<String> Name { get; set; } = new ReactiveProperty<String>("", mode: ReactivePropertyMode.DistinctUntilChanged);
        public ReactiveProperty<String> IpAddress { get; set; } = new ReactiveProperty<String>("", mode: ReactivePropertyMode.DistinctUntilChanged);
    }

    /// <summary>
    /// One row of the firmware list. Property initializers run before the constructor body, so
    /// every ReactiveProperty below already exists when SetTransDstInternal and the callback run.
    /// </summary>
    public class FirmwareInfo
    {

        // 状態遷移の種類

        public enum StateTransitType
        {
            /// <summary>
            /// Members count from 0 in declaration order and serve as indexes into
            /// transDstInternal. Each name must therefore stay in step with its slot there. Each
            /// group lists the moves out of one source state, and the trailing comment names the
            /// state reached.
            /// </summary>
            KTransit_SrcIdle_Busy,                          // KIntState_SrcIdle        --> KIntState_Busy
            KTransit_SrcIdle_DstError,                      // KIntState_SrcIdle        --> KIntState_DstError
            KTransit_SrcIdle_IdleRepeat,                    // KIntState_SrcIdle        --> KIntState_IdleRepeat
            KTransit_SrcIdle_Unknown,                       // KIntState_SrcIdle        --> KIntState_Unknown

            KTransit_IdleRepeat_IdleRepeat,                 // KIntState_IdleRepeat     --> KIntState_IdleRepeat
            KTransit_IdleRepeat_Busy,                       // KIntState_IdleRepeat     --> KIntState_Busy
            KTransit_IdleRepeat_DstError,                   // KIntState_IdleRepeat     --> KIntState_DstError
            /// <summary>
            /// Only the repeat states (IdleRepeat, ErrorRepeat, BusyRepeat, MidIdleRepeat,
            /// NoReplyRepeat) have a move to Timeout. The first-visit states such as SrcIdle or
            /// Busy never go straight to it.
            /// </summary>
            KTransit_IdleRepeat_Timeout,                    // KIntState_IdleRepeat     --> KIntState_Timeout
            KTransit_IdleRepeat_Unknown,                    // KIntState_IdleRepeat     --> KIntState_Unknown

            /// <summary>
            /// SrcError and ErrorRepeat have no DstError move. From an error source the row can
            /// only go to Busy, repeat the error, time out from the repeat, or become Unknown.
            /// </summary>
            KTransit_SrcError_Busy,                         // KIntState_SrcError       --> KIntState_Busy
            KTransit_SrcError_ErrorRepeat,                  // KIntState_SrcError       --> KIntState_ErrorRepeat
            KTransit_SrcError_Unknown,                      // KIntState_SrcError       --> KIntState_Unknown

            KTransit_ErrorRepeat_ErrorRepeat,               // KIntState_ErrorRepeat    --> KIntState_ErrorRepeat
            KTransit_ErrorRepeat_Busy,                      // KIntState_ErrorRepeat    --> KIntState_Busy
            KTransit_ErrorRepeat_Timeout,                   // KIntState_ErrorRepeat    --> KIntState_Timeout
            KTransit_ErrorRepeat_Unknown,                   // KIntState_ErrorRepeat    --> KIntState_Unknown

            /// <summary>
            /// From Busy the row reaches NoReply either directly or by passing through MidIdle
            /// first. It can also loop through BusyRepeat before either.
            /// </summary>
            KTransit_Busy_MidIdle,                          // KIntState_Busy           --> KIntState_MidIdle
            KTransit_Busy_NoReply,                          // KIntState_Busy           --> KIntState_NoReply
            KTransit_Busy_DstError,                         // KIntState_Busy           --> KIntState_DstError
            KTransit_Busy_BusyRepeat,                       // KIntState_Busy           --> KIntState_BusyRepeat
            KTransit_Busy_Unknown,                          // KIntState_Busy           --> KIntState_Unknown

            KTransit_BusyRepeat_BusyRepeat,                 // KIntState_BusyRepeat     --> KIntState_BusyRepeat
            KTransit_BusyRepeat_MidIdle,                    // KIntState_BusyRepeat     --> KIntState_MidIdle
            KTransit_BusyRepeat_NoReply,                    // KIntState_BusyRepeat     --> KIntState_NoReply
            KTransit_BusyRepeat_DstError,                   // KIntState_BusyRepeat     --> KIntState_DstError
            KTransit_BusyRepeat_Timeout,                    // KIntState_BusyRepeat     --> KIntState_Timeout
            KTransit_BusyRepeat_Unknown,                    // KIntState_BusyRepeat     --> KIntState_Unknown

            KTransit_MidIdle_NoReply,                       // KIntState_MidIdle        --> KIntState_NoReply
            KTransit_MidIdle_DstError,                      // KIntState_MidIdle        --> KIntState_DstError
            KTransit_MidIdle_MidIdleRepeat,                 // KIntState_MidIdle        --> KIntState_MidIdleRepeat
            KTransit_MidIdle_Unknown,                       // KIntState_MidIdle        --> KIntState_Unknown

            KTransit_MidIdleRepeat_MidIdleRepeat,           // KIntState_MidIdleRepeat  --> KIntState_MidIdleRepeat
            KTransit_MidIdleRepeat_NoReply,                 // KIntState_MidIdleRepeat  --> KIntState_NoReply
            KTransit_MidIdleRepeat_DstError,                // KIntState_MidIdleRepeat  --> KIntState_DstError
            KTransit_MidIdleRepeat_Timeout,                 // KIntState_MidIdleRepeat  --> KIntState_Timeout
            KTransit_MidIdleRepeat_Unknown,                 // KIntState_MidIdleRepeat  --> KIntState_Unknown

            /// <summary>
            /// Only NoReply and NoReplyRepeat lead to DstIdle. SetStatus_OtherEmpty pairs that
            /// state with KState_Idle to report success.
            /// </summary>
            KTransit_NoReply_DstIdle,                       // KIntState_NoReply        --> KIntState_DstIdle
            KTransit_NoReply_DstError,                      // KIntState_NoReply        --> KIntState_DstError
            KTransit_NoReply_NoReplyRepeat,                 // KIntState_NoReply        --> KIntState_NoReplyRepeat
            KTransit_NoReply_Unknown,                       // KIntState_NoReply        --> KIntState_Unknown

            KTransit_NoReplyRepeat_NoReplyRepeat,           // KIntState_NoReplyRepeat  --> KIntState_NoReplyRepeat
            KTransit_NoReplyRepeat_DstIdle,                 // KIntState_NoReplyRepeat  --> KIntState_DstIdle
            KTransit_NoReplyRepeat_DstError,                // KIntState_NoReplyRepeat  --> KIntState_DstError
            KTransit_NoReplyRepeat_Timeout,                 // KIntState_NoReplyRepeat  --> KIntState_Timeout
            /// <summary>
            /// This is the only move into Unauthorized, so a password mismatch can be reached only
            /// from NoReplyRepeat.
            /// </summary>
            KTransit_NoReplyRepeat_Unauthorized,            // KIntState_NoReplyRepeat  --> KIntState_Unauthorized
            KTransit_NoReplyRepeat_Unknown,                 // KIntState_NoReplyRepeat  --> KIntState_Unknown

            /// <summary>
            /// Not a transition. Because members count from 0, its value is the number of
            /// transitions before it, 46, and it sizes transDstInternal. New transitions belong
            /// above it.
            /// </summary>
            KNumTransit
        }

        /// <summary>
        /// Fine-grained state of one row. KIntState_Empty is member 0, the default, and the
        /// starting value of SrcIntStateType. FinishRow uses it to choose SetStatus_Empty over the
        /// transition-based status path.
        /// </summary>
        public enum StateTypeInternal
        {
            KIntState_Empty,                                // 初期値
            /// <summary>
            /// Each of the ten source states in StateTransitType has a move to Unknown, which makes
            /// it the catch-all target in transDstInternal.
            /// </summary>
            KIntState_Unknown,                              // 不明な値（エラー時などにセット）
            KIntState_SrcIdle,                              // 送信元アイドル
            KIntState_SrcError,                             // 送信元エラー
            KIntState_Busy,                                 // ビジー
            KIntState_MidIdle,                              // 中間アイドル
            KIntState_NoReply,                              // 応答なし
            KIntState_IdleRepeat,                           // アイドルのリピート
            KIntState_ErrorRepeat,                          // エラーのリピート
            KIntState_BusyRepeat,                           // ビジーのリピート
            KIntState_MidIdleRepeat,                        // 中間アイドルのリピート
            KIntState_NoReplyRepeat,                        // 応答なしのリピート
            /// <summary>
            /// Timeout and every state below it, along with Unknown and Empty, never appear as a
            /// source in StateTransitType. No transition in the table leads out of them.
            /// </summary>
            KIntState_Timeout,                              // タイムアウト
            KIntState_DstIdle,                              // 目的地アイドル
            KIntState_DstError,                             // 目的地エラー
            KIntState_Unauthorized,                         // パスワード不一致
        }

        /// <summary>
        /// Coarse state held in StateType. KState_Unknown is member 0 and the initial value. Both
        /// StateType-based status switches send it, KState_NoReply and KState_Unauthorized to their
        /// default branch, which gives KMessage_Unknown.
        /// </summary>
        public enum UpdateStateType
        {
            KState_Unknown,                                 // Unknown
            KState_Idle,                                    // 待機中
            KState_Busy,                                    // 処理中
            KState_Error,                                   // エラー
            KState_NoReply,                                 // 応答なし
            KState_Unauthorized,                            // パスワード不一致
        }

        /// <summary>
        /// Coarse results grouped the same way as StateTransitType, one group per internal source
        /// state. No constant here yields KState_Unknown. These are compile-time constants, so
        /// their values are copied into any assembly that uses them, and changing one means
        /// rebuilding those assemblies.
        /// </summary>
        public const UpdateStateType KTransDst_SrcIdle_Busy = UpdateStateType.KState_Busy;
        public const UpdateStateType KTransDst_SrcIdle_Error = UpdateStateType.KState_Error;
        public const UpdateStateType KTransDst_SrcIdle_Idle = UpdateStateType.KState_Idle;

        public const UpdateStateType KTransDst_IdleRepeat_Idle = UpdateStateType.KState_Idle;
        public const UpdateStateType KTransDst_IdleRepeat_Busy = UpdateStateType.KState_Busy;
        public const UpdateStateType KTransDst_IdleRepeat_Error = UpdateStateType.KState_Error;

        public const UpdateStateType KTransDst_SrcError_Busy = UpdateStateType.KState_Busy;
        public const UpdateStateType KTransDst_SrcError_Error = UpdateStateType.KState_Error;

        public const UpdateStateType KTransDst_ErrorRepeat_Error = UpdateStateType.KState_Error;
        public const UpdateStateType KTransDst_ErrorRepeat_Busy = UpdateStateType.KState_Busy;

        public const UpdateStateType KTransDst_Busy_Idle = UpdateStateType.KState_Idle;
        public const UpdateStateType KTransDst_Busy_NoReply = UpdateStateType.KState_NoReply;
        public const UpdateStateType KTransDst_Busy_Error = UpdateStateType.KState_Error;
        public const UpdateStateType KTransDst_Busy_Busy = UpdateStateType.KState_Busy;

        public const UpdateStateType KTransDst_BusyRepeat_Busy = UpdateStateType.KState_Busy;
        public const UpdateStateType KTransDst_BusyRepeat_Idle = UpdateStateType.KState_Idle;
        public const UpdateStateType KTransDst_BusyRepeat_NoReply = UpdateStateType.KState_NoReply;
        public const UpdateStateType KTransDst_BusyRepeat_Error = UpdateStateType.KState_Error;

        public const UpdateStateType KTransDst_MidIdle_NoReply = UpdateStateType.KState_NoReply;
        public const UpdateStateType KTransDst_MidIdle_Error = UpdateStateType.KState_Error;
        public const UpdateStateType KTransDst_MidIdle_Idle = UpdateStateType.KState_Idle;

        public const UpdateStateType KTransDst_MidIdleRepeat_Idle = UpdateStateType.KState_Idle;
        public const UpdateStateType KTransDst_MidIdleRepeat_NoReply = UpdateStateType.KState_NoReply;
        public const UpdateStateType KTransDst_MidIdleRepeat_Error = UpdateStateType.KState_Error;

        public const UpdateStateType KTransDst_NoReply_Idle = UpdateStateType.KState_Idle;
        public const UpdateStateType KTransDst_NoReply_Error = UpdateStateType.KState_Error;
        public const UpdateStateType KTransDst_NoReply_NoReply = UpdateStateType.KState_NoReply;

        public const UpdateStateType KTransDst_NoReplyRepeat_NoReply = UpdateStateType.KState_NoReply;
        public const UpdateStateType KTransDst_NoReplyRepeat_Idle = UpdateStateType.KState_Idle;
        public const UpdateStateType KTransDst_NoReplyRepeat_Error = UpdateStateType.KState_Error;
        /// <summary>
        /// The only constant that yields KState_Unauthorized, which lines up with the single
        /// Unauthorized move in StateTransitType.
        /// </summary>
        public const UpdateStateType KTransDst_NoReplyRepeat_Unauthorized = UpdateStateType.KState_Unauthorized;

        /// <summary>
        /// The constructor sets this to the instance itself. The setter is public, so it holds
        /// whatever was assigned last.
        /// </summary>
        public FirmwareInfo This { get; set; }

        /// <summary>
        /// FinishRow clears this, together with IsEnabled, when the row fails its MAC address or
        /// path check.
        /// </summary>
        public ReactiveProperty<Boolean> IsSelected { get; set; } = new ReactiveProperty<Boolean>(false, mode: ReactivePropertyMode.DistinctUntilChanged);
        public FirmwareInfoName Name { get; set; } = new FirmwareInfoName();
        public ReactiveProperty<String> ModelName { get; set; } = new ReactiveProperty<String>("", mode: ReactivePropertyMode.DistinctUntilChanged);
        public ReactiveProperty<String> Version { get; set; } = new ReactiveProperty<String>("", mode: ReactivePropertyMode.DistinctUntilChanged);
        public ReactiveProperty<String> Status { get; set; } = new ReactiveProperty<String>("", mode: ReactivePropertyMode.DistinctUntilChanged);

        /// <summary>
        /// Starts at 0. At the start of each round for this row, GetListMain sets it to 6, one per
        /// query that TryInq issues, under _lockCountFinishRow.
        /// </summary>
        public ReactiveProperty<Int32> CountFinishRow { get; set; } = new ReactiveProperty<Int32>(0, mode: ReactivePropertyMode.DistinctUntilChanged);

        /// <summary>
        /// FinishRow needs both of these to be true for any Signal other than "D". If either is
        /// false, the row is disabled and deselected.
        /// </summary>
        public ReactiveProperty<Boolean> SuccessMacAddress { get; set; } = new ReactiveProperty<Boolean>(false, mode: ReactivePropertyMode.DistinctUntilChanged);
        public ReactiveProperty<Boolean> SuccessPath { get; set; } = new ReactiveProperty<Boolean>(false, mode: ReactivePropertyMode.DistinctUntilChanged);
        /// <summary>
        /// Once both checks above pass, FinishRow gives "R" when IsActive is false. Otherwise it
        /// gives "Y" when MuteForCgi is true, and "G" in all other cases.
        /// </summary>
        public ReactiveProperty<Boolean> IsActive { get; set; } = new ReactiveProperty<Boolean>(false, mode: ReactivePropertyMode.DistinctUntilChanged);
        public ReactiveProperty<Boolean> MuteForCgi { get; set; } = new ReactiveProperty<Boolean>(false, mode: ReactivePropertyMode.DistinctUntilChanged);

        /// <summary>
        /// Starts at KState_Unknown, so a row whose coarse state is never set shows the Unknown
        /// message.
        /// </summary>
        public ReactiveProperty<UpdateStateType> StateType { get; set; } = new ReactiveProperty<UpdateStateType>(UpdateStateType.KState_Unknown, mode: ReactivePropertyMode.DistinctUntilChanged);

        /// <summary>
        /// FinishRow sets this true only for a row that passed its checks while ExceededSelection
        /// is false. When the limit is exceeded, the current value is left unchanged.
        /// </summary>
        public ReactiveProperty<Boolean> IsEnabled { get; set; } = new ReactiveProperty<Boolean>(false, mode: ReactivePropertyMode.DistinctUntilChanged);

        /// <summary>
        /// While this is still KIntState_Empty, FinishRow builds Status from StateType alone. Any
        /// other value first checks for Timeout, Unauthorized, Unknown and the DstIdle success
        /// case.
        /// </summary>
        public ReactiveProperty<StateTypeInternal> SrcIntStateType { get; set; } = new ReactiveProperty<StateTypeInternal>(StateTypeInternal.KIntState_Empty, mode: ReactivePropertyMode.DistinctUntilChanged);

        public ReactiveProperty<Int64> EndOfTimeoutTick { get; set; } = new ReactiveProperty<Int64>(0, mode: ReactivePropertyMode.DistinctUntilChanged);

        public ReactiveProperty<Boolean> IsFinish { get; set; } = new ReactiveProperty<Boolean>(false, mode: ReactivePropertyMode.DistinctUntilChanged);
        public ReactiveProperty<Boolean> IsSuccessExecMultipart { get; set; } = new ReactiveProperty<Boolean>(false, mode: ReactivePropertyMode.DistinctUntilChanged);
        public ReactiveProperty<Boolean> IsSuccessExecSetUpdate { get; set; } = new ReactiveProperty<Boolean>(false, mode: ReactivePropertyMode.DistinctUntilChanged);

        /// <summary>
        /// Per-instance table indexed by (Int32)StateTransitType, where each slot holds the
        /// internal state that transition reaches. Its length is KNumTransit, 46. For example,
        /// KTransit_Busy_NoReply is index 17 and holds KIntState_NoReply. The field is public and
        /// writable, so code elsewhere can change a row's entries.
        /// </summary>
        public StateTypeInternal[] transDstInternal = new StateTypeInternal[(Int32)StateTransitType.KNumTransit];
        /// <summary>
        /// Fills each of the 46 slots once, one line per StateTransitType member. A member added to
        /// the enum without a matching line here keeps the array default, KIntState_Empty, because
        /// that is member 0.
        /// </summary>
        void SetTransDstInternal()
        {
            transDstInternal[(Int32)StateTransitType.KTransit_SrcIdle_Busy] = StateTypeInternal.KIntState_Busy;
            transDstInternal[(Int32)StateTransitType.KTransit_SrcIdle_DstError] = StateTypeInternal.KIntState_DstError;
            transDstInternal[(Int32)StateTransitType.KTransit_SrcIdle_IdleRepeat] = StateTypeInternal.KIntState_IdleRepeat;
            transDstInternal[(Int32)StateTransitType.KTransit_SrcIdle_Unknown] = StateTypeInternal.KIntState_Unknown;
            transDstInternal[(Int32)StateTransitType.KTransit_IdleRepeat_IdleRepeat] = StateTypeInternal.KIntState_IdleRepeat;
            transDstInternal[(Int32)StateTransitType.KTransit_IdleRepeat_Busy] = StateTypeInternal.KIntState_Busy;
            transDstInternal[(Int32)StateTransitType.KTransit_IdleRepeat_DstError] = StateTypeInternal.KIntState_DstError;
            transDstInternal[(Int32)StateTransitType.KTransit_IdleRepeat_Timeout] = StateTypeInternal.KIntState_Timeout;
            transDstInternal[(Int32)StateTransitType.KTransit_IdleRepeat_Unknown] = StateTypeInternal.KIntState_Unknown;
            transDstInternal[(Int32)StateTransitType.KTransit_SrcError_Busy] = StateTypeInternal.KIntState_Busy;
            transDstInternal[(Int32)StateTransitType.KTransit_SrcError_ErrorRepeat] = StateTypeInternal.KIntState_ErrorRepeat;
            transDstInternal[(Int32)StateTransitType.KTransit_SrcError_Unknown] = StateTypeInternal.KIntState_Unknown;
            transDstInternal[(Int32)StateTransitType.KTransit_ErrorRepeat_ErrorRepeat] = StateTypeInternal.KIntState_ErrorRepeat;
            transDstInternal[(Int32)StateTransitType.KTransit_ErrorRepeat_Busy] = StateTypeInternal.KIntState_Busy;
            transDstInternal[(Int32)StateTransitType.KTransit_ErrorRepeat_Timeout] = StateTypeInternal.KIntState_Timeout;
            transDstInternal[(Int32)StateTransitType.KTransit_ErrorRepeat_Unknown] = StateTypeInternal.KIntState_Unknown;
            transDstInternal[(Int32)StateTransitType.KTransit_Busy_MidIdle] = StateTypeInternal.KIntState_MidIdle;
            transDstInternal[(Int32)StateTransitType.KTransit_Busy_NoReply] = StateTypeInternal.KIntState_NoReply;
            transDstInternal[(Int32)StateTransitType.KTransit_Busy_DstError] = StateTypeInternal.KIntState_DstError;
            transDstInternal[(Int32)StateTransitType.KTransit_Busy_BusyRepeat] = StateTypeInternal.KIntState_BusyRepeat;
            transDstInternal[(Int32)StateTransitType.KTransit_Busy_Unknown] = StateTypeInternal.KIntState_Unknown;
            transDstInternal[(Int32)StateTransitType.KTransit_BusyRepeat_BusyRepeat] = StateTypeInternal.KIntState_BusyRepeat;
            transDstInternal[(Int32)StateTransitType.KTransit_BusyRepeat_MidIdle] = StateTypeInternal.KIntState_MidIdle;
            transDstInternal[(Int32)StateTransitType.KTransit_BusyRepeat_NoReply] = StateTypeInternal.KIntState_NoReply;
            transDstInternal[(Int32)StateTransitType.KTransit_BusyRepeat_DstError] = StateTypeInternal.KIntState_DstError;
            transDstInternal[(Int32)StateTransitType.KTransit_BusyRepeat_Timeout] = StateTypeInternal.KIntState_Timeout;
            transDstInternal[(Int32)StateTransitType.KTransit_BusyRepeat_Unknown] = StateTypeInternal.KIntState_Unknown;
            transDstInternal[(Int32)StateTransitType.KTransit_MidIdle_NoReply] = StateTypeInternal.KIntState_NoReply;
            transDstInternal[(Int32)StateTransitType.KTransit_MidIdle_DstError] = StateTypeInternal.KIntState_DstError;
            transDstInternal[(Int32)StateTransitType.KTransit_MidIdle_MidIdleRepeat] = StateTypeInternal.KIntState_MidIdleRepeat;
            transDstInternal[(Int32)StateTransitType.KTransit_MidIdle_Unknown] = StateTypeInternal.KIntState_Unknown;
            transDstInternal[(Int32)StateTransitType.KTransit_MidIdleRepeat_MidIdleRepeat] = StateTypeInternal.KIntState_MidIdleRepeat;
            transDstInternal[(Int32)StateTransitType.KTransit_MidIdleRepeat_NoReply] = StateTypeInternal.KIntState_NoReply;
            transDstInternal[(Int32)StateTransitType.KTransit_MidIdleRepeat_DstError] = StateTypeInternal.KIntState_DstError;
            transDstInternal[(Int32)StateTransitType.KTransit_MidIdleRepeat_Timeout] = StateTypeInternal.KIntState_Timeout;
            transDstInternal[(Int32)StateTransitType.KTransit_MidIdleRepeat_Unknown] = StateTypeInternal.KIntState_Unknown;
            transDstInternal[(Int32)StateTransitType.KTransit_NoReply_DstIdle] = StateTypeInternal.KIntState_DstIdle;
            transDstInternal[(Int32)StateTransitType.KTransit_NoReply_DstError] = StateTypeInternal.KIntState_DstError;
            transDstInternal[(Int32)StateTransitType.KTransit_NoReply_NoReplyRepeat] = StateTypeInternal.KIntState_NoReplyRepeat;
            transDstInternal[(Int32)StateTransitType.KTransit_NoReply_Unknown] = StateTypeInternal.KIntState_Unknown;
            transDstInternal[(Int32)StateTransitType.KTransit_NoReplyRepeat_NoReplyRepeat] = StateTypeInternal.KIntState_NoReplyRepeat;
            transDstInternal[(Int32)StateTransitType.KTransit_NoReplyRepeat_DstIdle] = StateTypeInternal.KIntState_DstIdle;
            transDstInternal[(Int32)StateTransitType.KTransit_NoReplyRepeat_DstError] = StateTypeInternal.KIntState_DstError;
            transDstInternal[(Int32)StateTransitType.KTransit_NoReplyRepeat_Timeout] = StateTypeInternal.KIntState_Timeout;
            transDstInternal[(Int32)StateTransitType.KTransit_NoReplyRepeat_Unauthorized] = StateTypeInternal.KIntState_Unauthorized;
            transDstInternal[(Int32)StateTransitType.KTransit_NoReplyRepeat_Unknown] = StateTypeInternal.KIntState_Unknown;
        }

        /// <summary>
        /// Order matters here: This and the transition table are set before the callback runs, so
        /// the callback receives a fully built row. A null callback throws NullReferenceException,
        /// but only after that setup is done.
        /// </summary>
        public FirmwareInfo(Action<FirmwareInfo> callback)
        {
            This = this;

            SetTransDstInternal();

            callback(this);
        }

    }

    /// <summary>
    /// Holds the single collection of rows for the list. The field is readonly and created in the
    /// constructor, so FirmwareData returns the same instance on every call and callers share it
    /// rather than getting a copy.
    /// </summary>
    public class FirmwareModel
    {

        readonly ReactiveCollection<FirmwareInfo> _firmwareData;

        public FirmwareModel()
        {
            _firmwareData = new ReactiveCollection<FirmwareInfo>();
        }

        public ReactiveCollection<FirmwareInfo> FirmwareData()
        {
            return _firmwareData;
        }

    }

}
