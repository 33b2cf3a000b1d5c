/*
 * Sends a microphone-mute setting to each selected device whose configuration entry matches the
 * three given paths, then raises IsFinishExecAllUnmute once every response has been counted. Exec
 * pairs the nth matching configuration entry with the nth list row and resolves that row's
 * credentials. Through ExecMain it then creates one AsCgiManagerSet per selected row and issues an
 * asynchronous Set. Each response callback decrements a counter shared under _lockCountFinishAll,
 * and the decrement that reaches zero sets the finish flag. Exec holds that same lock while it
 * sends, so responses arriving on other threads cannot bring the count to zero before every
 * request is out.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Reactive.Disposables;
using Reactive.Bindings;
using Reactive.Bindings.Extensions;
using System.Net;
using Norvilia.Services;

namespace Norvilia.Models
{
    public class CalibrationExecAllUnmuteModel: IDisposable
    {
        private readonly CalibrationListFirstModel _calibrationFirstModel;
        protected readonly CommonJsonModel _jsonModel;
        private readonly CommonPasswordModel _commonCryptokeyModel;
        private const int KTimeout = 1000;
        /// <summary>
        /// One client per matching configuration entry, indexed by the position of the row it was
        /// paired with; it is reallocated on each Exec, so the slots of unselected rows stay null.
        /// </summary>
        private AsCgiManagerSet[] _cgiSet;
        /// <summary>
        /// Number of responses still outstanding from the current Exec; it is read and written only
        /// under _lockCountFinishAll.
        /// </summary>
        protected int _countFinishAll;
        private readonly CompositeDisposable _disposables = new CompositeDisposable();
        protected readonly Object _lockCountFinishAll = new Object();
        
        public CalibrationExecAllUnmuteModel(CalibrationListFirstModel calibrationFirstModel, CommonJsonModel jsonModel, CommonPasswordModel commonCryptokeyModel)
        {
            _calibrationFirstModel = calibrationFirstModel;
            _jsonModel = jsonModel;
            _commonCryptokeyModel = commonCryptokeyModel;
            IsFinishExecAllUnmute = new ReactiveProperty<bool>(false, ReactivePropertyMode.Default)
                .AddTo(_disposables);
            IsFinishExecAllUnmute.Value = false;
        }

        void IDisposable.Dispose()
        {
            _disposables.Dispose();
        }

        public ReactiveProperty<bool> IsFinishExecAllUnmute { get; set; }

        public void Exec(string pathOne, string pathTwo, string pathThree)
        {
            // The rows are copied into an array so they can be indexed by the same position as the
            // matching configuration entries.
            var lines = _calibrationFirstModel.CalibrationListFirstData();
            var depArray = new CalibrationListFirstInfo[lines.Count];
            lines.CopyTo(depArray, 0);
            var getJsonData = _jsonModel.ReadConfigFile(null);
            // Without configuration nothing is sent, and the finish flag keeps whatever value it
            // already had.
            if (getJsonData == null)
            {
                return;
            }
            IsFinishExecAllUnmute.Value = false;
            
            lock (_lockCountFinishAll)
            {
                // update device number
                int devCount = 0;
                // Counting the matching entries sizes _cgiSet; num below increments only on a
                // match, so it never exceeds this count.
                foreach (var obj in getJsonData.Search)
                {
                    if (pathOne == obj.PathOne && pathTwo == obj.PathTwo && pathThree == obj.PathThree)
                    {
                        devCount += 1;
                    }
                }

                _cgiSet = new AsCgiManagerSet[devCount];

                // update countFinishAll: the count covers the selected rows paired with a matching
                // entry, matching the requests sent below, one per such row. With none there is
                // nothing to wait for, so the finish flag is set now.
                _countFinishAll = depArray.Take(devCount).Count(line => line.IsSelected.Value == true);
                if (_countFinishAll == 0)
                {
                    IsFinishExecAllUnmute.Value = true;
                    return;
                }
                
                // exec
                int num = 0;
                foreach (var obj in getJsonData.Search)
                {
                    if (pathOne == obj.PathOne && pathTwo == obj.PathTwo && pathThree == obj.PathThree)
                    {
                        // Matching entries beyond the row count have no row to pair with, so the
                        // loop stops there.
                        if (num >= depArray.Length)
                        {
                            break;
                        }

                        if (depArray[num].IsSelected.Value == true)
                        {
                            // search settings
                            string ipAddress = obj.IpAddress;
                            string macAddress = obj.MacAddress;
                        
                            string username;
                            // The entry's own username is used unless the entry says to take the
                            // shared default.
                            if (obj.Username.IsDefault == true)
                            {
                                username = _commonCryptokeyModel.Username();
                            }
                            else
                            {
                                username = obj.Username.Username;
                            }

                            string password;
                            // When SameAsAdmin is set the shared admin key is the password;
                            // otherwise the stored per-device key is decrypted with a salt and IV
                            // derived from that admin key.
                            if (obj.Cryptokey.SameAsAdmin == true)
                            {
                                password = _commonCryptokeyModel.Cryptokey();
                            }
                            else
                            {
                                // Password
                                {
                                    byte[] salt = null;
                                    byte[] iv = null;
                                    _commonCryptokeyModel.GenKeyFromPassword(_commonCryptokeyModel.Cryptokey(), out salt, out iv);
                                    password = _commonCryptokeyModel.Decrypt(obj.Cryptokey.Cryptokey, salt, iv);
                                }
                            }

                            ExecMain(num, ipAddress, username, password, depArray[num]);
                        }

                        // Advances for every matching entry, selected or not, so row n stays
                        // paired with the nth match.
                        num += 1;
                    }
                }
            }
        }
      
        private void ExecMain(int cgiIdx, string ipAddress, string user, string pass, CalibrationListFirstInfo calibrationFirstInfo)
        {
            InitSet(cgiIdx, ipAddress, user, pass);
            TrySet(cgiIdx, calibrationFirstInfo);
        }
        
        private void InitSet(int cgiIdx, string ipAddress, string user, string pass)
        {
            // Each call builds a fresh client with a 1000 ms timeout, replacing any client left in
            // that slot by an earlier Exec.
            int timeout = KTimeout;
            _cgiSet[cgiIdx] = new AsCgiManagerSet(ipAddress, timeout, user, pass, false);
        }

        private void TrySet(int cgiIdx, CalibrationListFirstInfo calibrationFirstInfo)
        {
            // Mute stays on only for a row whose sequence did not succeed and whose StoreMute is
            // set; e.g. IsSuccessExecSeq false with StoreMute true gives "on", while
            // IsSuccessExecSeq true gives "off" whatever StoreMute holds.
            string mode = "off";
            if (calibrationFirstInfo.IsSuccessExecSeq.Value == false && calibrationFirstInfo.StoreMute.Value == true)
            {
                mode = "on";
            }
            string key = "Ch1MicMute";
            _cgiSet[cgiIdx].Set(key, mode, (statusCode) => { ResponceSet(statusCode, calibrationFirstInfo);});
        }
        
        private void ResponceSet(HttpStatusCode statusCode, CalibrationListFirstInfo calibrationFirstInfo)
        {
            // Any status, success or failure, counts as finished; no per-row result is recorded
            // here.
            DecCountAll();
        }

        private void DecCountAll()
        {
            int countFinishAll;
            lock (_lockCountFinishAll)
            {
                // The guard holds the counter at zero if more responses arrive than were counted.
                if (_countFinishAll > 0)
                {
                    _countFinishAll--;
                }
                countFinishAll = _countFinishAll;
            }

            // The flag is set from the local copy outside the lock, so the property's subscribers
            // are notified without the lock held.
            if (countFinishAll == 0)
            {
                IsFinishExecAllUnmute.Value = true;
            }
        }
    }
}
