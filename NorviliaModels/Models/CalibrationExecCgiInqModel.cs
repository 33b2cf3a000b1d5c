/*
 * Asks the device behind each selected calibration row for its ch1-calibration state and its
 * ch1-output-setting, then publishes whether every selected row answered usably. Exec reads the
 * row list and the config file, pairs the nth config entry matching all three path strings with
 * the nth row, resolves that device's credentials, and sends both inquiries without waiting. Each
 * response callback decrements the row's CntFinishRowForExec; at zero the row is judged and a
 * shared counter, guarded by _lockCountFinishAll, is decremented. When that counter reaches zero,
 * FinishAll either sets IsSuccessExecCgiInq or hands control back to polling through PreRestart,
 * which is also taken when the config is missing or no row is selected.
 */
using Norvilia.Services;
using Reactive.Bindings;
using Reactive.Bindings.Extensions;
using System;
using System.Linq;
using System.Collections.Generic;
using System.Net;
using System.Reactive.Disposables;

namespace Norvilia.Models
{
    public class CalibrationExecCgiInqModel : IDisposable
    {
        /// <summary>
        /// Owns IsSuccessExecCgiInq, so the explicit Dispose releases its subscriptions.
        /// </summary>
        private readonly CompositeDisposable _disposables = new CompositeDisposable();
        //
        // Public functions.
        //
        public CalibrationExecCgiInqModel(
            CalibrationListFirstModel calibrationFirstModel,
            CommonJsonModel jsonModel,
            CommonPasswordModel commonCryptokeyModel,
            CalibrationExecRestartPollingModel execRestartPollingModel,
            MainPageProcessingModel processingModel)
        {
            _calibrationFirstModel = calibrationFirstModel;
            _jsonModel = jsonModel;
            _commonCryptokeyModel = commonCryptokeyModel;
            _execRestartPollingModel = execRestartPollingModel;
            _processingModel = processingModel;
            
            // Subscribers get the current value as soon as they subscribe, and afterwards only
            // changes are pushed, so the flag must drop to false before a run for a later true to
            // be seen.
            IsSuccessExecCgiInq = new ReactiveProperty<bool>(mode: ReactivePropertyMode.DistinctUntilChanged | ReactivePropertyMode.RaiseLatestValueOnSubscribe).AddTo(_disposables);
            IsSuccessExecCgiInq.Value = false;
        }
        void IDisposable.Dispose()
        {
            _disposables.Dispose();
        }

        /// <summary>
        /// True only after FinishAll found every selected row successful and none busy; Exec resets
        /// it to false at the start of each run.
        /// </summary>
        public ReactiveProperty<bool> IsSuccessExecCgiInq { get; set; }

