/*
 * Queries each listed device over CGI and folds the answers into that device's FirmwareInfo row. A
 * subclass allocates _cgiInq and sets each row's CountFinishRow to the number of queries and
 * _countFinishAll to the number of rows. It then calls InitInq and the TryInq_ methods for each
 * row. Every response handler writes its fields and calls DecCountRow; when a row's counter
 * reaches zero, FinishRow runs, and FirmwareCgiInqModel's FinishRow calls DecCountAll, whose zero
 * triggers FinishAll. CorrectExceededSelection and CheckEnableFirmwareButton derive the shared
 * button state from the selected rows.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.NetworkInformation;
using System.Reactive;
using System.Reactive.Linq;
using System.Threading;
using Reactive.Bindings;
using Norvilia.Services;
using System.Diagnostics.Contracts;

namespace Norvilia.Models
{
    public abstract class FirmwareCgiInqComModel
    {
        /// <summary>
        /// Returned by Type(); InitInq gives each new manager polling mode only when the value is
        /// KCgiInq_Polling.
        /// </summary>
        public enum CgiInqType {
            KCgiInq_Init,               // 画面更新
            KCgiInq_Polling             // 定期ポーリング
        }

        /// <summary>
        /// The last member is a count sentinel, so a query added before it raises KNumInqType; each
        /// row's counter comes from that count and must equal the number of handlers that call
        /// DecCountRow.
        /// </summary>
        protected enum InqType {
            KInq_Network,               // ネットワーク情報の取得
            KInq_MicInformation,        // MIC情報の取得
            KInq_MicSetting,            // MIC設定の取得
            KInq_System,                // システム情報の取得
            KInq_Ch1OutputSetting,      // 出力設定の取得
            KInq_Update,                // アップデート状態の取得
            KNum_InqType                // 要求数
        };

        protected enum PollingType {
            KInq_Network,               // ネットワーク情報の取得
            KInq_MicInformation,        // MIC情報の取得
            KInq_MicSetting,            // MIC設定の取得
            KInq_System,                // システム情報の取得
            KInq_Ch1OutputSetting,      // 出力設定の取得
            KInq_Update,                // アップデート状態の取得
            KNum_PollingType            // 要求数
        };

        /// <summary>
        /// Both are 6 with the current members; FirmwareCgiInqModel loads KNumInqType into each
        /// row's CountFinishRow, one unit for each of the six queries sent per row.
        /// </summary>
        protected const int KNumInqType = (int)InqType.KNum_InqType;
        protected const int KNumPollingType = (int)PollingType.KNum_PollingType;

        /// <summary>
        /// Status texts; FirmwareCgiInqModel's FinishRow writes KMessage_Idle, KMessage_Busy or
        /// KMessage_Unknown into a row's Status.
        /// </summary>
        public const string KMessage_Unknown = "Other error";
        public const string KMessage_Idle = "OK";
        public const string KMessage_Busy = "Busy";
        public const string KMessage_Error = "Failed";
        public const string KMessage_Success = "Success";
        public const string KMessage_Timeout = "Timeout";
        public const string KMessage_Unauthorized = "Unauthorized";
        public const string KMessage_ExecMultipart = "Uploading";
        public const string KMessage_ExecStateBusy = "Installing";
        public const string KMessage_ExecStateNoReply = "Restarting";

        protected readonly FirmwareModel _firmwareModel;
        protected readonly CommonJsonModel _jsonModel;
        protected readonly CommonPasswordModel _commonCryptokeyModel;
        protected readonly FirmwareButtonEnableModel _firmwareButtonEnableModel;

        //サブスレッドのロック用
        protected readonly object _lockCountFinishAll = new object();
        /// <summary>
        /// A single lock shared by every row's CountFinishRow, not one per row.
        /// </summary>
        protected readonly object _lockCountFinishRow = new object();

        protected const int KTimeout = 1000;

        /// <summary>
        /// One manager per queried row, indexed by cgiIdx; the subclass allocates a fresh array,
        /// sized to the number of matching config entries, on each refresh.
        /// </summary>
        protected AsCgiManagerInq[] _cgiInq;
        /// <summary>
        /// Rows whose FinishRow has not yet run in the current refresh.
        /// </summary>
        protected int _countFinishAll;

        public FirmwareCgiInqComModel(FirmwareModel firmwareModel,
                                      CommonJsonModel jsonModel,
                                      CommonPasswordModel commonCryptokeyModel,
                                      FirmwareButtonEnableModel firmwareButtonEnableModel)
        {
            _firmwareModel              = firmwareModel;
            _jsonModel                  = jsonModel;
            _commonCryptokeyModel       = commonCryptokeyModel;
            _firmwareButtonEnableModel  = firmwareButtonEnableModel;
        }

        public abstract CgiInqType Type();
        protected abstract void FinishRow( FirmwareInfo firmwareInfo );
        protected abstract void FinishAll();

        /// <summary>
        /// Creates a manager only when the slot is empty, so a second call for the same index keeps
        /// the existing manager with its original address and credentials.
        /// </summary>
        protected void InitInq(int cgiIdx, string ipAddress, string user, string pass)
        {
            // ポーリング時のみ表情を認証処理
            bool isPolling = false;
            if ( Type() == CgiInqType.KCgiInq_Polling ) isPolling = true;
            const int timeout = KTimeout;
            if ( _cgiInq[cgiIdx] == null ) {
                _cgiInq[cgiIdx] = new AsCgiManagerInq( ipAddress, timeout, user, pass, isPolling );
            }
        }

        /// <summary>
        /// The lambda captures macAddress and firmwareInfo so the response is checked against this
        /// row; an exception from Inq is caught, so the remaining TryInq_ calls for the row still
        /// run.
        /// </summary>
        protected void TryInq_Network(int cgiIdx, string macAddress, FirmwareInfo firmwareInfo)
        {
            const string command = "network";

            try {
                {
                    _cgiInq[cgiIdx].Inq(command, (statusCode, dic) => {
                        Responce_Network(statusCode, dic, macAddress, firmwareInfo);
                    });
                }
            }
            catch (Exception) {
            }
        }

        /// <summary>
        /// The three expected paths travel with the request so the handler can compare them with
        /// the paths the device reports.
        /// </summary>
        protected void TryInq_MicInformation(int cgiIdx, string pathOne, string pathTwo, string pathThree, FirmwareInfo firmwareInfo)
        {
            const string command = "mic-information";

            try {
                {
                    _cgiInq[cgiIdx].Inq(command, (statusCode, dic) => {
                        Responce_MicInformation(statusCode, dic, pathOne, pathTwo, pathThree, firmwareInfo);
                    });
                }
            }
            catch (Exception) {
            }
        }

        protected void TryInq_MicSetting(int cgiIdx, FirmwareInfo firmwareInfo)
        {
            const string command = "mic-setting";

            try {
                {
                    _cgiInq[cgiIdx].Inq(command, (statusCode, dic) => {
                        Responce_MicSetting(statusCode, dic, firmwareInfo);
                    });
                }
            }
            catch (Exception) {
            }
        }

        protected void TryInq_System(int cgiIdx, FirmwareInfo firmwareInfo)
        {
            const string command = "system";

            try {
                {
                    _cgiInq[cgiIdx].Inq(command, (statusCode, dic) => {
                        Responce_System(statusCode, dic, firmwareInfo);
                    });
                }
            }
            catch (Exception) {
            }
        }

        protected void TryInq_Ch1OutputSetting(int cgiIdx, FirmwareInfo firmwareInfo)
        {
            const string command = "ch1-output-setting";

            try {
                {
                    _cgiInq[cgiIdx].Inq(command, (statusCode, dic) => {
                        Responce_Ch1OutputSetting(statusCode, dic, firmwareInfo);
                    });
                }
            }
            catch (Exception) {
            }
        }

        /// <summary>
        /// Its handler also writes StateType on failure, which FinishRow and
        /// CheckEnableFirmwareButton later read.
        /// </summary>
        protected void TryInq_Update(int cgiIdx, FirmwareInfo firmwareInfo)
        {
            const string command = "update";

            try {
                {
                    _cgiInq[cgiIdx].Inq(command, (statusCode, dic) => {
                        Responce_Update(statusCode, dic, firmwareInfo);
                    });
                }
            }
            catch (Exception) {
            }
        }

        /// <summary>
        /// Colons in the reported MAC are replaced by hyphens before an exact, case-sensitive
        /// comparison with the configured value; a missing key or any difference sets
        /// SuccessMacAddress to false, which FinishRow treats as disconnected.
        /// </summary>
        private void SetData_Network(Dictionary<string, string> dic, string macAddress, FirmwareInfo firmwareInfo)
        {
            string responseMac = null;
            if ( dic.ContainsKey( "MacAddress" )) {
                responseMac = dic["MacAddress"];
            }
            if ( responseMac != null && macAddress == responseMac.Replace(":", "-") ) {
                firmwareInfo.SuccessMacAddress.Value = true;
            } else {
                firmwareInfo.SuccessMacAddress.Value = false;
            }
        }

        /// <summary>
        /// A missing MicPath1 or MicPath2 key counts as an empty string.
        /// </summary>
        private void SetData_MicInformation(Dictionary<string, string> dic, string pathOne, string pathTwo, string pathThree, FirmwareInfo firmwareInfo)
        {
            string micPath1 = "";
            if (dic.ContainsKey("MicPath1")) {
                micPath1 = dic["MicPath1"];
            }

            string micPath2 = "";
            if (dic.ContainsKey("MicPath2")) {
                micPath2 = dic["MicPath2"];
            }

            string micPath3 = "";
            // MicPath3 is read only when MicPath2 is non-empty. Example: the device reports
            // MicPath2 "" and MicPath3 "x"; micPath3 stays "", so the row matches only when
            // pathTwo and pathThree are both empty.
            if (micPath2 != "") {
                if (dic.ContainsKey("MicPath3")) {
                    micPath3 = dic["MicPath3"];
                }
            }

            if ((pathOne == micPath1) && (pathTwo == micPath2) && (pathThree == micPath3)) {
                firmwareInfo.SuccessPath.Value = true;
            } else {
                firmwareInfo.SuccessPath.Value = false;
            }

            // Copied only when present, otherwise the name built from the config file stays;
            // WriteConfigFile later stores this value back.
            if (dic.ContainsKey("MicName")) {
                firmwareInfo.Name.Name.Value = dic["MicName"];
            }
        }

        private void SetData_MicSetting(Dictionary<string, string> dic, FirmwareInfo firmwareInfo)
        {
            string micActive = null;
            if ( dic.ContainsKey( "MicActive" )) {
                micActive = dic["MicActive"];
            }

            // Only the exact lower-case "on" counts as active; a missing key or "On" gives false.
            if (micActive == "on") {
                firmwareInfo.IsActive.Value = true;
            } else {
                firmwareInfo.IsActive.Value = false;
            }
        }

        private void SetData_System(Dictionary<string, string> dic, FirmwareInfo firmwareInfo)
        {
            // Missing keys leave ModelName and Version as they were.
            if (dic.ContainsKey("ModelName")) {
                firmwareInfo.ModelName.Value = dic["ModelName"];
            }

            if (dic.ContainsKey("SoftVersion")) {
                firmwareInfo.Version.Value = dic["SoftVersion"];
            }
        }

        private void SetData_Ch1OutputSetting(Dictionary<string, string> dic, FirmwareInfo firmwareInfo)
        {
            string micMute = null;
            if ( dic.ContainsKey( "Ch1MicMute" )) {
                micMute = dic["Ch1MicMute"];
            }

            // As with MicActive, only the exact "on" sets MuteForCgi, which FinishRow uses to pick
            // the signal.
            if (micMute == "on") {
                firmwareInfo.MuteForCgi.Value = true;
            } else {
                firmwareInfo.MuteForCgi.Value = false;
            }
        }

        private void SetData_Update(Dictionary<string, string> dic, FirmwareInfo firmwareInfo)
        {
            string updateState = null;
            if ( dic.ContainsKey( "UpdateState" )) {
                updateState = dic["UpdateState"];
            }

            // A missing key or any value other than the three lower-case ones leaves
            // KState_Unknown, which FinishRow shows as KMessage_Unknown and
            // CheckEnableFirmwareButton treats as not ready.
            var stateType = FirmwareInfo.UpdateStateType.KState_Unknown;
            if (updateState != null) {
                switch (updateState) {
                case "idle":
                    stateType = FirmwareInfo.UpdateStateType.KState_Idle;
                    break;

                case "busy":
                    stateType = FirmwareInfo.UpdateStateType.KState_Busy;
                    break;

                case "error":
                    stateType = FirmwareInfo.UpdateStateType.KState_Error;
                    break;

                default:
                    break;
                }
            }

            firmwareInfo.StateType.Value = stateType;
        }

        /// <summary>
        /// A non-OK status marks the MAC check failed, so an unreachable device is shown as
        /// disconnected.
        /// </summary>
        private void Responce_Network(HttpStatusCode statusCode, Dictionary<string, string> dic, string macAddress, FirmwareInfo firmwareInfo)
        {
            const HttpStatusCode statusOk = HttpStatusCode.OK;

            if ( statusCode == statusOk ) {
                SetData_Network(dic, macAddress, firmwareInfo);
            } else {
                firmwareInfo.SuccessMacAddress.Value = false;
            }
            // DecCountRow runs whatever the status, so the row's counter still reaches zero when a
            // request fails.
            DecCountRow( firmwareInfo );
        }

        private void Responce_MicInformation(HttpStatusCode statusCode, Dictionary<string, string> dic, string pathOne, string pathTwo, string pathThree, FirmwareInfo firmwareInfo)
        {
            const HttpStatusCode statusOk = HttpStatusCode.OK;

            // On a non-OK status SuccessPath keeps its previous value.
            if ( statusCode == statusOk ) {
                SetData_MicInformation(dic, pathOne, pathTwo, pathThree, firmwareInfo);
            }
            DecCountRow( firmwareInfo );
        }

        private void Responce_MicSetting(HttpStatusCode statusCode, Dictionary<string, string> dic, FirmwareInfo firmwareInfo)
        {
            const HttpStatusCode statusOk = HttpStatusCode.OK;

            if ( statusCode == statusOk ) {
                SetData_MicSetting(dic, firmwareInfo);
            }
            DecCountRow( firmwareInfo );
        }

        private void Responce_System(HttpStatusCode statusCode, Dictionary<string, string> dic, FirmwareInfo firmwareInfo)
        {
            const HttpStatusCode statusOk = HttpStatusCode.OK;

            if ( statusCode == statusOk ) {
                SetData_System(dic, firmwareInfo);
            }
            DecCountRow( firmwareInfo );
        }

        private void Responce_Ch1OutputSetting(HttpStatusCode statusCode, Dictionary<string, string> dic, FirmwareInfo firmwareInfo)
        {
            const HttpStatusCode statusOk = HttpStatusCode.OK;

            if ( statusCode == statusOk ) {
                SetData_Ch1OutputSetting(dic, firmwareInfo);
            }
            DecCountRow( firmwareInfo );
        }

        private void Responce_Update(HttpStatusCode statusCode, Dictionary<string, string> dic, FirmwareInfo firmwareInfo)
        {
            const HttpStatusCode statusOk = HttpStatusCode.OK;

            if ( statusCode == statusOk ) {
                SetData_Update(dic, firmwareInfo);
            } else {
                // A failed request resets the state to unknown instead of keeping an earlier
                // reading.
                firmwareInfo.StateType.Value = FirmwareInfo.UpdateStateType.KState_Unknown;
            }
            DecCountRow( firmwareInfo );
        }

        /// <summary>
        /// Decrements under the shared row lock and reads the result before releasing it, then
        /// calls FinishRow outside the lock. Example: counter 6, six handler calls take it to 0,
        /// and only the sixth triggers FinishRow. A call that finds the counter already at 0 leaves
        /// it at 0 and triggers FinishRow again.
        /// </summary>
        private void DecCountRow(FirmwareInfo firmwareInfo)
        {
            int count;
            lock ( _lockCountFinishRow ) {
                if ( firmwareInfo.CountFinishRow.Value > 0 ) {
                    firmwareInfo.CountFinishRow.Value -= 1;
                } else {
                    _ = Type();
                }
                count = firmwareInfo.CountFinishRow.Value;
            }

            if ( count == 0 ) {
                FinishRow( firmwareInfo );
            }
        }

        /// <summary>
        /// Same pattern for the whole refresh: each FinishRow lowers _countFinishAll and FinishAll
        /// runs when it reads 0, including a call that finds it already at 0.
        /// </summary>
        protected void DecCountAll()
        {
            int count;
            lock ( _lockCountFinishAll ) {
                if ( _countFinishAll > 0 ) {
                    _countFinishAll -= 1;
                }
                count = _countFinishAll;
            }
            if ( count == 0 ) {
                FinishAll();
            }
        }

        /// <summary>
        /// Counts selected rows across the whole list; 10 or more sets ExceededSelection. Example:
        /// 10 selected gives true, 9 gives false. The firmware button is then recomputed.
        /// </summary>
        protected void CorrectExceededSelection()
        {
            var firmwareData = _firmwareModel.FirmwareData();
            var selectedCount = 0;
            foreach ( var info in firmwareData ) {
                if ( info.IsSelected.Value ) {
                    selectedCount += 1;
                }
            }
            if ( selectedCount >= 10 ) {
                _firmwareButtonEnableModel.ExceededSelection.Value = true;
            } else {
                _firmwareButtonEnableModel.ExceededSelection.Value = false;
            }

            CheckEnableFirmwareButton();
        }

        /// <summary>
        /// The button is enabled only when at least one row is selected and every selected row is
        /// Idle or Error; the first loop settles the case with no qualifying selection, the second
        /// rejects any selected row in another state.
        /// </summary>
        private void CheckEnableFirmwareButton()
        {
            var firmwareData = _firmwareModel.FirmwareData();
            var isEnable = false;
            foreach ( var info in firmwareData ) {
                if (info.IsSelected.Value) {
                    if ((info.StateType.Value == FirmwareInfo.UpdateStateType.KState_Idle) || (info.StateType.Value == FirmwareInfo.UpdateStateType.KState_Error)) {
                        isEnable = true;
                        break;
                    }
                }
            }

            if (isEnable == false) {
                _firmwareButtonEnableModel.IsEnableFirmwareButton.Value = false;
            } else {
                isEnable = true;
                foreach ( var info in firmwareData ) {
                    if ( info.IsSelected.Value ) {
                        // Example: two selected rows, one Idle and one Busy; the first loop set
                        // isEnable, and this loop finds Busy and clears it.
                        if ( info.StateType.Value != FirmwareInfo.UpdateStateType.KState_Idle && info.StateType.Value != FirmwareInfo.UpdateStateType.KState_Error ) {
                            isEnable = false;
                            break;
                        }
                    }
                }

                _firmwareButtonEnableModel.IsEnableFirmwareButton.Value = isEnable;
            }
        }
    }
}
