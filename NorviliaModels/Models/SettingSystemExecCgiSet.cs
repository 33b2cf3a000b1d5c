/*
 * Pushes HTTP API enable, reboot timer enable and the reboot timer value to each enabled system
 * row whose JSON search entry matches a three-part path, and blocks until all rows report back.
 * SetListTask counts the enabled rows, builds one AsCgiManagerSet per matched row and sends its
 * requests. Each response goes through ResponceForSet, which records the first error on the row
 * and counts down that row's pending responses. When a row reaches zero, the shared finish count
 * drops. When that count hits zero, _doing is cleared and IsFinishExecCgiSet becomes true,
 * releasing LocalWait.
 */
using System;
using System.Net;
using System.Reactive.Disposables;
using System.Threading;
using System.Threading.Tasks;
using Norvilia.Services;
using Reactive.Bindings;
using Reactive.Bindings.Extensions;

namespace Norvilia.Models
{
    public class SettingSystemExecCgiSet : IDisposable
    {
        /// <summary>
        /// Members are numbered from 0, so KNum_SetType equals the number of settings sent per row.
        /// </summary>
        protected enum SetType
        {
            KSet_TextApiEnable,         // HTTP API    
            KSet_RebootTimerEnable,     // Reboot Timer controller
            KSet_RebootTimer,           // Reboot Timer
            KNum_SetType
        }

        /// <summary>
        /// A row starts a run with 3 pending responses, reduced to 2 in SetListTask when its
        /// Schedule is 0 because no RebootTimer request is then sent.
        /// </summary>
        protected const int KNumSetType = (int)SetType.KNum_SetType;

        private readonly SettingListSystemModel _settingListSystemModel;

        private readonly CommonJsonModel _jsonModel;

        private readonly CommonPasswordModel _commonCryptokeyModel;

        /// <summary>
        /// Passed to each AsCgiManagerSet constructor as its timeout argument.
        /// </summary>
        private const int KTimeout  = 1000;

        /// <summary>
        /// One manager per matched enabled row, in matching order, allocated anew on each run.
        /// </summary>
        private          AsCgiManagerSet[] _cgiSet;
        /// <summary>
        /// Rows still to finish in the current run; read and written only under
        /// _lockCountFinishAll.
        /// </summary>
        private          int               _countFinishAll;
        /// <summary>
        /// True while a run is in progress and polled by LocalWait, so every path that ends a run
        /// must clear it for SetList to return.
        /// </summary>
        private          bool              _doing;

        /// <summary>
        /// Explicit interface implementation, so callers must cast to IDisposable; it disposes the
        /// two properties registered through AddTo.
        /// </summary>
        void IDisposable.Dispose()
        {
            _disposables.Dispose();
        }

        private readonly CompositeDisposable _disposables = new CompositeDisposable();

        private readonly string KMessage_OK                         = "";
        private readonly string KMessage_IpAddressIsnotAccessible   = "IP address is not accessible.";
        private readonly string KMessage_ErrorResponse              = "Error response";

        /// <summary>
        /// Wherever both locks are held, _lockCountFinishAll is taken first and _lockDoing inside
        /// it, in SetListTask and FinishAllCgiSet alike.
        /// </summary>
        private readonly object _lockCountFinishAll = new object();
        private readonly object _lockDoing          = new object();

        public SettingSystemExecCgiSet(SettingListSystemModel settingListSystemModel, 
                                       CommonJsonModel        jsonModel,
                                       CommonPasswordModel    commonCryptokeyModel)
        {
            _settingListSystemModel = settingListSystemModel;

            _jsonModel              = jsonModel;
            _commonCryptokeyModel   = commonCryptokeyModel;

            // Both properties join _disposables so Dispose releases them with this object.
            this.IsFinishExecCgiSet  = new ReactiveProperty<bool>(false).AddTo(_disposables);
            this.IsWaiting           = new ReactiveProperty<bool>(false).AddTo(_disposables);
        }

