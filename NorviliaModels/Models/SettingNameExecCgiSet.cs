/*
 * Pushes the name, description and three path values of each initialized row to its device through
 * AsCgiManagerSet, then blocks until every response has come back. SetList raises the _doing flag
 * and waits on a worker task. That task runs SetListTask to issue the requests and then LocalWait
 * to poll the flag. Each row holds a countdown of KNumSetType responses, and _countFinishAll
 * counts the rows still outstanding; the response callbacks decrement both, and the last one
 * clears _doing and sets IsFinishExecCgiSet. Rows are paired with config search entries by
 * position among the entries whose three paths match the arguments.
 */
using System;
using System.Collections.Generic;
using Norvilia.Services;
using Reactive.Bindings;
using Reactive.Bindings.Extensions;
using System.Net;
using System.Reactive.Disposables;
using System.Threading;
using System.Threading.Tasks;

namespace Norvilia.Models
{
    public class SettingNameExecCgiSet : IDisposable
    {
        #region イベント
        /// <summary>
        /// One member per value written in TrySet, with KNum_SetType as the count sentinel.
        /// KNumSetType is therefore 5, the number of responses each row waits for, and must change
        /// whenever a Set call is added to or removed from TrySet.
        /// </summary>
        protected enum SetType { KSet_NameInput, KSet_Description, KSet_PathOne, KSet_PathTwo, KSet_PathThree, KNum_SetType };
        protected const int KNumSetType = (int)SetType.KNum_SetType;
        #endregion

        #region フィールド
        private readonly SettingListNameModel _settingListNameModel;
        private readonly SettingListNameStoreModel _settingListNameStoreModel;
        private readonly CommonJsonModel _jsonModel;
        private readonly CommonPasswordModel _commonCryptokeyModel;
        /// <summary>
        /// Passed unchanged as the timeout argument of every AsCgiManagerSet created in InitSet.
        /// </summary>
        private const int KTimeout = 1000;
        /// <summary>
        /// One manager per row that gets requests, indexed in dispatch order; rebuilt on each
        /// SetListTask run.
        /// </summary>
        private AsCgiManagerSet[] _cgiSet;
        /// <summary>
        /// Rows whose five responses have not all arrived yet; read and written only under
        /// _lockCountFinishAll.
        /// </summary>
        private int _countFinishAll;
        /// <summary>
        /// True while a run is in progress. LocalWait polls it, and FinishAllCgiSet or an early
        /// exit in SetListTask clears it; guarded by _lockDoing.
        /// </summary>
        private bool _doing;
        #endregion

        #region メソッド
        /// <summary>
        /// Explicit implementation, so callers must cast to IDisposable. Disposing releases
        /// IsFinishExecCgiSet, which the constructor added to _disposables.
        /// </summary>
        void IDisposable.Dispose()
        {
            _disposables.Dispose();
        }
        #endregion

        #region フィールド
        private readonly CompositeDisposable _disposables = new CompositeDisposable();
        /// <summary>
        /// Status text written for a row whose five responses all succeeded.
        /// </summary>
        private readonly string KMessage_OK = "";
        private readonly string KMessage_IpAddressIsnotAccessible = "IP address is not accessible.";
        private readonly string KMessage_ErrorResponse  = "Error response";
        /// <summary>
        /// Where both locks are held, _lockCountFinishAll is taken first and _lockDoing inside it;
        /// keep that order so the two paths cannot deadlock.
        /// </summary>
        private readonly object _lockCountFinishAll = new object();
        private readonly object _lockDoing = new object();
        #endregion

        #region コンストラクタ
        public SettingNameExecCgiSet(SettingListNameModel settingListNameModel, SettingListNameStoreModel settingListNameStoreModel, CommonJsonModel jsonModel, CommonPasswordModel commonCryptokeyModel)
        {
            _settingListNameModel = settingListNameModel;
            _settingListNameStoreModel = settingListNameStoreModel;
            _jsonModel = jsonModel;            
            _commonCryptokeyModel = commonCryptokeyModel;
            // Starts false. SetListTask resets it to false for each run, and FinishAllCgiSet sets
            // it true when the last row completes.
            IsFinishExecCgiSet = new ReactiveProperty<bool>(false).AddTo(_disposables);
        }
        #endregion

        #region プロパティ
        public ReactiveProperty<bool> IsFinishExecCgiSet { get; set; }
        #endregion

