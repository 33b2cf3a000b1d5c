/*
 * Runs the second stage of an audio settings push: for rows that are enabled and whose
 * IsSuccessCgiSetFirst is still true, sends a single AppConfigSetup write to each matching device,
 * then blocks the caller until every response is in. The flow matches the first stage: SetList
 * marks the run active, SetListTask primes per-row and shared counters, creates one
 * AsCgiManagerSet per selected device and sends, and callbacks count down until FinishAllCgiSet
 * clears _doing so LocalWait returns. Rows and config entries are paired by position among
 * path-matching entries. A row that finishes without an error has its Status cleared to an empty
 * message.
 */
using System;
using System.Net;
using Reactive.Bindings;
using System.Reactive.Disposables;
using Reactive.Bindings.Extensions;
using System.Threading.Tasks;
using System.Threading;
using Norvilia.Services;

namespace Norvilia.Models
{
    public class SettingAudioExecCgiSetSecond :IDisposable
    {
        /// <summary>
        /// The single member before KNum_SetType names the one write sent per device, so each row
        /// expects one response by default.
        /// </summary>
        protected enum SetType
        {
            KSet_AppConfigSetup=0,
            KNum_SetType=1,
        };
        protected const int KNumSetType = (int)SetType.KNum_SetType;

        private readonly SettingListAudioModel _settingListAudioModel = null;
        private readonly CommonJsonModel _jsonModel = null;
        private readonly CommonPasswordModel _commonCryptokeyModel = null;
        private readonly CompositeDisposable _disposables = new CompositeDisposable();

        /// <summary>
        /// Passed as the timeout argument to every AsCgiManagerSet created in InitSet.
        /// </summary>
        private const int KTimeout = 1000;
        private AsCgiManagerSet[] _cgiSet = null;
        /// <summary>
        /// Written to Status when a row's write succeeds, clearing any earlier message.
        /// </summary>
        private readonly string KMessage_OK = "";
        private readonly string KMessage_IpAddressIsnotAccessible = "IP address is not accessible.";
        private readonly string KMessage_ErrorResponse = "Error response";
        private readonly object _lockCountFinishAll = new object();
        /// <summary>
        /// Number of rows still waiting for their response; guarded by _lockCountFinishAll because
        /// callbacks change it.
        /// </summary>
        private int _countFinishAll = 0;
        private readonly object _lockDoing = new object();
        /// <summary>
        /// True from SetList until the last row finishes or SetListTask exits early; LocalWait
        /// polls it.
        /// </summary>
        private bool _doing = false; // lock _lockDoing

        public SettingAudioExecCgiSetSecond(SettingListAudioModel settingListAudioModel,
            CommonJsonModel jsonModel,
            CommonPasswordModel commonCryptokeyModel)
        {
            _settingListAudioModel = settingListAudioModel;
            _jsonModel = jsonModel;
            _commonCryptokeyModel = commonCryptokeyModel;

            // Turns false at the start of a run and true when the last row finishes or nothing is
            // to be sent.
            IsFinishExecCgiSet = new ReactiveProperty<bool>(false).AddTo(_disposables);
            IsWaiting = new ReactiveProperty<bool>(false).AddTo(_disposables);
        }

        /// <summary>
        /// Disposing releases the two reactive properties added in the constructor.
        /// </summary>
        void IDisposable.Dispose() => _disposables.Dispose();