        public ReactiveProperty<bool> IsFinishExecCgiSet { get; set; }
        public ReactiveProperty<bool> IsWaiting          { get; set; }

        /* ================================================== */
        /*  Public  Method                                    */
        /* ================================================== */
        public void SetList(string pathOne, string pathTwo, string pathThree)
        {
            // _doing is raised before the worker starts, so LocalWait cannot see false before any
            // request has been sent.
            lock (_lockDoing)
            {
                _doing = true;
            }

            // 同期
            Task.Run(() =>
            {
                // Wait blocks the calling thread until SetListMain, including its polling loop,
                // returns, so SetList is synchronous from end to end.
                SetListMain(pathOne, pathTwo, pathThree);
            }).Wait();
        }

        /* ================================================== */
        /*  Private Method                                    */
        /* ================================================== */
        private void SetListMain(string pathOne, string pathTwo, string pathThree)
        {
            // Dispatches every request first, then polls until the last row's response, or an
            // early return in SetListTask, has cleared _doing.
            SetListTask(pathOne, pathTwo, pathThree);
            LocalWait();
        }

        private void SetListTask(string pathOne, string pathTwo, string pathThree)
        {
            // The snapshot array lets JSON entries be paired with rows by position.
            var settingSystemCollection = _settingListSystemModel.SettingListSystemData();
            var settingSystemArray      = new SettingListSystemInfo[settingSystemCollection.Count];
            settingSystemCollection.CopyTo(settingSystemArray, 0);

            // With no config there is nothing to match; _doing is cleared so LocalWait exits at
            // once, and IsFinishExecCgiSet is left unchanged.
            var json = _jsonModel.ReadConfigFile(null);
            if (json == null)
            {
                lock (_lockDoing)
                {
                    _doing = false;
                }
                return;
            }

            //////////////////////////////////////////////////////
            // CGIでのセット数を数える
            int SettingNum = 0;
            // Each enabled row is reset for this run, with its pending count set and its success
            // flag raised, and it is counted toward the shared finish count. For example, an
            // enabled row with Schedule 0 gets 3 - 1 = 2 pending responses, while Schedule 4 gives
            // 3.
            foreach (var settingSystem in settingSystemCollection)
            {
                if (settingSystem.IsEnabled.Value)
                {
                    settingSystem.CountRowCgiSet.Value = KNumSetType;
                    if (settingSystem.Schedule.Value == 0)
                    {
                        settingSystem.CountRowCgiSet.Value--;
                    }
                    settingSystem.IsSuccessCgiSet.Value = true;

                    SettingNum++;
                }
            }

            // Cleared before any request so observers see the run as unfinished until
            // FinishAllCgiSet or the zero-row branch sets it.
            IsFinishExecCgiSet.Value = false;

            // セットを開始
            lock (_lockCountFinishAll)
            {
                // The lock is held for the whole dispatch; Monitor locks are reentrant, so a
                // callback on this same thread can still enter FinishAllCgiSet, while one on
                // another thread waits there until dispatch ends.
                _countFinishAll = SettingNum;
                // With no enabled rows no callback will come, so the run is finished here
                // directly.
                if (SettingNum == 0)
                {
                    lock (_lockDoing)
                    {
                        _doing = false;
                    }
                    IsFinishExecCgiSet.Value = true;
                    return;
                }

                // 作成した順に同じパスのインデックスを数える
                var idxJson = 0;
                var numSearch = 0;
                // The first pass sizes _cgiSet by pairing the n-th JSON entry with the same three
                // paths to row n of the snapshot and counting only enabled rows. For example,
                // matches paired with rows that are enabled, disabled and enabled give numSearch
                // 2.
                foreach (var search1 in json.Search)
                {
                    if (pathOne == search1.PathOne &&
                        pathTwo == search1.PathTwo &&
                        pathThree == search1.PathThree)
                    {
                        if (settingSystemArray[idxJson].IsEnabled.Value)
                        {
                            numSearch++;
                        }
                        idxJson++;
                    }
                }

                _cgiSet = new AsCgiManagerSet[numSearch];
                for (var i = 0; i < numSearch; i++)
                {
                    _cgiSet[i] = null;
                }

                // 作成した順に見つけたデータからカメラを設定
                idxJson = 0;
                numSearch = 0;
                byte[] key = null;
                byte[] initv = null;
                // The second pass repeats the same pairing and, for each enabled row, fills the
                // next _cgiSet slot in order and sends that row's requests.
                foreach (var search1 in json.Search)
                {
                    if (pathOne == search1.PathOne &&
                        pathTwo == search1.PathTwo &&
                        pathThree == search1.PathThree)
                    {
                        if (settingSystemArray[idxJson].IsEnabled.Value)
                        {
                            //////////////////////////////////////////////////////
                            // jsonデータ
                            var ipAddress   = search1.IpAddress;
                            // A default username falls back to the one held by
                            // _commonCryptokeyModel.
                            var user        = search1.Username.IsDefault == true ? _commonCryptokeyModel.Username() : search1.Username.Username;
                            string pass;
                            // With SameAsAdmin, _commonCryptokeyModel.Cryptokey() is used as the
                            // password as it is; otherwise key and initv are derived from it with
                            // GenKeyFromPassword and used to decrypt the entry's stored Cryptokey.
                            if (search1.Cryptokey.SameAsAdmin == true)
                            {
                                pass = _commonCryptokeyModel.Cryptokey();
                            }
                            else
                            {
                                _commonCryptokeyModel.GenKeyFromPassword(_commonCryptokeyModel.Cryptokey(), out key, out initv);
                                pass = _commonCryptokeyModel.Decrypt(search1.Cryptokey.Cryptokey, key, initv);
                            }

                            // This resolves to the overload taking a slot index, not the
                            // three-path SetListMain; numSearch is this row's slot in _cgiSet.
                            SetListMain(numSearch, ipAddress, user, pass, settingSystemArray[idxJson]);
                            numSearch++;
                        }
                        idxJson++;
                    }
                }
            }
        }