        #region メソッド
        /// <summary>
        /// Blocks the caller until the whole run has finished. _doing is raised before any request
        /// is dispatched, so a response that completes the run clears it after it was set, and
        /// LocalWait then returns.
        /// </summary>
        public void SetList(string pathOne, string pathTwo, string pathThree)
        {

            lock (_lockDoing)
            {
                _doing = true;
            }
            Task.Run(() =>
            {
                SetListMain(pathOne, pathTwo, pathThree);
            }).Wait();
        }
        #endregion

        #region メソッド
        /// <summary>
        /// Sends all requests, then polls until the completion callbacks have cleared _doing.
        /// </summary>
        private void SetListMain(string pathOne, string pathTwo, string pathThree)
        {
            SetListTask(pathOne, pathTwo, pathThree);
            LocalWait();
        }
        #endregion

        #region メソッド
        /// <summary>
        /// Rows and stored rows are copied to arrays so they can be indexed by position alongside
        /// the config entries.
        /// </summary>
        private void SetListTask(string pathOne, string pathTwo, string pathThree)
        {
            var settingNameDataList = _settingListNameModel.SettingListNameData();
            SettingListNameInfo[] settingNameData = new SettingListNameInfo[settingNameDataList.Count];
            settingNameDataList.CopyTo(settingNameData, 0);

            var settingNameStoreDataList = _settingListNameStoreModel.SettingListNameStoreData();
            SettingListNameStoreInfo[] settingNameStoreData = new SettingListNameStoreInfo[settingNameStoreDataList.Count];
            settingNameStoreDataList.CopyTo(settingNameStoreData, 0);
            
            // With no config the run ends at once: _doing is cleared so LocalWait returns, but
            // IsFinishExecCgiSet is left as it was.
            var json = _jsonModel.ReadConfigFile();
            if (json == null)
            {
                lock (_lockDoing)
                {
                    _doing = false;
                }
                return;
            }

            int countInitialize = 0;
            // Arms every initialized row: its countdown starts at KNumSetType and its success flag
            // at true, so the first failing response can record a message.
            foreach (var settingNameInfo in settingNameDataList)
            {
                if (settingNameInfo.IsSuccessInit.Value)
                {
                    settingNameInfo.CountRowCgiSet.Value = KNumSetType;
                    settingNameInfo.IsSuccessCgiSet.Value = true;
                    countInitialize++;
                }
            }
            IsFinishExecCgiSet.Value = false;
            // The lock is held while all requests are issued, so a callback running on another
            // thread cannot decrement _countFinishAll until dispatch is complete.
            lock (_lockCountFinishAll)
            {
                _countFinishAll = countInitialize;
                // With no initialized row no request is sent, so completion is signalled here.
                if (countInitialize == 0)
                {
                    lock (_lockDoing)
                    {
                        _doing = false;
                    }
                    IsFinishExecCgiSet.Value = true;
                    return;
                }
                int idx = 0;
                int cgiIdx = 0;
                // First pass sizes _cgiSet. idx counts config entries whose three paths equal the
                // arguments and selects the row at that position; cgiIdx counts those whose row is
                // initialized. Example: entries A (match), B (no match), C (match) pair row 0 with
                // A and row 1 with C; if only row 1 is initialized, _cgiSet gets one slot.
                foreach (var searchInfo in json.Search)
                {
                    if ((pathOne == searchInfo.PathOne) && (pathTwo == searchInfo.PathTwo) && (pathThree == searchInfo.PathThree))
                    {
                        if (settingNameData[idx].IsSuccessInit.Value)
                        {
                            cgiIdx++;
                        }
                        idx++;
                    }
                }
                _cgiSet = new AsCgiManagerSet[cgiIdx];
                for (int i = 0; i < cgiIdx; i++)
                {
                    _cgiSet[i] = null;
                }
                idx = 0;
                cgiIdx = 0;
                // Second pass repeats the same pairing and sends the requests, so cgiIdx here runs
                // from 0 to the last slot of _cgiSet.
                foreach (var settingNameInfo in json.Search)
                {
                    if ((pathOne == settingNameInfo.PathOne) && (pathTwo == settingNameInfo.PathTwo) && (pathThree == settingNameInfo.PathThree))
                    {
                        if (settingNameData[idx].IsSuccessInit.Value)
                        {
                            string cgiAddress = settingNameInfo.IpAddress;
                            string cgiUsername;
                            // Username comes from the common model when the entry is marked
                            // default, otherwise from the entry itself.
                            if (settingNameInfo.Username.IsDefault == true)
                            {
                                cgiUsername = _commonCryptokeyModel.Username();
                            }
                            else
                            {
                                cgiUsername = settingNameInfo.Username.Username;
                            }
                            string cgiCryptokey;
                            // When the entry shares the admin key, that key is used as is.
                            // Otherwise salt and IV are generated from the admin key and used to
                            // decrypt the entry's stored key.
                            if (settingNameInfo.Cryptokey.SameAsAdmin == true)
                            {
                                cgiCryptokey = _commonCryptokeyModel.Cryptokey();
                            }
                            else
                            {
                                _commonCryptokeyModel.GenKeyFromPassword(_commonCryptokeyModel.Cryptokey(), out var salt, out var iv);
                                cgiCryptokey = _commonCryptokeyModel.Decrypt(settingNameInfo.Cryptokey.Cryptokey, salt, iv);
                            }
                            SetListMain(cgiIdx, cgiAddress, cgiUsername, cgiCryptokey, settingNameData[idx], settingNameStoreData[idx]);
                            cgiIdx++;
                        }
                        idx++;
                    }
                }
            }
        }
        #endregion