        public ReactiveProperty<bool> IsFinishExecCgiSet { get; set; }
        public ReactiveProperty<bool> IsWaiting { get; set; }
        /// <summary>
        /// Blocks the calling thread for the whole run; _doing is raised first, so LocalWait waits
        /// until a finish path clears it.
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
        /// <summary>
        /// Sends first, then polls until the callbacks report the run finished.
        /// </summary>
        private void SetListMain(string pathOne, string pathTwo, string pathThree)
        {
            SetListTask(pathOne, pathTwo, pathThree);
            LocalWait();
        }
        private void SetListTask(string pathOne, string pathTwo, string pathThree)
        {
            // Setting lists
            ReactiveCollection<SettingListAudioInfo> listAudio = _settingListAudioModel.SettingListAudioData();
            // A positional copy lets rows be indexed in step with matching config entries.
            SettingListAudioInfo[] audioInfo = new SettingListAudioInfo[listAudio.Count];
            listAudio.CopyTo(audioInfo, 0);

            AsJsonInfo jsonInfo = _jsonModel.ReadConfigFile(null);
            if (jsonInfo == null)
            {
                // Nothing is sent; clearing _doing lets LocalWait, and so SetList, return.
                lock (_lockDoing)
                {
                    _doing = false;
                }
                return;
            }

            // Only rows whose first-stage writes all succeeded take part. Example: with
            // NoiseGateIndex 3 the counter starts at 1 - 1 = 0; the response's decrement is then
            // skipped by the guard in FinishRowCgiSet, and the row still finishes on that one
            // response.
            int countItems = 0;
            foreach (SettingListAudioInfo setAudio in listAudio)
            {
                if (setAudio.IsEnabled.Value &&
                    setAudio.IsSuccessCgiSetFirst.Value)
                {
                    setAudio.CountRowCgiSetSecond.Value = KNumSetType;
                    if (setAudio.NoiseGateIndex.Value == 3)
                    {
                        setAudio.CountRowCgiSetSecond.Value--;
                    }
                    // Starts as success; ResponceForSet clears it if the response is not OK.
                    setAudio.IsSuccessCgiSetSecond.Value = true;
                    countItems++;
                }
            }

            IsFinishExecCgiSet.Value = false;
            byte[] salt = null;
            byte[] iv = null;
            lock (_lockCountFinishAll)
            {
                // Set before any write is sent, so early callbacks count down from the full total.
                _countFinishAll = countItems;
            }
            // Finish CGI set
            if (countItems == 0)
            {
                lock(_lockDoing)
                {
                    _doing = false;
                }
                IsFinishExecCgiSet.Value = true;
                return;
            }

            // First pass only sizes _cgiSet; itr advances on every path-matching entry so it stays
            // aligned with audioInfo, while numSearch counts only the rows that take part.
            int itr = 0;
            int numSearch = 0;
            foreach (AsJsonInfoSearch jsonInfoSearch in jsonInfo.Search)
            {
                if (pathOne == jsonInfoSearch.PathOne &&
                    pathTwo == jsonInfoSearch.PathTwo &&
                    pathThree == jsonInfoSearch.PathThree)
                {
                    if (audioInfo[itr].IsEnabled.Value &&
                        audioInfo[itr].IsSuccessCgiSetFirst.Value)
                    {
                        numSearch++;
                    }
                    itr++;
                }
            }
            _cgiSet = new AsCgiManagerSet[numSearch];

            for (int idx = 0; idx < numSearch; idx++)
            {
                _cgiSet[idx] = null;
            }

            // Second pass repeats the walk, now creating managers and sending.
            itr = 0;
            numSearch = 0;
            foreach (AsJsonInfoSearch jsonInfoSearch in jsonInfo.Search)
            {
                if (pathOne == jsonInfoSearch.PathOne &&
                    pathTwo == jsonInfoSearch.PathTwo &&
                    pathThree == jsonInfoSearch.PathThree)
                {
                    if (audioInfo[itr].IsEnabled.Value &&
                        audioInfo[itr].IsSuccessCgiSetFirst.Value)
                    {
                        string ipAddress = jsonInfoSearch.IpAddress;
                        string macAddress = jsonInfoSearch.MacAddress;
                        // The default flag selects the shared username; otherwise the entry's own
                        // username is used.
                        string username = jsonInfoSearch.Username.IsDefault == true ? _commonCryptokeyModel.Username() : jsonInfoSearch.Username.Username;
                        // SameAsAdmin takes the shared key as the password; otherwise the stored
                        // value is decrypted with a salt and IV derived from that shared key.
                        string pass = jsonInfoSearch.Cryptokey.SameAsAdmin == true ? _commonCryptokeyModel.Cryptokey() : null;
                        if (jsonInfoSearch.Cryptokey.SameAsAdmin != true)
                        {
                            _commonCryptokeyModel.GenKeyFromPassword(_commonCryptokeyModel.Cryptokey(), out salt, out iv);
                            pass = _commonCryptokeyModel.Decrypt(jsonInfoSearch.Cryptokey.Cryptokey, salt, iv);
                        }
                        // numSearch is this device's slot in _cgiSet.
                        SetListMain(numSearch, ipAddress, username, pass, audioInfo[itr]);

                        numSearch++;
                    }
                    itr++;
                }
            }
        }