        /// <summary>
        /// Creates the manager for the slot, then sends all of the row's requests through it.
        /// </summary>
        private void SetListMain(int cgiIdx, string ipAddress, string user, string pass, SettingListSystemInfo settingSystemInfo)
        {
            InitSet(cgiIdx, ipAddress, user, pass);
            TrySet(cgiIdx, settingSystemInfo);
        }

        private void InitSet(int cgiIdx, string ipAddress, string user, string pass)
        {
            var timeout = KTimeout;
            // Only an empty slot gets a new manager; SetListTask allocates a fresh array each run,
            // so each slot is filled here once per run.
            if (_cgiSet[cgiIdx] == null)
            {
                _cgiSet[cgiIdx] = new AsCgiManagerSet(ipAddress, timeout, user, pass, false);
            }
        }

        /// <summary>
        /// Requests go out in a fixed order, and each callback counts down the row's pending
        /// responses, so the number of requests actually sent must equal the CountRowCgiSet value
        /// set in SetListTask.
        /// </summary>
        private void TrySet(int cgiIdx, SettingListSystemInfo settingSystemInfo)
        {
            //////////////////////////////////////////////////////
            // HTTP API
            TrySetTextApiEnable(cgiIdx, settingSystemInfo);

            //////////////////////////////////////////////////////
            // Reboot Timer Controller
            TrySetRebootTimerEnable(cgiIdx, settingSystemInfo);

            //////////////////////////////////////////////////////
            // Reboot Timer
            TrySetRebootTimer(cgiIdx, settingSystemInfo);
        }

        private void TrySetTextApiEnable(int cgiIdx, SettingListSystemInfo settingSystemInfo)
        {
            var activate = "off";
            // An ApiControl value of 1 sends "on"; any other value sends "off".
            if (settingSystemInfo.ApiControl.Value == 1)
            {
                activate = "on";
            }

            var cgiApi = "TextApiEnable";
            _cgiSet[cgiIdx].Set(cgiApi, activate, (statusCode) =>
            {
                ResponceForSet(statusCode, settingSystemInfo);
            });
        }

