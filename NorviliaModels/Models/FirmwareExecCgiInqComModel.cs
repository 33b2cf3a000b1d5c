/*
 * Shared base for firmware status inquiries. A subclass picks the inquiry kind, and the base keeps
 * one AsCgiManagerInq per target slot in _cgiInq, sends an "update" inquiry through it, and turns
 * each HTTP reply into a FirmwareInfo state. Completion is counted at two levels. Each row's
 * CountFinishRow drops by one per reply and calls FinishRow at zero, and _countFinishAll is
 * decremented through DecCountAll, which calls FinishAll at zero. The subclass must allocate
 * _cgiInq and set both counters before sending, because the reply callbacks read them.
 */
using Norvilia.Services;
using System;
using System.Collections.Generic;
using System.Net;

namespace Norvilia.Models
{
    /// <summary>
    /// FirmwareExecCgiInqComModel
    /// </summary>
    public abstract class FirmwareExecCgiInqComModel
    {
        #region 定数
        /// <summary>
        /// 場合分け
        /// </summary>
        public enum CgiInqType
        {
            /// <summary>
            /// ポーリング
            /// </summary>
            KCgiInq_Polling,
        }

        /// <summary>
        /// ポーリング種別
        /// </summary>
        protected enum PollingType
        {
            /// <summary>
            /// Update情報取得
            /// </summary>
            KInq_Update,

            /// <summary>
            /// ポーリング数
            /// </summary>
            KNum_PollingType
        }
        /// <summary>
        /// ポーリング種別数
        /// </summary>
        protected const int KNumPollingType = (int)PollingType.KNum_PollingType;

        /// <summary>
        /// state.（状態:Idle）
        /// </summary>
        protected const string KState_Idle = "idle";

        /// <summary>
        /// state.（状態:Idle以外）
        /// </summary>
        protected const string KState_Busy = "busy";

        /// <summary>
        /// state.（状態:Error）
        /// </summary>
        protected const string KState_Error = "error";
        #endregion

        #region メンバ変数
        /// <summary>
        /// normal firmware
        /// </summary>
        protected readonly FirmwareModel _firmwareModel;

        /// <summary>
        /// json
        /// </summary>
        protected readonly CommonJsonModel _jsonModel;

        /// <summary>
        /// cryptky
        /// </summary>
        protected readonly CommonPasswordModel _commonCryptokeyModel;

        /// <summary>
        /// cgi
        /// </summary>
        protected AsCgiManagerInq[] _cgiInq;

        /// <summary>
        /// 終了完了数
        /// </summary>
        protected int _countFinishAll;

        /// <summary>
        /// Timeout
        /// </summary>
        protected const int KTimeout = 1000;

        /// <summary>
        /// lock:countFinishAll
        /// </summary>
        protected readonly object _lockCountFinishAll = new object();

        /// <summary>
        /// lock:countFinishRow
        /// </summary>
        protected readonly object _lockCountFinishRow = new object();
        #endregion

        #region 継承先からのアクセス用
        /// <summary>種別</summary>
        /// <returns>result</returns>
        public abstract CgiInqType Type();

        /// <summary>一行分終了</summary>
        /// <param name="firmwareInfo"></param>
        protected abstract void FinishRow(FirmwareInfo firmwareInfo);

        /// <summary>全行終了</summary>
        protected abstract void FinishAll();

        /// <summary>Update情報取得：データセット</summary>
        /// <param name="dic"></param>
        /// <param name="firmwareInfo"></param>
        protected abstract void SetData_Update(Dictionary<string, string> dic, FirmwareInfo firmwareInfo);
        #endregion

        #region コンストラクタ
        /// <summary>constructor</summary>
        /// <param name="firmwareModel"></param>
        /// <param name="jsonModel"></param>
        /// <param name="commonCryptokeyModel"></param>
        public FirmwareExecCgiInqComModel(FirmwareModel firmwareModel, CommonJsonModel jsonModel, CommonPasswordModel commonCryptokeyModel)
        {
            // The three shared models are only stored here; _cgiInq stays null until a subclass
            // allocates it.
            _firmwareModel = firmwareModel;
            _jsonModel = jsonModel;
            _commonCryptokeyModel = commonCryptokeyModel;
        }
        #endregion

        #region 内部アクセス用

