/*
 * Turns off the test signal on the devices of the selected calibration rows and reports when every
 * reply is in. Exec pairs the config entries that match three path values with the rows of the
 * shared first list by position. For each selected pair it builds one manager and sends the set
 * request. Each reply callback updates its own row and decrements a shared counter under
 * _lockCountFinishAll. When that counter reaches zero IsFinishExecSignalOff becomes true, so
 * callers watch that property rather than the return of Exec, which does not wait for replies.
 */
using Norvilia.Services;
using Reactive.Bindings;
using Reactive.Bindings.Extensions;
using System;
using System.Linq;
using System.Net;
using System.Reactive.Disposables;

namespace Norvilia.Models
{
    public class CalibrationExecSignalOffModel : IDisposable
    {
        private readonly CalibrationListFirstModel _calibrationFirstModel;
        protected readonly CommonJsonModel _jsonModel;
        private readonly CommonPasswordModel _commonCryptokeyModel;

        /// <summary>
        /// Owns IsFinishExecSignalOff through AddTo, so disposing this model also disposes that
        /// property.
        /// </summary>
        private readonly CompositeDisposable _disposables = new CompositeDisposable();
        /// <summary>
        /// False while replies are outstanding; set true by Exec when no request is needed, or by
        /// DecCountAll when the last expected reply arrives.
        /// </summary>
        public ReactiveProperty<bool> IsFinishExecSignalOff { get; set; }

        private const int KTimeout = 1000;

        /// <summary>
        /// One slot per matching config entry, reallocated on each Exec call; slots whose row is
        /// not selected stay null.
        /// </summary>
        private AsCgiManagerSet[] _cgiSet;
        protected readonly object _lockCountFinishAll = new object();
        /// <summary>
        /// Number of replies still expected from the current run; read and written only while
        /// holding _lockCountFinishAll.
        /// </summary>
        protected int _countFinishAll;

        private readonly string KMessage_IpAddressIsnotAccessible = "IP address is not accessible.";
        private readonly string KMessage_ErrorResponse = "Error response";
        private readonly string KMessage_Failed = "Failed";

        public CalibrationExecSignalOffModel(CalibrationListFirstModel calibrationFirstModel,
                                             CommonJsonModel jsonModel,
                                             CommonPasswordModel commonCryptokeyModel)
        {
            _calibrationFirstModel = calibrationFirstModel;
            _jsonModel = jsonModel;
            _commonCryptokeyModel = commonCryptokeyModel;

            IsFinishExecSignalOff = new ReactiveProperty<bool>(false).AddTo(_disposables);
            IsFinishExecSignalOff.Value = false;
        }

        /// <summary>
        /// Explicit interface implementation, so it is reached only through an IDisposable
        /// reference.
        /// </summary>
        void IDisposable.Dispose()
        {
            _disposables.Dispose();
        }