        public void Exec(string pathOne, string pathTwo, string pathThree)
        {
            // The rows are copied into an array so they can be indexed by position while config
            // entries are paired with them.
            var calibrationFirstReactiveCollection = _calibrationFirstModel.CalibrationListFirstData();
            var calibrationFirstList = new CalibrationListFirstInfo[calibrationFirstReactiveCollection.Count];
            calibrationFirstReactiveCollection.CopyTo(calibrationFirstList, 0);

            var jsonInfo = _jsonModel.ReadConfigFile();
            // Without a config there is nothing to query, so polling is restarted at once and the
            // row flags from the previous run are left as they were.
            if (jsonInfo == null)
            {
                PreRestart();
                return;
            }

            // Clears every row's per-run results so that FinishRow and FinishAll cannot act on
            // flags left from an earlier run.
            foreach (var element in calibrationFirstReactiveCollection)
            {
                element.SuccessCalMode.Value = false;
                element.SuccessMute.Value = false;
                element.IsSuccessExecCgiInq.Value = false;
            }
            IsSuccessExecCgiInq.Value = false;

            // Sizes the manager array by the matching entries; with 5 entries of which 3 match the
            // paths, _cgiInq gets slots 0 to 2, indexed by calibrationIdx.
            int numSearch = 0;
            foreach (var jsonSearch in jsonInfo.Search)
            {
                if ((pathOne == jsonSearch.PathOne) && (pathTwo == jsonSearch.PathTwo) && (pathThree == jsonSearch.PathThree))
                {
                    numSearch++;
                }
            }
            // A new array on each Exec means every run creates its own inquiry managers; InitInq
            // fills a slot on first use.
            _cgiInq = new AsCgiManagerInq[numSearch];
            for (int cgiIdx = 0; cgiIdx < numSearch; cgiIdx++)
            {
                _cgiInq[cgiIdx] = null;
            }

            // Only selected rows paired with a matching entry get requests, so only they are
            // counted, under the lock because response callbacks decrement it from other threads.
            // With none, no response will ever reach FinishAll, so polling is restarted here.
            int numSelected = calibrationFirstList.Take(numSearch).Count(element => element.IsSelected.Value == true);
            lock (_lockCountFinishAll)
            {
                _countFinishAll = numSelected;
            }
            if (numSelected == 0)
            {
                PreRestart();
                return;
            }

            // calibrationIdx counts only matching entries, so the nth matching entry is paired
            // with the nth row of the list; entries beyond the last row are left out.
            int calibrationIdx = 0;
            foreach (var jsonSearch in jsonInfo.Search)
            {
                if ((pathOne == jsonSearch.PathOne) && (pathTwo == jsonSearch.PathTwo) && (pathThree == jsonSearch.PathThree))
                {
                    if (calibrationIdx >= calibrationFirstList.Length)
                    {
                        break;
                    }
                    if (calibrationFirstList[calibrationIdx].IsSelected.Value == true)
                    {
                        var ipAddress = jsonSearch.IpAddress;
                        var macAddress = jsonSearch.MacAddress;

                        // An entry marked default uses the shared username rather than its own.
                        string username;
                        if (jsonSearch.Username.IsDefault == true)
                        {
                            username = _commonCryptokeyModel.Username();
                        }
                        else
                        {
                            username = jsonSearch.Username.Username;
                        }

                        string cryptokey;
                        // SameAsAdmin entries use the shared cryptokey as is; the others store
                        // their own value encrypted, and it is decrypted with a key and IV derived
                        // from the shared cryptokey.
                        if (jsonSearch.Cryptokey.SameAsAdmin == true)
                        {
                            cryptokey = _commonCryptokeyModel.Cryptokey();
                        }
                        else
                        {
                            _commonCryptokeyModel.GenKeyFromPassword(_commonCryptokeyModel.Cryptokey(), out var cryptokeyTmp, out var ivTmp);
                            cryptokey = _commonCryptokeyModel.Decrypt(jsonSearch.Cryptokey.Cryptokey, cryptokeyTmp, ivTmp);
                        }

                        // calibrationIdx serves both as the row index and as the _cgiInq slot for
                        // this device.
                        ExecMain(calibrationIdx, ipAddress, username, cryptokey, calibrationFirstList[calibrationIdx]);
                    }
                    calibrationIdx++;
                }
            }
        }
        //
        // Private type.
        //
        private enum InqType : int
        {
            KInq_Ch1Calibration,
            KInq_Ch1OutputSetting,
            
