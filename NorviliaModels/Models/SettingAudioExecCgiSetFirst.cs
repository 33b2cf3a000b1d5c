/*
 * Pushes per-row audio settings to every enabled device whose config entry matches a given
 * three-part path, sending up to five attribute writes per device and blocking the caller until
 * all responses are in. SetList marks a run as active and runs SetListMain on a task it waits on.
 * SetListTask primes a pending-response counter on each enabled row and a shared count of
 * unfinished rows, builds one AsCgiManagerSet per matching enabled device, and fires the writes.
 * Each response callback counts its row down; when a row reaches zero the shared count drops, and
 * when that hits zero _doing is cleared and IsFinishExecCgiSet turns true, ending LocalWait's
 * polling. Rows are paired with config entries by position: the n-th path-matching entry goes with
 * the n-th row.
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
    public class SettingAudioExecCgiSetFirst :IDisposable
    {
        /// <summary>
        /// Each member before KNum_SetType names one write sent to a device, so KNum_SetType is the
        /// number of responses a row expects by default.
        /// </summary>
        protected enum SetType
        {
            KSet_Ch1CaptureRange=0,
            KSet_Ch1NoiseCanceller=1,
            KSet_Ch1FeedbackReducer=2,
            KSet_Ch1NoiseGateEnable=3,
            KSet_Ch1NoiseGate=4,
            KNum_SetType=5,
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
        /// <summary>
        /// One manager per matching enabled device, indexed in the order those devices are met in
        /// the config; reallocated on every run with work.
        /// </summary>
        private AsCgiManagerSet[] _cgiSet = null;
        private readonly string KMessage_IpAddressIsnotAccessible = "IP address is not accessible.";
        private readonly string KMessage_ErrorResponse = "Error response";
        private readonly object _lockCountFinishAll = new object();
        /// <summary>
        /// Number of rows still waiting for responses; read and written only under
        /// _lockCountFinishAll because response callbacks change it.
        /// </summary>
        private int _countFinishAll = 0;
        private readonly object _lockDoing = new object();
        /// <summary>
        /// True from SetList until the last row finishes or SetListTask exits early; LocalWait
        /// polls it to decide when SetList may return.
        /// </summary>
        private bool _doing = false; // lock _lockDoing

        public SettingAudioExecCgiSetFirst(SettingListAudioModel settingListAudioModel,
            CommonJsonModel jsonModel,
            CommonPasswordModel commonCryptokeyModel)
        {
            _settingListAudioModel = settingListAudioModel;
            _jsonModel = jsonModel;
            _commonCryptokeyModel = commonCryptokeyModel;

            // Turns false at the start of a run and true when the last row finishes or there is
            // nothing to send.
            IsFinishExecCgiSet = new ReactiveProperty<bool>(false).AddTo(_disposables);
            IsWaiting = new ReactiveProperty<bool>(false).AddTo(_disposables);
        }

        /// <summary>
        /// Disposing releases the two reactive properties added to _disposables in the constructor.
        /// </summary>
        void IDisposable.Dispose() => _disposables.Dispose();

        public ReactiveProperty<bool> IsFinishExecCgiSet { get; set; }
        public ReactiveProperty<bool> IsWaiting { get; set; }
        /// <summary>
        /// Blocks the calling thread for the whole run. _doing is raised before the task starts, so
        /// LocalWait keeps polling until FinishAllCgiSet or an early exit in SetListTask clears it.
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
        /// Sends every write first, then waits for the callbacks; without LocalWait, SetList would
        /// return while responses are still pending.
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
            // A positional copy lets rows be indexed in step with the matching config entries
            // below.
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

            // Primes each enabled row. Example: NoiseGateIndex 3 gives 5 - 1 = 4 expected
            // responses, because TrySetCh1NoiseGate sends nothing then; any other index gives 5.
            int countItems = 0;
            foreach (SettingListAudioInfo setAudio in listAudio)
            {
                if (setAudio.IsEnabled.Value)
                {
                    setAudio.CountRowCgiSetFirst.Value = KNumSetType;
                    if (setAudio.NoiseGateIndex.Value == 3)
                    {
                        setAudio.CountRowCgiSetFirst.Value--;
                    }
                    // Starts as success; ResponceForSet clears it on the first non-OK response for
                    // the row.
                    setAudio.IsSuccessCgiSetFirst.Value = true;
                    countItems++;
                }
            }

            IsFinishExecCgiSet.Value = false;
            byte[] salt = null;
            byte[] iv = null;
            lock (_lockCountFinishAll)
            {
                // Set before any write is sent, so callbacks that arrive early count down from the
                // right total.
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

            // First pass only sizes _cgiSet. itr advances on every path-matching entry, enabled or
            // not, keeping it aligned with audioInfo. Example: matches A, B, C against rows 0
            // enabled, 1 disabled, 2 enabled give numSearch 2, with A later using slot 0 and C
            // slot 1.
            int itr = 0;
            int numSearch = 0;
            foreach (AsJsonInfoSearch jsonInfoSearch in jsonInfo.Search)
            {
                if (pathOne == jsonInfoSearch.PathOne &&
                    pathTwo == jsonInfoSearch.PathTwo &&
                    pathThree == jsonInfoSearch.PathThree)
                {
                    if (audioInfo[itr].IsEnabled.Value)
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

            // Second pass repeats the same walk, now creating managers and sending writes.
            itr = 0;
            numSearch = 0;
            foreach (AsJsonInfoSearch jsonInfoSearch in jsonInfo.Search)
            {
                if (pathOne == jsonInfoSearch.PathOne &&
                    pathTwo == jsonInfoSearch.PathTwo &&
                    pathThree == jsonInfoSearch.PathThree)
                {
                    if (audioInfo[itr].IsEnabled.Value)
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
                        // numSearch here is the slot in _cgiSet for this device.
                        SetListMain(numSearch, ipAddress, username, pass, audioInfo[itr]);

                        numSearch++;
                    }
                    itr++;
                }
            }
        }

        /// <summary>
        /// Creates or reuses the device's manager, then sends its writes.
        /// </summary>
        private void SetListMain(int cgiIdx, string ipAddress, string user, string pass, SettingListAudioInfo settingAudioInfo)
        {
            InitSet(cgiIdx, ipAddress, user, pass);

            // CGI Set : First
            TrySet(cgiIdx, settingAudioInfo);
        }
        private void InitSet(int cgiIdx, string ipAddress, string user, string pass)
        {
            const int KTimeout = SettingAudioExecCgiSetFirst.KTimeout;
            // A manager is created only for an empty slot, which after the null fill in
            // SetListTask is the first use of each index.
            if (_cgiSet[cgiIdx] == null)
            {
                _cgiSet[cgiIdx] = new AsCgiManagerSet(ipAddress, KTimeout, user, pass, false);
            }
        }
        /// <summary>
        /// Each Set call below registers one callback that counts the row down once, so the number
        /// of writes sent must equal the count primed in SetListTask.
        /// </summary>
        private void TrySet(int cgiIdx, SettingListAudioInfo settingAudioInfo)
        {
            TrySetCh1CaptureRange(cgiIdx, settingAudioInfo);
            TrySetCh1NoiseCanceller(cgiIdx, settingAudioInfo);
            TrySetCh1FeedbackReducer(cgiIdx, settingAudioInfo);
            TrySetCh1NoiseGateEnable(cgiIdx, settingAudioInfo);
            TrySetCh1NoiseGate(cgiIdx, settingAudioInfo);
        }
        /// <summary>
        /// Index 0 sends wide, 1 sends standard, and any other value sends narrow.
        /// </summary>
        private void TrySetCh1CaptureRange(int cgiIdx, SettingListAudioInfo settingAudioInfo)
        {
            string setValue = "narrow";
            switch (settingAudioInfo.CaptureRangeIndex.Value)
            {
                case 0: setValue = "wide"; break;
                case 1: setValue = "standard"; break;
                default: break;
            }

            string attr = "Ch1CaptureRange";
            _cgiSet[cgiIdx].Set(attr, setValue,
                (statusCode) =>
                {
                    ResponceForSet(statusCode, settingAudioInfo);
                });
        }
        /// <summary>
        /// Index 0 sends high, 1 sends middle, and any other value sends low.
        /// </summary>
        private void TrySetCh1NoiseCanceller(int cgiIdx, SettingListAudioInfo settingAudioInfo)
        {
            string setValue = "low";
            switch (settingAudioInfo.NoiseReductionIndex.Value)
            {
                case 0: setValue = "high"; break;
                case 1: setValue = "middle"; break;
                default: break;
            }

            string attr = "Ch1NoiseCanceller";
            _cgiSet[cgiIdx].Set(attr, setValue,
                (statusCode) =>
                {
                    ResponceForSet(statusCode, settingAudioInfo);
                });
        }
        /// <summary>
        /// Same index mapping as the noise canceller: 0 high, 1 middle, anything else low.
        /// </summary>
        private void TrySetCh1FeedbackReducer(int cgiIdx, SettingListAudioInfo settingAudioInfo)
        {
            string setValue = "low";
            switch (settingAudioInfo.FeedbackReducerIndex.Value)
            {
                case 0: setValue = "high"; break;
                case 1: setValue = "middle"; break;
                default: break;
            }

            string attr = "Ch1FeedbackReducer";
            _cgiSet[cgiIdx].Set(attr, setValue,
                (statusCode) =>
                {
                    ResponceForSet(statusCode, settingAudioInfo);
                });
        }
        /// <summary>
        /// Index 3 means the gate is off; this write is sent for every row, so the device is told
        /// either way.
        /// </summary>
        private void TrySetCh1NoiseGateEnable(int cgiIdx, SettingListAudioInfo settingAudioInfo)
        {
            string setValue = "off";
            if (settingAudioInfo.NoiseGateIndex.Value != 3)
            {
                setValue = "on";
            }

            string attr = "Ch1NoiseGateEnable";
            _cgiSet[cgiIdx].Set(attr, setValue,
                (statusCode) =>
                {
                    ResponceForSet(statusCode, settingAudioInfo);
                });
        }
        /// <summary>
        /// Sends nothing for index 3, which matches the decrement in SetListTask. Otherwise 0 sends
        /// high, 1 middle, and for example 2 sends low.
        /// </summary>
        private void TrySetCh1NoiseGate(int cgiIdx, SettingListAudioInfo settingAudioInfo)
        {
            if (settingAudioInfo.NoiseGateIndex.Value == 3)
            {
                return;
            }

            string setValue = "low";
            switch (settingAudioInfo.NoiseGateIndex.Value)
            {
                case 0: setValue = "high"; break;
                case 1: setValue = "middle"; break;
                default: break;
            }

            string attr = "Ch1NoiseGate";
            _cgiSet[cgiIdx].Set(attr, setValue,
                (statusCode) =>
                {
                    ResponceForSet(statusCode, settingAudioInfo);
                });
        }
        /// <summary>
        /// Only the first failure per row is recorded: once IsSuccessCgiSetFirst is false, later
        /// errors leave Status alone. RequestTimeout shows the not-accessible message; any other
        /// non-OK code shows the error message. Every response, OK or not, still counts the row
        /// down.
        /// </summary>
        private void ResponceForSet(HttpStatusCode statusCode, SettingListAudioInfo settingAudioInfo)
        {
            if (statusCode != HttpStatusCode.OK && settingAudioInfo.IsSuccessCgiSetFirst.Value)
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
                settingAudioInfo.IsSuccessCgiSetFirst.Value = false;
            }
            FinishRowCgiSet(settingAudioInfo);
        }
        private void FinishRowCgiSet(SettingListAudioInfo settingAudioInfo)
        {
            // The guard keeps the counter from going negative; the row counts as finished once it
            // reads zero.
            if (settingAudioInfo.CountRowCgiSetFirst.Value > 0)
            {
                settingAudioInfo.CountRowCgiSetFirst.Value--;
            }
            if (settingAudioInfo.CountRowCgiSetFirst.Value == 0)
            {
                FinishAllCgiSet();
            }
        }
        /// <summary>
        /// Takes _lockCountFinishAll, then _lockDoing; LocalWait takes only _lockDoing, so these
        /// two paths cannot wait on each other. The row that brings the count to zero ends the run.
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
        /// Polls every 100 ms until _doing is false; this is what holds SetList's task open.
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