        /// <summary>INQ初期化</summary>
        /// <param name="cgiIdx"></param>
        /// <param name="ipAddress"></param>
        /// <param name="user"></param>
        /// <param name="pass"></param>
        protected void InitInq(int cgiIdx, string ipAddress, string user, string pass)
        {
            bool isPolling = false;
            // Type() is dispatched to the subclass, so the polling flag given to AsCgiManagerInq
            // follows the subclass's kind; FirmwareExecPollingModel returns KCgiInq_Polling and
            // therefore always gets true.
            if (Type() == CgiInqType.KCgiInq_Polling)
            {
                isPolling = true;
            }

            int timeout = KTimeout;

            // An existing manager in the slot is kept, so the address and credentials passed here
            // only take effect the first time a slot is filled, and later cycles reuse that
            // manager.
            if (_cgiInq[cgiIdx] == null)
            {
                _cgiInq[cgiIdx] = new AsCgiManagerInq(ipAddress, timeout, user, pass, isPolling);
            }
        }

        /// <summary>INQ実施</summary>
        /// <param name="cgiIdx"></param>
        /// <param name="firmwareInfo"></param>
        protected void TryInq_Update(int cgiIdx, FirmwareInfo firmwareInfo)
        {
            // The reply to the "update" inquiry is routed to Responce_Update together with the row
            // captured by the lambda, so each reply updates its own row.
            string inqType = "update";
            // Exceptions thrown while issuing the inquiry are caught and ignored here; this method
            // itself never touches either counter.
            try
            {
                _cgiInq[cgiIdx].Inq(inqType, (statusCode, dic) =>
                {
                    Responce_Update(statusCode, dic, firmwareInfo);
                });
            }
            catch (Exception)
            {
                // NOP
            }
        }

        /// <summary>INQ 応答受信:update</summary>
        /// <param name="statusCode"></param>
        /// <param name="dic"></param>
        /// <param name="firmwareInfo"></param>
        private void Responce_Update(HttpStatusCode statusCode, Dictionary<string, string> dic, FirmwareInfo firmwareInfo)
        {
            // OK hands the key/value pairs to the subclass's SetData_Update; 408 maps to NoReply,
            // 401 to Unauthorized, and any other status (for example 500) to Unknown without
            // reading dic.
            if (statusCode == HttpStatusCode.OK)
            {
                // 成功
                SetData_Update(dic, firmwareInfo);
            }
            else if (statusCode == HttpStatusCode.RequestTimeout)
            {
                // no reply
                firmwareInfo.StateType.Value = FirmwareInfo.UpdateStateType.KState_NoReply;
            }
            else if (statusCode == HttpStatusCode.Unauthorized)
            {
                // unauthorized
                firmwareInfo.StateType.Value = FirmwareInfo.UpdateStateType.KState_Unauthorized;

            }
            else
            {
                // error
                firmwareInfo.StateType.Value = FirmwareInfo.UpdateStateType.KState_Unknown;
            }

            // Every branch above reaches this call, so a failed or timed-out reply still counts
            // toward finishing the row.
            DecCountRow(firmwareInfo);
        }

        /// <summary>応答情報数デクリメント</summary>
        /// <param name="firmwareInfo"></param>
        private void DecCountRow(FirmwareInfo firmwareInfo)
        {
            int countFinishRow;

            // The decrement and the read share one lock so concurrent replies each see a
            // consistent value; FinishRow is then called outside the lock.
            lock (_lockCountFinishRow)
            {
                // The counter never goes below zero: with CountFinishRow at 1, a reply makes it 0
                // and calls FinishRow, while a reply arriving at 0 leaves it at 0 and also reaches
                // FinishRow.
                if (firmwareInfo.CountFinishRow.Value > 0)
                {
                    firmwareInfo.CountFinishRow.Value--;
                }

                countFinishRow = firmwareInfo.CountFinishRow.Value;
            }

            if (countFinishRow == 0)
            {
                FinishRow(firmwareInfo);
            }
        }

        /// <summary>カウントデクリメント</summary>
        protected void DecCountAll()
        {
            // Same pattern as DecCountRow for the whole batch: the subclass calls this once per
            // finished row (the polling model does so from FinishRow), and whichever call reads
            // zero runs FinishAll outside the lock.
            int countFinishAll;

            lock (_lockCountFinishAll)
            {
                if (_countFinishAll > 0)
                {
                    _countFinishAll--;
                }

                countFinishAll = _countFinishAll;
            }

            // With _countFinishAll at 2, the first call leaves 1 and returns; the second leaves 0
            // and runs FinishAll.
            if (countFinishAll == 0)
            {
                FinishAll();
            }
        }
        #endregion
    }
}