            /// <summary>
            /// The count of inquiry kinds (2 here), used as the number of responses each row must
            /// receive before it is finished.
            /// </summary>
            KNum_InqType
        }
        //
        // Private functions.
        //
        private void ExecMain(int cgiIdx, string ipAddress, string user, string pass, CalibrationListFirstInfo calibrationFirstInfo)
        {
            // The pending count is set before any request is sent, so a response arriving early
            // still decrements from the full count of 2.
            calibrationFirstInfo.CntFinishRowForExec.Value = (int)InqType.KNum_InqType;

            InitInq(cgiIdx, ipAddress, user, pass);

            TryInq(cgiIdx, calibrationFirstInfo);
        }
        private void InitInq(int cgiIdx, string ipAddress, string user, string pass)
        {
            int timeout = KTimeout;

            // Reuses a manager already in this slot; the last constructor argument is false here.
            if (_cgiInq[cgiIdx] == null)
            {
                _cgiInq[cgiIdx] = new AsCgiManagerInq(ipAddress, timeout, user, pass, false);
            }
        }
        private void TryInq(int cgiIdx, CalibrationListFirstInfo calibrationFirstInfo)
        {
            // Both inquiries go out back to back, and their responses may come back in either
            // order through the callbacks.
            TryCalMode(cgiIdx, calibrationFirstInfo);

            TryMute(cgiIdx, calibrationFirstInfo);
        }
        private void TryCalMode(int cgiIdx, CalibrationListFirstInfo calibrationFirstInfo)
        {
            var path = "ch1-calibration";

            // The callback captures the row, so the response updates the row that was asked about.
            _cgiInq[cgiIdx].Inq(path, delegate (HttpStatusCode statusCode, Dictionary<string, string> dic)
            {
                ResponceCalMode(statusCode, dic, calibrationFirstInfo);
            });
        }
        /// <summary>
        /// Failure clears CalibrateBusy, reports a timeout apart from other errors and marks the
        /// row Failed; DecCountRow runs on both paths so a failed inquiry still finishes the row.
        /// </summary>
        private void ResponceCalMode(HttpStatusCode statusCode, Dictionary<string, string> dic, CalibrationListFirstInfo calibrationFirstInfo)
        {
            if (statusCode == HttpStatusCode.OK)
            {
                SetDataCalMode(dic, calibrationFirstInfo);
            }
            else
            {
                calibrationFirstInfo.CalibrateBusy.Value = false;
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
        /// SuccessCalMode depends only on Ch1CalibrationResult being present, whatever its value;
        /// "busy" still counts as answered but sets CalibrateBusy, which FinishAll treats as
        /// failure, and a missing key leaves SuccessCalMode false and marks the row Failed.
        /// </summary>
        private void SetDataCalMode(Dictionary<string, string> dic, CalibrationListFirstInfo calibrationFirstInfo)
        {
            string calibrationResult = null;
            if (dic.ContainsKey("Ch1CalibrationResult"))
            {
                calibrationResult = dic["Ch1CalibrationResult"];
            }

            if (calibrationResult != null)
            {
                calibrationFirstInfo.SuccessCalMode.Value = true;
            }

            if (calibrationResult == "busy")
            {
                calibrationFirstInfo.CalibrateBusy.Value = true;
                calibrationFirstInfo.Status.Value = KMessage_CalibrateBusy;
            }
            else
            {
                calibrationFirstInfo.CalibrateBusy.Value = false;
                if (calibrationResult != null)
                {
                    calibrationFirstInfo.Status.Value = KMessage_OK;
                }
                else
                {
                    calibrationFirstInfo.Status.Value = KMessage_ErrorResponse;
                    calibrationFirstInfo.ResultForPageTwo.Value = KMessage_Failed;
                }
            }
        }
        private readonly string KMessage_IpAddressIsnotAccessible = "IP address is not accessible.";
        private readonly string KMessage_ErrorResponse = "Error response";
        private readonly string KMessage_CalibrateBusy = "Busy";
        private readonly string KMessage_OK = "";
        private readonly string KMessage_Failed = "Failed";

        protected void TryMute(int cgiIdx, CalibrationListFirstInfo calibrationFirstInfo)
        {
            var path = "ch1-output-setting";

            _cgiInq[cgiIdx].Inq(path, delegate (HttpStatusCode statusCode, Dictionary<string, string> dic)
            {
                ResponceMute(statusCode, dic, calibrationFirstInfo);
            });
        }
        /// <summary>
        /// Same status handling as ResponceCalMode except that CalibrateBusy is not touched.
        /// </summary>
        private void ResponceMute(HttpStatusCode statusCode, Dictionary<string, string> dic, CalibrationListFirstInfo calibrationFirstInfo)
        {
            if (statusCode == HttpStatusCode.OK)
            {
                SetDataMute(dic, calibrationFirstInfo);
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
        /// SuccessMute is set only when Ch1MicMute is present; StoreMute becomes true only for
        /// "on", and any other value or a missing key stores false.
        /// </summary>
        private void SetDataMute(Dictionary<string, string> dic, CalibrationListFirstInfo calibrationFirstInfo)
        {
            string micMute = null;
            if (dic.ContainsKey("Ch1MicMute"))
            {
                micMute = dic["Ch1MicMute"];
            }

            if (micMute != null)
            {
                calibrationFirstInfo.SuccessMute.Value = true;
            }

            if (micMute == "on")
            {
                calibrationFirstInfo.StoreMute.Value = true;
            }
            else
            {
                calibrationFirstInfo.StoreMute.Value = false;
            }
        }
        /// <summary>
        /// The decrement stops at zero; with the count at 2, the first response leaves 1 and the
        /// second leaves 0 and calls FinishRow.
        /// </summary>
        private void DecCountRow(CalibrationListFirstInfo calibrationFirstInfo)
        {
            if (calibrationFirstInfo.CntFinishRowForExec.Value > 0)
            {
                calibrationFirstInfo.CntFinishRowForExec.Value--;
            }
            if (calibrationFirstInfo.CntFinishRowForExec.Value == 0)
            {
                FinishRow(calibrationFirstInfo);
            }
        }
        /// <summary>
        /// A row succeeds only when both inquiries answered; the overall count is decremented
        /// whether the row succeeded or not.
        /// </summary>
        private void FinishRow(CalibrationListFirstInfo calibrationFirstInfo)
        {
            if ((calibrationFirstInfo.SuccessCalMode.Value == true) && (calibrationFirstInfo.SuccessMute.Value == true))
            {
                calibrationFirstInfo.IsSuccessExecCgiInq.Value = true;
            }
            DecCountAll();
        }
        /// <summary>
        /// Decrements and reads the shared count under the lock, then acts on the copy outside it,
        /// so FinishAll does not run while the lock is held.
        /// </summary>
        private void DecCountAll()
        {
            int num;
            lock (_lockCountFinishAll)
            {
                if (_countFinishAll > 0)
                {
                    _countFinishAll--;
                }
                num = _countFinishAll;
            }
            if (num == 0)
            {
                FinishAll();
            }
        }
        /// <summary>
        /// Unselected rows are ignored, and the scan stops at the first selected row that failed or
        /// is busy; with two selected rows of which one reports busy, the result is PreRestart
        /// rather than success.
        /// </summary>
        private void FinishAll()
        {
            var calibrationFirstReactiveCollection = _calibrationFirstModel.CalibrationListFirstData();

            var isSuccess = true;
            foreach (var element in calibrationFirstReactiveCollection)
            {
                if (element.IsSelected.Value == true)
                {
                    if ((element.IsSuccessExecCgiInq.Value == false) || (element.CalibrateBusy.Value == true))
                    {
                        isSuccess = false;
                        break;
                    }
                }
            }
            if (isSuccess == true)
            {
                IsSuccessExecCgiInq.Value = true;
            }
            else
            {
                PreRestart();
            }
        }
        /// <summary>
        /// Hides the processing indicator and raises RequestRestartPolling on the restart model.
        /// </summary>
        private void PreRestart()
        {
            _processingModel.IsVisibleProcessing.Value = false;
            _execRestartPollingModel.RequestRestartPolling.Value = true;
        }

        private readonly CalibrationListFirstModel _calibrationFirstModel;
        private readonly CommonJsonModel _jsonModel;
        private readonly CommonPasswordModel _commonCryptokeyModel;
        private readonly CalibrationExecRestartPollingModel _execRestartPollingModel;
        private readonly MainPageProcessingModel _processingModel;

        //
        // Private variables.
        //
        private const int KNumInqType = (int)InqType.KNum_InqType;
        /// <summary>
        /// Passed to every inquiry manager created by InitInq.
        /// </summary>
        private const int KTimeout = 1000;
        private AsCgiManagerInq[] _cgiInq;

        //
        // protected variables.
        //
        protected int _countFinishAll;
        /// <summary>
        /// Guards _countFinishAll, which Exec sets and response callbacks decrement from other
        /// threads.
        /// </summary>
        protected readonly object _lockCountFinishAll = new object();
    }
}
