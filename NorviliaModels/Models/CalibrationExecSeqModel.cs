/*
 * Runs a calibration sequence for each selected row whose earlier all-mute step succeeded, one
 * device after another, and sets IsFinishExecSeq when the pass ends. Exec hands the work to a
 * thread-pool task. ExecTask marks the eligible rows, initialises the polling step with their
 * count, then pairs the nth configuration entry matching the three paths with the nth row. For
 * each eligible device, ExecMain runs the start, fire, polling and end step models in that order
 * and blocks on each. The start model sets IsSuccessSeqStart; that flag and IsSuccessSeqFire are
 * read under their public locks and decide whether the later steps run.
 */
using System;
using System.Collections.Generic;
using System.Reactive.Disposables;
using System.Threading.Tasks;
using Norvilia.Services;
using Reactive.Bindings;
using Reactive.Bindings.Extensions;

namespace Norvilia.Models
{
    public class CalibrationExecSeqModel: IDisposable
    {
        private readonly CalibrationListFirstModel _calibrationFirstModel;
        private readonly CommonJsonModel _jsonModel;
        private readonly CommonPasswordModel _commonCryptokeyModel;
        private readonly CalibrationExecSeqStartModel _execSeqStartModel;
        private readonly CalibrationExecSeqFireModel _execSeqFireModel;
        private readonly CalibrationExecSeqPollingModel _execSeqPollingModel;
        private readonly CalibrationExecSeqEndModel _execSeqEndModel;
        private readonly CompositeDisposable _disposables = new CompositeDisposable();
        /// <summary>
        /// Public so the step models, which receive this instance, can guard IsSuccessSeqStart with
        /// the same lock; the start model writes the flag under it.
        /// </summary>
        public Object LockIsSuccessSeqStart { get; set; } = new Object();
        /// <summary>
        /// Guards IsSuccessSeqFire; ExecMain reads the flag under this lock.
        /// </summary>
        public Object LockIsSuccessSeqFire { get; set; } = new Object();
        
        public CalibrationExecSeqModel(CalibrationListFirstModel calibrationFirstModel, CommonJsonModel jsonModel, CommonPasswordModel commonCryptokeyModel)
        {
            _calibrationFirstModel = calibrationFirstModel;
            _jsonModel = jsonModel;
            _commonCryptokeyModel = commonCryptokeyModel;
            IsFinishExecSeq = new ReactiveProperty<bool>(false, ReactivePropertyMode.Default)
                .AddTo(_disposables);
            IsFinishExecSeq.Value = false;
            // The step models get this instance so they can reach the shared flags and locks; each
            // is created once and reused for every device.
            _execSeqStartModel = new CalibrationExecSeqStartModel(this);
            _execSeqFireModel = new CalibrationExecSeqFireModel(this);
            _execSeqPollingModel = new CalibrationExecSeqPollingModel(this);
            _execSeqEndModel = new CalibrationExecSeqEndModel(this);
        }

        void IDisposable.Dispose()
        {
            _disposables.Dispose();
        }

        public ReactiveProperty<bool> IsFinishExecSeq { get; set; }
        public Boolean IsSuccessSeqStart { get; set; }
        public Boolean IsSuccessSeqFire { get; set; }

        public void Exec(string pathOne, string pathTwo, string pathThree)
        {
            // Returns immediately; the whole pass, including the blocking waits in ExecMain, runs
            // on a thread-pool thread.
            Task.Run(() =>
            {
                ExecTask(pathOne, pathTwo, pathThree);
            });
        }
        