        /// <summary>
        /// The three path values pick which config entries apply. The n-th matching entry is paired
        /// with the n-th row of the first list, so both must be in the same order; entries beyond
        /// the last row are left out.
        /// </summary>
        public void Exec(string pathOne, string pathTwo, string pathThree)
        {
            var calibrationFirstInfoSet = _calibrationFirstModel.CalibrationListFirstData();
            // The list is copied to an array so a row can be picked by the same index as its
            // matching config entry.
            var calibrationFirstInfoAry = new CalibrationListFirstInfo[calibrationFirstInfoSet.Count];
            calibrationFirstInfoSet.CopyTo(calibrationFirstInfoAry, 0);

            AsJsonInfo jsonInfo = _jsonModel.ReadConfigFile();
            // Without a readable config, no flag is reset and IsFinishExecSignalOff keeps whatever
            // value it had.
            if (jsonInfo == null)
            {
                return;
            }

            // Every row's success flag is cleared, selected or not, so results from an earlier run
            // do not linger.
            foreach (var item in calibrationFirstInfoSet)
            {
                item.IsSuccessExecSignalOff.Value = false;
            }

            IsFinishExecSignalOff.Value = false;


            // The counter is set and all requests are started while the lock is held, so a reply
            // arriving on another thread blocks in DecCountAll until _countFinishAll holds its
            // full total.
            lock (_lockCountFinishAll)
            {
                var cgiCnt = 0;
                foreach (var path in jsonInfo.Search)
                {
                    if (pathOne == path.PathOne &&
                        pathTwo == path.PathTwo &&
                        pathThree == path.PathThree)
                    {
                        cgiCnt += 1;
                    }
                }
                _cgiSet = new AsCgiManagerSet[cgiCnt];

                // Only selected rows paired with a matching entry get a request, so only they are
                // counted. With none, no response will ever call DecCountAll, so the finish flag is
                // set now.
                _countFinishAll = calibrationFirstInfoAry.Take(cgiCnt).Count(item => item.IsSelected.Value == true);
                if (_countFinishAll == 0)
                {
                    IsFinishExecSignalOff.Value = true;
                    return;
                }

                // Example: three matching entries and two rows with only the second selected give
                // cgiCnt 3 and a count of 1; here the first entry skips row 0, the second sends
                // for row 1, and the third hits the length check and stops.
                cgiCnt = 0;
                foreach (var path in jsonInfo.Search)
                {
                    if (pathOne == path.PathOne &&
                        pathTwo == path.PathTwo &&
                        pathThree == path.PathThree)
                    {
                        if (cgiCnt >= calibrationFirstInfoAry.Length)
                        {
                            break;
                        }

                        if (calibrationFirstInfoAry[cgiCnt].IsSelected.Value == true)
                        {
                            string ipAddress = path.IpAddress;
                            string user;
                            string pass;

                            byte[] key;
                            byte[] iv;

                            // A default username means the shared one from _commonCryptokeyModel
                            // is used instead of the entry's own.
                            if (path.Username.IsDefault == true)
                            {
                                user = _commonCryptokeyModel.Username();
                            }
                            else
                            {
                                user = path.Username.Username;
                            }

                            // Otherwise the entry's stored value is decrypted with a key and IV
                            // derived from _commonCryptokeyModel.Cryptokey().
                            if (path.Cryptokey.SameAsAdmin == true)
                            {
                                pass = _commonCryptokeyModel.Cryptokey();
                            }
                            else
                            {
                                _commonCryptokeyModel.GenKeyFromPassword(_commonCryptokeyModel.Cryptokey(),
                                                                         out key,
                                                                         out iv);
                                pass = _commonCryptokeyModel.Decrypt(path.Cryptokey.Cryptokey, key, iv);
                            }

                            this.ExecMain(cgiCnt, ipAddress, user, pass, calibrationFirstInfoAry[cgiCnt]);
                        }
                        // The index advances for every matching entry, selected or not, keeping
                        // entries and rows in step.
                        cgiCnt += 1;
                    }
                }
            }

        }

        /// <summary>
        /// InitSet must run before TrySet, because TrySet reads the manager that InitSet stores in
        /// the slot.
        /// </summary>
        private void ExecMain(int cgiIdx,
                              string ipAddress,
                              string user,
                              string pass,
                              CalibrationListFirstInfo calibrationFirstInfo)
        {
            this.InitSet(cgiIdx, ipAddress, user, pass);
            this.TrySet(cgiIdx,
                        calibrationFirstInfo);
        }

        private void InitSet(int cgiIdx,
                             string ipAddress,
                             string user,
                             string pass)
        {
            var timeout = KTimeout;
            var isPolling = false;

            _cgiSet[cgiIdx] = new AsCgiManagerSet(ipAddress,
                                                  timeout,
                                                  user,
                                                  pass,
                                                  isPolling);
        }

        private void TrySet(int cgiIdx,
                            CalibrationListFirstInfo calibrationFirstInfo)
        {
            var itemPath = "Ch1CalibrationTestSignal";
            // The lambda captures this row, so each reply updates the row it was sent for,
            // whatever order replies arrive in.
            _cgiSet[cgiIdx].Set(itemPath, "off",
                (statusCode) =>
                {
                    this.ResponceSet(statusCode,
                                     calibrationFirstInfo);
                });
        }

        /// <summary>
        /// A timeout is reported as an unreachable address and any other non-OK code as an error
        /// response; both mark the row failed for page two. Success clears the row's TestSignal
        /// flag. Every reply, success or not, counts toward completion.
        /// </summary>
        private void ResponceSet(HttpStatusCode statusCode,
                                 CalibrationListFirstInfo calibrationFirstInfo)
        {
            if (statusCode == HttpStatusCode.OK)
            {
                calibrationFirstInfo.IsSuccessExecSignalOff.Value = true;
                calibrationFirstInfo.TestSignal.Value = false;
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

            this.DecCountAll();
        }

        /// <summary>
        /// Decrements the outstanding count without going below zero, then raises the finish flag
        /// outside the lock. Example: with 3 requests, replies take the count from 3 to 2 to 1 to
        /// 0, and only the third sets the flag.
        /// </summary>
        private void DecCountAll()
        {
            int countFinishAll;
            lock (_lockCountFinishAll)
            {
                if (_countFinishAll > 0)
                {
                    _countFinishAll -= 1;
                }
                countFinishAll = _countFinishAll;
            }

            if (countFinishAll == 0)
            {
                IsFinishExecSignalOff.Value = true;
            }
        }


    }
}
