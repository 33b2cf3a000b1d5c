/*
 * Sends a "Ch1MicMute" = "on" set request to each selected row of the first calibration list whose
 * config entry matches the three given paths, and sets IsFinishExecAllMute once every response is
 * in. Exec pairs the n-th matching config entry with the n-th row by position. It sets the shared
 * counter to the number of selected rows among those paired and issues one request per selected
 * pair. Each response callback marks its row as succeeded or writes failure text, then decrements
 * the counter under _lockCountFinishAll. The callback that brings the counter to zero raises the
 * finish flag.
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
    public class CalibrationExecAllMuteModel : IDisposable
    {
        private readonly CalibrationListFirstModel _calibrationFirstModel;
        protected readonly CommonJsonModel _jsonModel;
        private readonly CommonPasswordModel _commonCryptokeyModel;

        // タイムアウト [msec]
        private const int KTimeout = 1000;

        /// <summary>
        /// One slot per matching config entry, indexed by the pairing position, and rebuilt on
        /// every Exec; slots for unselected rows stay null.
        /// </summary>
        private AsCgiManagerSet[] _cgiSet;

        /// <summary>
        /// Number of responses still outstanding; callbacks may arrive on other threads, so every
        /// read and write goes through _lockCountFinishAll.
        /// </summary>
        protected int _countFinishAll;

        private readonly CompositeDisposable _disposables = new CompositeDisposable();

        private readonly string KMessage_IpAddressIsnotAccessible = "IP address is not accessible.";
        private readonly string KMessage_ErrorResponse = "Error response";
        private readonly string KMessage_Failed = "Failed";

        protected readonly object _lockCountFinishAll = new object();

        public CalibrationExecAllMuteModel(
            CalibrationListFirstModel calibrationFirstModel,
            CommonJsonModel jsonModel,
            CommonPasswordModel commonCryptokeyModel
            )
        {
            _calibrationFirstModel = calibrationFirstModel;
            _jsonModel = jsonModel;
            _commonCryptokeyModel = commonCryptokeyModel;

            // Registered in _disposables so it is released with the model; Default mode comes from
            // the ReactiveProperty library.
            IsFinishExecAllMute = new ReactiveProperty<bool>(false, mode: ReactivePropertyMode.Default).AddTo(_disposables);
            IsFinishExecAllMute.Value = false;
        }

        public ReactiveProperty<bool> IsFinishExecAllMute { get; set; }

        public void Exec(string pathOne, string pathTwo, string pathThree)
        {
            // Copied into an array so rows can be addressed by position, matching the order of the
            // config entries.
            var collection = _calibrationFirstModel.CalibrationListFirstData();

            var calibrationFirstData = new CalibrationListFirstInfo[collection.Count];
            collection.CopyTo(calibrationFirstData, 0);

            var readJsonInfo = _jsonModel.ReadConfigFile();
            // With no readable config, Exec returns before any flag is reset, so the results and
            // finish flag of the earlier run stay as they were.
            if (readJsonInfo == null)
            {
                return;
            }

            // 完了ステータスリセット
            // Per-row success flags are cleared so the results of an earlier run are not shown.
            foreach (var unit in collection)
            {
                unit.IsSuccessExecAllMute.Value = false;
            }
            IsFinishExecAllMute.Value = false;

            var cgiInfoCount = 0;
            // Counts config entries for the requested paths; each of these gets an _cgiSet slot,
            // whether or not its row is selected.
            foreach (var unitSearch in readJsonInfo.Search)
            {
                if (
                    pathOne == unitSearch.PathOne &&
                    pathTwo == unitSearch.PathTwo &&
                    pathThree == unitSearch.PathThree
                )
                {
                    cgiInfoCount++;
                }
            }

            _cgiSet = new AsCgiManagerSet[cgiInfoCount];

            // One decrement is expected per response, so only selected rows paired with a matching
            // entry, which get a request, are counted. With none there is nothing to wait for, so
            // the finish flag is set now.
            var selectCount = calibrationFirstData.Take(cgiInfoCount).Count(unit => unit.IsSelected.Value);
            // _countFinishAllは子スレッドで到達したらデクリメントしてくのでロックしておく
            lock (_lockCountFinishAll)
            {
                _countFinishAll = selectCount;
            }
            if (selectCount == 0)
            {
                IsFinishExecAllMute.Value = true;
                return;
            }

            var cgiCount = 0;
            foreach (var unitSearch in readJsonInfo.Search)
            {
                if (
                    pathOne != unitSearch.PathOne ||
                    pathTwo != unitSearch.PathTwo ||
                    pathThree != unitSearch.PathThree
                )
                {
                    continue;
                }

                // More matching entries than rows: the surplus entries have no row to pair with
                // and are ignored.
                if (cgiCount >= calibrationFirstData.Length)
                {
                    break;
                }

                // An unselected row still uses up its position, so later entries stay paired with
                // the right rows.
                if (!calibrationFirstData[cgiCount].IsSelected.Value)
                {
                    cgiCount++;
                    continue;
                }

                var ipAddress = unitSearch.IpAddress;
                var macAddress = unitSearch.MacAddress;

                string user;
                // A default username comes from the shared password model; otherwise the entry's
                // own username is used.
                if (unitSearch.Username.IsDefault == true)
                {
                    user = _commonCryptokeyModel.Username();
                }
                else
                {
                    user = unitSearch.Username.Username;
                }

                string pass;
                // SameAsAdmin uses the admin cryptokey directly; otherwise the entry's stored
                // value is decrypted with a salt and IV derived from the admin cryptokey.
                if (unitSearch.Cryptokey.SameAsAdmin == true)
                {
                    pass = _commonCryptokeyModel.Cryptokey();
                }
                else
                {
                    _commonCryptokeyModel.GenKeyFromPassword(_commonCryptokeyModel.Cryptokey(), out var salt, out var iv);
                    pass = _commonCryptokeyModel.Decrypt(unitSearch.Cryptokey.Cryptokey, salt, iv);
                }

                ExecMain(cgiCount, ipAddress, user, pass, calibrationFirstData[cgiCount]);

                cgiCount++;
            }

            return;
        }

        private void ExecMain(
            int cgiIdx,
            string ipAddress,
            string user,
            string pass,
            CalibrationListFirstInfo calibrationFirstInfo
            )
        {
            // The slot must be created before TrySet reads it from _cgiSet.
            InitSet(cgiIdx, ipAddress, user, pass);
            TrySet(cgiIdx, calibrationFirstInfo);
        }

        private void InitSet(
            int cgiIdx,
            string ipAddress,
            string user,
            string pass
            )
        {
            var timeout = KTimeout;

            // Each request uses a 1000 ms timeout.
            _cgiSet[cgiIdx] = new AsCgiManagerSet(ipAddress, timeout, user, pass, false);
        }

        private void TrySet(
            int cgiIdx,
            CalibrationListFirstInfo calibrationFirstInfo
            )
        {
            var key = "Ch1MicMute";

            // The row object is captured so the response, which can arrive later on another
            // thread, updates the row it was sent for.
            _cgiSet[cgiIdx].Set(key, "on", (HttpStatusCode statusCode) =>
            {
                ResponceSet(statusCode, calibrationFirstInfo);
            });
        }

        private void ResponceSet(HttpStatusCode statusCode, CalibrationListFirstInfo calibrationFirstInfo)
        {
            // OK marks success. A timeout shows "IP address is not accessible." and any other
            // status shows "Error response". Both failure cases set ResultForPageTwo to "Failed",
            // which CalibrationSecondGenListModel copies into the second list's Result.
            if (statusCode == HttpStatusCode.OK)
            {
                // 成功時は設定値を反映
                calibrationFirstInfo.IsSuccessExecAllMute.Value = true;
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

            // Every response counts down, whatever its outcome, so a failure cannot keep the
            // finish flag from being raised.
            DecCountAll();
        }

        private void DecCountAll()
        {
            int count;
            // The counter never goes below zero. The value is taken inside the lock, and the flag
            // is set outside it.
            lock (_lockCountFinishAll)
            {
                if (_countFinishAll > 0)
                {
                    _countFinishAll--;
                }
                count = _countFinishAll;
            }

            // 全部終わった
            if (count == 0)
            {
                IsFinishExecAllMute.Value = true;
            }
        }

        /// <summary>
        /// Explicit interface implementation, so it is reachable only through an IDisposable
        /// reference.
        /// </summary>
        void IDisposable.Dispose()
        {
            _disposables.Dispose();
        }
    }
}