        public void ExecTask(string pathOne, string pathTwo, string pathThree)
        {
            // The rows are copied so each can be indexed by its position among the matching
            // configuration entries.
            var lines = _calibrationFirstModel.CalibrationListFirstData();
            var depArray = new CalibrationListFirstInfo[lines.Count];
            lines.CopyTo(depArray, 0);
            var getJsonData = _jsonModel.ReadConfigFile(null);
            // Without configuration nothing runs, no row flags change, and IsFinishExecSeq keeps
            // its previous value.
            if (getJsonData == null)
            {
                return;
            }
            
            // check isSuccess
            int countExecSeq = 0;
            // IsSuccessExecSeq is set before any device runs: true for each selected row whose
            // all-mute succeeded and false for all others; countExecSeq counts the rows set true.
            foreach (var line in lines)
            {
                if (line.IsSelected.Value && line.IsSuccessExecAllMute.Value)
                {
                    line.IsSuccessExecSeq.Value = true;
                    countExecSeq++;
                }
                else
                {
                    line.IsSuccessExecSeq.Value = false;
                }
            }
            IsFinishExecSeq.Value = false;

            // not ready
            if (countExecSeq == 0)
            {
                // With no eligible row there is nothing to run, so the pass finishes at once.
                IsFinishExecSeq.Value = true;
                return;
            }
            
            // The polling step is told how many devices will run; cgiIdx below stays within 0 to
            // countExecSeq minus one.
            _execSeqPollingModel.Init(countExecSeq);
            
            // ready
            int idxLine = 0;
            // cgiIdx counts only the devices actually run, while idxLine counts every matching
            // entry; e.g. an eligibility pattern of yes, no, yes gives cgiIdx 0 and 1 for rows 0
            // and 2.
            int cgiIdx = 0;
            foreach (var obj in getJsonData.Search)
            {
                if (pathOne == obj.PathOne && pathTwo == obj.PathTwo && pathThree == obj.PathThree)
                {
                    // This is the same eligibility test as the first loop, applied to the row
                    // paired with this entry.
                    if (depArray[idxLine].IsSelected.Value == true && depArray[idxLine].IsSuccessExecAllMute.Value == true)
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
                        // When SameAsAdmin is set the shared admin key is the password; otherwise
                        // the stored key is decrypted with a salt and IV derived from that admin
                        // key.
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

                        // Blocks until this device's steps finish, so devices are processed
                        // strictly one at a time.
                        ExecMain(cgiIdx, ipAddress, username, password, depArray[idxLine]);
                        
                        cgiIdx += 1;
                    }
                    // Advances for every matching entry so row n stays paired with the nth match.
                    idxLine += 1;
                }
            }
            // Set only after the last device completes, because each ExecMain call blocks.
            IsFinishExecSeq.Value = true;
        }
      
        private void ExecMain(int cgiIdx, string ipAddress, string user, string pass, CalibrationListFirstInfo calibrationFirstInfo)
        {
            // The start model resets IsSuccessSeqStart to false and sets it true only when both of
            // its requests succeed.
            ExecSeqStart(ipAddress, user, pass, calibrationFirstInfo);
            bool isSuccessStart;
            lock (LockIsSuccessSeqStart)
            {
                isSuccessStart = IsSuccessSeqStart;
            }
            if (isSuccessStart)
            {
                ExecSeqFire(ipAddress, user, pass, calibrationFirstInfo);
            }
            // A skipped trigger counts as failed: IsSuccessSeqFire may still hold the previous
            // device's result.
            bool isSuccessFire;
            lock (LockIsSuccessSeqFire)
            {
                isSuccessFire = isSuccessStart && IsSuccessSeqFire;
            }
            if (isSuccessFire)
            {
                ExecSeqPolling(cgiIdx, ipAddress, user, pass, calibrationFirstInfo);
            }

            // The end step runs for every device, including those whose start or fire step failed.
            ExecSeqEnd(ipAddress, user, pass, calibrationFirstInfo);
        }

        private void ExecSeqStart(string ipAddress, string user, string pass, CalibrationListFirstInfo calibrationFirstInfo)
        {
            // Task.Run followed by Wait runs the step on a pool thread and blocks the caller until
            // it returns, which keeps the steps in the order start, fire, polling, end.
            Task.Run(() =>
            {
                SeqStart(ipAddress, user, pass, calibrationFirstInfo);
            }).Wait();
        }

        private void ExecSeqFire(string ipAddress, string user, string pass, CalibrationListFirstInfo calibrationFirstInfo)
        {
            Task.Run(() =>
            {
                SeqFire(ipAddress, user, pass, calibrationFirstInfo);
            }).Wait();
        }

        private void ExecSeqPolling(int cgiIdx, string ipAddress, string user, string pass, CalibrationListFirstInfo calibrationFirstInfo)
        {
            Task.Run(() =>
            {
                SeqPolling(cgiIdx, ipAddress, user, pass, calibrationFirstInfo);
            }).Wait();
        }

        private void ExecSeqEnd(string ipAddress, string user, string pass, CalibrationListFirstInfo calibrationFirstInfo)
        {
            Task.Run(() =>
            {
                SeqEnd(ipAddress, user, pass, calibrationFirstInfo);
            }).Wait();
        }

        private void SeqStart(string ipAddress, string user, string pass, CalibrationListFirstInfo calibrationFirstInfo)
        {
            _execSeqStartModel.Exec(ipAddress, user, pass, calibrationFirstInfo);
        }

        private void SeqFire(string ipAddress, string user, string pass, CalibrationListFirstInfo calibrationFirstInfo)
        {
            _execSeqFireModel.Exec(ipAddress, user, pass, calibrationFirstInfo);
        }

        private void SeqPolling(int cgiIdx, string ipAddress, string user, string pass, CalibrationListFirstInfo calibrationFirstInfo)
        {
            _execSeqPollingModel.Exec(cgiIdx, ipAddress, user, pass, calibrationFirstInfo);
        }

        private void SeqEnd(string ipAddress, string user, string pass, CalibrationListFirstInfo calibrationFirstInfo)
        {
            _execSeqEndModel.Exec(ipAddress, user, pass, calibrationFirstInfo);
        }
    }
}