        private void TrySetRebootTimerEnable(int cgiIdx, SettingListSystemInfo settingSystemInfo)
        {
            var activate = "off";
            // Any non-zero Schedule turns the reboot timer on, and 0 sends "off".
            if (settingSystemInfo.Schedule.Value != 0)
            {
                activate = "on";
            }

            var cgiApi = "RebootTimerEnable";
            _cgiSet[cgiIdx].Set(cgiApi, activate, (statusCode) =>
            {
                ResponceForSet(statusCode, settingSystemInfo);
            });
        }

        private void TrySetRebootTimer(int cgiIdx, SettingListSystemInfo settingSystemInfo)
        {
            // Schedule毎にBootTimerの値は違う
            var val = settingSystemInfo.Schedule.Value;
            // Schedule 0 sends no request, which matches the one fewer pending response set for
            // such rows in SetListTask.
            if (val == 0)
            {
                return;
            }
            // The value sent is Schedule minus one, so for example Schedule 3 sends "2".
            val--;

            var cgiApi = "RebootTimer";
            _cgiSet[cgiIdx].Set(cgiApi, val.ToString(), (statusCode) =>
            {
                ResponceForSet(statusCode, settingSystemInfo);
            });
        }

        private void ResponceForSet(HttpStatusCode statusCode, SettingListSystemInfo settingSystemInfo)
        {
            // Only the first failure on a row writes Status and clears IsSuccessCgiSet, so later
            // errors keep the first message; RequestTimeout maps to the not-accessible message and
            // any other non-OK status to the error-response message. OK and failed responses alike
            // count toward finishing the row.
            if (statusCode != HttpStatusCode.OK && settingSystemInfo.IsSuccessCgiSet.Value)
            {
                if (statusCode == HttpStatusCode.RequestTimeout)
                {
                    settingSystemInfo.Status.Value = KMessage_IpAddressIsnotAccessible;
                }
                else
                {
                    settingSystemInfo.Status.Value = KMessage_ErrorResponse;
                }
                settingSystemInfo.IsSuccessCgiSet.Value = false;
            }

            FinishRowCgiSet(settingSystemInfo);
        }

        private void FinishRowCgiSet(SettingListSystemInfo settingSystemInfo)
        {
            // The guard keeps the count from going below zero if more responses arrive than
            // expected.
            if (settingSystemInfo.CountRowCgiSet.Value > 0)
            {
                settingSystemInfo.CountRowCgiSet.Value--;
            }

            // When a row's last pending response arrives, Status gets KMessage_OK only if none of
            // its requests failed, and the row is reported to FinishAllCgiSet.
            if (settingSystemInfo.CountRowCgiSet.Value == 0)
            {
                if (settingSystemInfo.IsSuccessCgiSet.Value)
                {
                    settingSystemInfo.Status.Value = KMessage_OK;
                }
                
                FinishAllCgiSet();
            }
        }

        private void FinishAllCgiSet()
        {
            lock (_lockCountFinishAll)
            {
                // Guarded like the row count, so extra calls cannot drive it negative.
                if (_countFinishAll > 0)
                {
                    _countFinishAll--;
                }

                // The last finished row ends the run: clearing _doing releases LocalWait, and
                // IsFinishExecCgiSet becomes true.
                if (_countFinishAll == 0)
                {
                    lock (_lockDoing)
                    {
                        _doing = false;
                    }
                    IsFinishExecCgiSet.Value = true;
                }
            }
        }

        private void LocalWait()
        {
            // Checks _doing under its lock every 100 milliseconds with no timeout, returning only
            // once a path that ends the run has cleared it.
            for (;;)
            {
                bool res;
                lock (_lockDoing)
                {
                    res = _doing;
                }
                if (!res) break;
                Thread.Sleep(100);
            }
        }
    }
}
