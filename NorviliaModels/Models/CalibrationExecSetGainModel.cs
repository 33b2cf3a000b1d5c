/*
 * Sends a fixed microphone gain to each selected device whose configuration entry matches the
 * three given paths, records per-row success, and raises IsFinishExecSetGain when every response
 * is in. Exec clears each row's IsSuccessExecSetGain and pairs the nth matching entry with the nth
 * row. It then resolves credentials and, through ExecMain, creates one AsCgiManagerSet per
 * selected row and sends an asynchronous Set. Response callbacks mark the row, write failure text
 * on any non-OK status, and decrement a counter shared under _lockCountFinishAll. Exec holds that
 * lock while sending, so responses on other threads cannot bring the count to zero before every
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
    public class CalibrationExecSetGainModel: IDisposable
    {
        private readonly CalibrationListFirstModel _calibrationFirstModel;
        protected readonly CommonJsonModel _jsonModel;
        private readonly CommonPasswordModel _commonCryptokeyModel;
        private const int KTimeout = 1000;
        /// <summary>
        /// Slots are indexed by the row's position among the matching entries; unselected rows
        /// leave their slot null.
        /// </summary>
        private AsCgiManagerSet[] _cgiSet;
        /// <summary>
        /// Number of responses still outstanding for the current Exec; it is accessed under
        /// _lockCountFinishAll.
        /// </summary>
        protected int _countFinishAll;
        private readonly CompositeDisposable _disposables = new CompositeDisposable();
        protected readonly Object _lockCountFinishAll = new Object();
        private readonly string KMessage_IpAddressIsnotAccessible = "IP address is not accessible.";
        private readonly string KMessage_ErrorResponse = "Error response";
        private readonly string KMessage_Failed = "Failed";

        public CalibrationExecSetGainModel(CalibrationListFirstModel calibrationFirstModel, CommonJsonModel jsonModel, CommonPasswordModel commonCryptokeyModel)
        {
            _calibrationFirstModel = calibrationFirstModel;
            _jsonModel = jsonModel;
            _commonCryptokeyModel = commonCryptokeyModel;
            IsFinishExecSetGain = new ReactiveProperty<bool>(false, ReactivePropertyMode.Default)
                .AddTo(_disposables);
            IsFinishExecSetGain.Value = false;
        }

        void IDisposable.Dispose()
        {
            _disposables.Dispose();
        }
        
        public ReactiveProperty<bool> IsFinishExecSetGain { get; set; }

        public void Exec(string pathOne, string pathTwo, string pathThree)
        {
            var lines = _calibrationFirstModel.CalibrationListFirstData();
            var depArray = new CalibrationListFirstInfo[lines.Count];
            lines.CopyTo(depArray, 0);
            var getJsonData = _jsonModel.ReadConfigFile(null);
            // Without configuration the row flags are not cleared and the finish flag keeps its
            // value.
            if (getJsonData == null)
            {
                return;
            }
            
            foreach (var line in lines)
            {                
                // Every row is cleared, selected or not, so only rows answered OK in this run end
                // up true.
                line.IsSuccessExecSetGain.Value = false;
            }
            IsFinishExecSetGain.Value = false;
            
            lock (_lockCountFinishAll)
            {
                // update device number
                int devCount = 0;
                // Counting the matching entries sizes _cgiSet; cgiIdx below increments only on a
                // match, so it never exceeds this count.
                foreach (var obj in getJsonData.Search)
                {
                    if (pathOne == obj.PathOne && pathTwo == obj.PathTwo && pathThree == obj.PathThree)
                    {
                        devCount += 1;
                    }
                }

                _cgiSet = new AsCgiManagerSet[devCount];

                // update countFinishAll: only selected rows paired with a matching entry get a
                // request, so only they are counted. With none there is nothing to wait for, so the
                // finish flag is set now.
                _countFinishAll = depArray.Take(devCount).Count(line => line.IsSelected.Value == true);
                if (_countFinishAll == 0)
                {
                    IsFinishExecSetGain.Value = true;
                    return;
                }
                
                // exec
                int idxLine = 0;
                int cgiIdx = 0;
                foreach (var obj in getJsonData.Search)
                {
                    if (pathOne == obj.PathOne && pathTwo == obj.PathTwo && pathThree == obj.PathThree)
                    {
                        // Matching entries beyond the row count have no row to pair with, so the
                        // loop stops there.
                        if (idxLine >= depArray.Length)
                        {
                            break;
                        }

                        if (depArray[idxLine].IsSelected.Value == true)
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
                            // otherwise the stored key is decrypted with a salt and IV derived
                            // from that admin key.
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

                            ExecMain(cgiIdx, ipAddress, username, password, depArray[idxLine]);
                        }

                        // Both indices advance for every matching entry, selected or not, so they
                        // stay equal and row n uses slot n.
                        cgiIdx += 1;
                        idxLine += 1;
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
            int timeout = KTimeout;
            // A new client with a 1000 ms timeout replaces whatever the slot held from an earlier
            // Exec.
            _cgiSet[cgiIdx] = new AsCgiManagerSet(ipAddress, timeout, user, pass, false);
        }

        private void TrySet(int cgiIdx, CalibrationListFirstInfo calibrationFirstInfo)
        {
            // Every selected device gets the same value; it is turned into text because Set takes
            // a string, giving "-12".
            var value = -12;
            string gain = value.ToString();
            string key = "Ch1MicGain";
            _cgiSet[cgiIdx].Set(key, gain, (statusCode) => { ResponceSet(statusCode, calibrationFirstInfo);});
        }
        
        private void ResponceSet(HttpStatusCode statusCode, CalibrationListFirstInfo calibrationFirstInfo)
        {
            // Only HTTP 200 marks success; a timeout reports the address as unreachable, any other
            // status reports an error response, and both mark the row Failed while
            // IsSuccessExecSetGain stays false from the reset in Exec.
            if (statusCode == HttpStatusCode.OK)
            {
                calibrationFirstInfo.IsSuccessExecSetGain.Value = true;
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
            // Counted for success and failure alike, so the finish flag is raised even when some
            // devices fail.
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
                IsFinishExecSetGain.Value = true;
            }
        }
    }
}