        #region メソッド
        /// <summary>
        /// Creates the row's manager if needed, then issues its five writes.
        /// </summary>
        private void SetListMain(int cgiIdx, string ipAddress, string user, string pass, SettingListNameInfo settingNameInfo, SettingListNameStoreInfo settingNameStoreInfo)
        {
            InitSet(cgiIdx, ipAddress, user, pass);
            TrySet(cgiIdx, settingNameInfo, settingNameStoreInfo);
        }
        #endregion

        #region メソッド
        /// <summary>
        /// Fills the slot only when it is empty, so a second call for the same index reuses the
        /// existing manager and ignores the new address and credentials.
        /// </summary>
        private void InitSet(int cgiIdx, string ipAddress, string user, string pass)
        {
            if (_cgiSet[cgiIdx] == null)
            {
                _cgiSet[cgiIdx] = new AsCgiManagerSet(ipAddress, KTimeout,user, pass);
            }
        }
        #endregion

        #region メソッド
        /// <summary>
        /// Issues exactly KNumSetType requests; each callback counts the row down once.
        /// </summary>
        private void TrySet(int cgiIdx, SettingListNameInfo settingNameInfo, SettingListNameStoreInfo settingNameStoreInfo)
        {
            TrySetNameInput(cgiIdx, settingNameInfo, settingNameStoreInfo);
            TrySetDescription(cgiIdx, settingNameInfo, settingNameStoreInfo);
            TrySetPathOne(cgiIdx, settingNameInfo, settingNameStoreInfo);
            TrySetPathTwo(cgiIdx, settingNameInfo, settingNameStoreInfo);
            TrySetPathThree(cgiIdx, settingNameInfo, settingNameStoreInfo);
        }
        #endregion

        #region メソッド
        /// <summary>
        /// Each TrySet* method sends one key/value pair and routes its status code to
        /// ResponceForSet, which does the bookkeeping for the row.
        /// </summary>
        private void TrySetNameInput(int cgiIdx, SettingListNameInfo settingNameInfo, SettingListNameStoreInfo settingNameStoreInfo)
        {
            string cgiValue = settingNameInfo.NameInput.Value;
            string cgiKey = "MicName";
            _cgiSet[cgiIdx].Set(cgiKey, cgiValue, (statusCode) =>
            {
                ResponceForSet(statusCode, settingNameInfo, settingNameStoreInfo);
            });
        }
        #endregion

        #region メソッド
        private void TrySetDescription(int cgiIdx, SettingListNameInfo settingNameInfo, SettingListNameStoreInfo settingNameStoreInfo)
        {
            string cgiValue = settingNameInfo.Description.Value;
            string cgiKey = "MicDescription";
            _cgiSet[cgiIdx].Set(cgiKey, cgiValue, (statusCode) =>
            {
                ResponceForSet(statusCode, settingNameInfo, settingNameStoreInfo);
            });
        }
        #endregion