        private void SetListMain(int cgiIdx, string ipAddress, string user, string pass, SettingListAudioInfo settingAudioInfo)
        {
            InitSet(cgiIdx, ipAddress, user, pass);

            // CGI Set : Second
            TrySet(cgiIdx, settingAudioInfo);
        }
        /// <summary>
        /// A manager is created only for an empty slot, which after the null fill is the first use
        /// of each index.
        /// </summary>
        private void InitSet(int cgiIdx, string ipAddress, string user, string pass)
        {
            const int KTimeout = SettingAudioExecCgiSetSecond.KTimeout;
            if (_cgiSet[cgiIdx] == null)
            {
                _cgiSet[cgiIdx] = new AsCgiManagerSet(ipAddress, KTimeout, user, pass, false);
            }
        }
        private void TrySet(int cgiIdx, SettingListAudioInfo settingAudioInfo)
        {
            TrySetAppConfigSetup(cgiIdx, settingAudioInfo);
        }
        /// <summary>
        /// One write per device, whose callback counts the row down once.
        /// </summary>
        private void TrySetAppConfigSetup(int cgiIdx, SettingListAudioInfo settingAudioInfo)
        {
            string attr = "AppConfigSetup";
            _cgiSet[cgiIdx].Set(attr, "save,mas",
                (statusCode) =>
                {
                    ResponceForSet(statusCode, settingAudioInfo);
                });
        }
        /// <summary>
        /// RequestTimeout shows the not-accessible message and any other non-OK code the error
        /// message; only the first failure for a row is recorded. Every response, OK or not, counts
        /// the row down.
        /// </summary>
        private void ResponceForSet(HttpStatusCode statusCode, SettingListAudioInfo settingAudioInfo)
        {
            if (statusCode != HttpStatusCode.OK && settingAudioInfo.IsSuccessCgiSetSecond.Value)
            {
                if (statusCode == HttpStatusCode.RequestTimeout)
                {
                    // Timeout
                    settingAudioInfo.Status.Value = KMessage_IpAddressIsnotAccessible;
                }
                else
                {
                    settingAudioInfo.Status.Value = KMessage_ErrorResponse;
                }
                settingAudioInfo.IsSuccessCgiSetSecond.Value = false;
            }
            FinishRowCgiSet(settingAudioInfo);
        }
        private void FinishRowCgiSet(SettingListAudioInfo settingAudioInfo)
        {
            // The guard keeps the counter at zero or above, which is what lets a row primed at 0
            // still finish.
            if (settingAudioInfo.CountRowCgiSetSecond.Value > 0)
            {
                settingAudioInfo.CountRowCgiSetSecond.Value--;
            }
            if (settingAudioInfo.CountRowCgiSetSecond.Value == 0)
            {
                // Status is cleared only for rows with no failed response in this stage, so an
                // error message set in ResponceForSet stays visible.
                if (settingAudioInfo.IsSuccessCgiSetSecond.Value)
                {
                    settingAudioInfo.Status.Value = KMessage_OK;
                }
                FinishAllCgiSet();
            }
        }
        /// <summary>
        /// Takes _lockCountFinishAll and then _lockDoing; LocalWait takes only _lockDoing. The row
        /// that brings the count to zero clears _doing and raises IsFinishExecCgiSet.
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
                    lock(_lockDoing)
                    {
                        _doing = false;
                    }
                    IsFinishExecCgiSet.Value = true;
                }
            }
        }
        /// <summary>
        /// Polls every 100 ms until _doing is false, keeping SetList's task open until every row
        /// has finished.
        /// </summary>
        private void LocalWait()
        {
            while(true)
            {
                bool localDoing;
                lock(_lockDoing)
                {
                    localDoing = _doing;
                }
                if(localDoing == false)
                {
                    break;
                }
                Thread.Sleep(100);
            }
        }
    }
}