        #region メソッド
        private void TrySetPathOne(int cgiIdx, SettingListNameInfo settingNameInfo, SettingListNameStoreInfo settingNameStoreInfo)
        {
            string cgiValue = settingNameInfo.PathOne.Value;
            string cgiKey = "MicPath1";
            _cgiSet[cgiIdx].Set(cgiKey, cgiValue, (statusCode) =>
            {
                ResponceForSet(statusCode, settingNameInfo, settingNameStoreInfo);
            });
        }
        #endregion

        #region メソッド
        private void TrySetPathTwo(int cgiIdx, SettingListNameInfo settingNameInfo, SettingListNameStoreInfo settingNameStoreInfo)
        {
            string cgiValue = settingNameInfo.PathTwo.Value;
            string cgiKey = "MicPath2";
            _cgiSet[cgiIdx].Set(cgiKey, cgiValue, (statusCode) =>
            {
                ResponceForSet(statusCode, settingNameInfo, settingNameStoreInfo);
            });
        }
        #endregion

        #region メソッド
        private void TrySetPathThree(int cgiIdx, SettingListNameInfo settingNameInfo, SettingListNameStoreInfo settingNameStoreInfo)
        {
            string cgiValue = settingNameInfo.PathThree.Value;
            string cgiKey = "MicPath3";
            _cgiSet[cgiIdx].Set(cgiKey, cgiValue, (statusCode) =>
            {
                ResponceForSet(statusCode, settingNameInfo, settingNameStoreInfo);
            });
        }
        #endregion

        #region メソッド
        /// <summary>
        /// Only the first non-OK response of a row changes the status, because IsSuccessCgiSet is
        /// cleared right after. A timeout gives the not-accessible message and any other non-OK
        /// code the error message. Every response, OK or not, then counts the row down.
        /// </summary>
        private void ResponceForSet(HttpStatusCode statusCode, SettingListNameInfo settingNameInfo, SettingListNameStoreInfo settingNameStoreInfo)
        {
            if ((statusCode != HttpStatusCode.OK)&&
                (settingNameInfo.IsSuccessCgiSet.Value))
            {
                if (statusCode == HttpStatusCode.RequestTimeout)
                {
                    settingNameStoreInfo.Status.Value = KMessage_IpAddressIsnotAccessible;
                }
                else
                {
                    settingNameStoreInfo.Status.Value = KMessage_ErrorResponse;
                }
                settingNameInfo.IsSuccessCgiSet.Value = false;
            }
            FinishRowCgiSet(settingNameInfo, settingNameStoreInfo);
        }
        #endregion

        #region メソッド
        /// <summary>
        /// Countdown per row: with KNumSetType 5, the fifth response takes it from 1 to 0. That
        /// response writes KMessage_OK if no response failed and counts the row down in
        /// _countFinishAll.
        /// </summary>
        private void FinishRowCgiSet(SettingListNameInfo settingNameInfo, SettingListNameStoreInfo settingNameStoreInfo)
        {
            if (settingNameInfo.CountRowCgiSet.Value > 0)
            {
                settingNameInfo.CountRowCgiSet.Value--;
            }
            if(settingNameInfo.CountRowCgiSet.Value == 0)
            {
                if (settingNameInfo.IsSuccessCgiSet.Value)
                {
                    settingNameStoreInfo.Status.Value = KMessage_OK;
                }
                FinishAllCgiSet();
            }
        }
        #endregion

        #region メソッド
        /// <summary>
        /// The last completed row clears _doing, which releases LocalWait, and sets
        /// IsFinishExecCgiSet for observers. The &gt; 0 guard keeps the counter from going
        /// negative.
        /// </summary>
        private void FinishAllCgiSet()
        {
            lock (_lockCountFinishAll)
            {
                if (_countFinishAll > 0)
                {
                    _countFinishAll--;
                }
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
        #endregion

        #region メソッド
        /// <summary>
        /// Polls _doing every 100 ms under its lock. There is no timeout, so the wait ends only
        /// when FinishAllCgiSet or an early exit in SetListTask clears the flag.
        /// </summary>
        private void LocalWait()
        {
            for (; ; )
            {
                bool doing;
                lock (_lockDoing)
                {
                    doing = _doing;
                }
                if (!doing)
                {
                    break;
                }
                Thread.Sleep(100);
            }
        }
        #endregion
    }
}
