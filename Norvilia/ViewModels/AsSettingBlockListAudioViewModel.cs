/*
 * Backs a per-device audio settings list. It exposes SettingListAudioInfo rows from
 * SettingListAudioModel and turns row events from the view into calls that push the gain and five
 * equalizer bands to the device at each row's IP address. Executing Loaded reads the config file
 * into _readJsonInfo. GetSearchInfo later scans that data to find per-address credentials for
 * every push, and until Loaded runs the username and password passed on are null. Each setting
 * follows one cycle: GotFocus snapshots the value, and LostFocus range-checks it, restores the
 * snapshot if it is out of range, then sends it. The up and down buttons send directly, and Setup
 * opens the device's web page in a browser process.
 */
using Norvilia.Models;
using Norvilia.Services;
using Prism.Mvvm;
using Reactive.Bindings;
using Reactive.Bindings.Extensions;
using System;
using System.Diagnostics;
using System.Reactive.Disposables;
using System.Reactive.Linq;

namespace Norvilia.ViewModels
{
    /// <summary>
    /// AsSettingBlockListAudioViewModel
    /// </summary>
    [Prism.Regions.RegionMemberLifetime(KeepAlive = false)]
    public class AsSettingBlockListAudioViewModel : BindableBase, IDisposable
    {
        // Model
        private readonly SettingListAudioModel _settingListAudioModel;
        /// <summary>
        /// Each of these setting models receives one value, the gain or one equalizer band,
        /// together with the address, username and password of the target device, through SetGain
        /// or SetEqualizer.
        /// </summary>
        private readonly SettingAudioGainModel _settingAudioGainModel;
        private readonly SettingAudioEqualizer60HzModel _settingAudioEqualizer60HzModel;
        private readonly SettingAudioEqualizer250HzModel _settingAudioEqualizer250HzModel;
        private readonly SettingAudioEqualizer1kHzModel _settingAudioEqualizer1kHzModel;
        private readonly SettingAudioEqualizer4kHzModel _settingAudioEqualizer4kHzModel;
        private readonly SettingAudioEqualizer12kHzModel _settingAudioEqualizer12kHzModel;
        /// <summary>
        /// Supplies the default username and common key, derives key and IV from that key, and
        /// decrypts per-device passwords in GetPassword.
        /// </summary>
        private readonly CommonPasswordModel _commonCryptokeyModel;
        /// <summary>
        /// Source of _readJsonInfo; it is only called from the Loaded subscription.
        /// </summary>
        protected readonly CommonJsonModel _jsonModel;

        // Data
        private AsJsonInfo _readJsonInfo;

        /// <summary>
        /// _commonDetachModel
        /// </summary>
        private readonly CommonLayerOneDetachModel _commonDetachModel;

        /// <summary>
        /// Loaded
        /// </summary>
        public ReactiveCommand Loaded { get; set; }

        /// <summary>
        /// SettingListAudioData
        /// </summary>
        public ReactiveCollection<SettingListAudioInfo> SettingListAudioData { get; set; }

        /// <summary>
        /// IsAllSelected
        /// </summary>
        public ReactiveProperty<bool?> IsAllSelected { get; set; }

        // コールバック

        public Action<object> CallbackSetupClick => new Action<object>(SetupClickCallback);

        /// <summary>
        /// Each getter builds a new delegate on every read. These four map the view's focus and
        /// button events for the gain to the methods below.
        /// </summary>
        public Action<object> CallbackMicGainGotFocus => new Action<object>((object e) => MicGainGotFocusCallback(e));
        /// <summary>
        /// LostFocus also carries the control's minimum and maximum; if either is null, the range
        /// check is skipped and the value is sent as typed.
        /// </summary>
        public Action<object, int?, int?> CallbackMicGainLostFocus => new Action<object, int?, int?>((object e, int? min, int? max) => MicGainLostFocusCallback(e, min, max));
        public Action<object> CallbackMicGainDownButton => new Action<object>((object e) => MicGainDownButtonCallback(e));
        public Action<object> CallbackMicGainUpButton => new Action<object>((object e) => MicGainUpButtonCallback(e));

        /// <summary>
        /// The five equalizer bands repeat the gain pattern, each with its own stored snapshot,
        /// validation method and setting model.
        /// </summary>
        public Action<object> CallbackEqualizer60HzGotFocus => new Action<object>((object e) => Equalizer60HzGotFocusCallback(e));
        public Action<object, int?, int?> CallbackEqualizer60HzLostFocus => new Action<object, int?, int?>((object e, int? min, int? max) => Equalizer60HzLostFocusCallback(e, min, max));
        public Action<object> CallbackEqualizer60HzDownButton => new Action<object>((object e) => Equalizer60HzDownButtonCallback(e));
        public Action<object> CallbackEqualizer60HzUpButton => new Action<object>((object e) => Equalizer60HzUpButtonCallback(e));

        /// <summary>
        /// 250 Hz band, wired to the 250 Hz methods and model.
        /// </summary>
        public Action<object> CallbackEqualizer250HzGotFocus => new Action<object>((object e) => Equalizer250HzGotFocusCallback(e));
        public Action<object, int?, int?> CallbackEqualizer250HzLostFocus => new Action<object, int?, int?>((object e, int? min, int? max) => Equalizer250HzLostFocusCallback(e, min, max));
        public Action<object> CallbackEqualizer250HzDownButton => new Action<object>((object e) => Equalizer250HzDownButtonCallback(e));
        public Action<object> CallbackEqualizer250HzUpButton => new Action<object>((object e) => Equalizer250HzUpButtonCallback(e));

        /// <summary>
        /// 1 kHz band, wired to the 1 kHz methods and model.
        /// </summary>
        public Action<object> CallbackEqualizer1kHzGotFocus => new Action<object>((object e) => Equalizer1kHzGotFocusCallback(e));
        public Action<object, int?, int?> CallbackEqualizer1kHzLostFocus => new Action<object, int?, int?>((object e, int? min, int? max) => Equalizer1kHzLostFocusCallback(e, min, max));
        public Action<object> CallbackEqualizer1kHzDownButton => new Action<object>((object e) => Equalizer1kHzDownButtonCallback(e));
        public Action<object> CallbackEqualizer1kHzUpButton => new Action<object>((object e) => Equalizer1kHzUpButtonCallback(e));

        /// <summary>
        /// 4 kHz band, wired to the 4 kHz methods and model.
        /// </summary>
        public Action<object> CallbackEqualizer4kHzGotFocus => new Action<object>((object e) => Equalizer4kHzGotFocusCallback(e));
        public Action<object, int?, int?> CallbackEqualizer4kHzLostFocus => new Action<object, int?, int?>((object e, int? min, int? max) => Equalizer4kHzLostFocusCallback(e, min, max));
        public Action<object> CallbackEqualizer4kHzDownButton => new Action<object>((object e) => Equalizer4kHzDownButtonCallback(e));
        public Action<object> CallbackEqualizer4kHzUpButton => new Action<object>((object e) => Equalizer4kHzUpButtonCallback(e));

        /// <summary>
        /// 12 kHz band, wired to the 12 kHz methods and model.
        /// </summary>
        public Action<object> CallbackEqualizer12kHzGotFocus => new Action<object>((object e) => Equalizer12kHzGotFocusCallback(e));
        public Action<object, int?, int?> CallbackEqualizer12kHzLostFocus => new Action<object, int?, int?>((object e, int? min, int? max) => Equalizer12kHzLostFocusCallback(e, min, max));
        public Action<object> CallbackEqualizer12kHzDownButton => new Action<object>((object e) => Equalizer12kHzDownButtonCallback(e));
        public Action<object> CallbackEqualizer12kHzUpButton => new Action<object>((object e) => Equalizer12kHzUpButtonCallback(e));

        /// <summary>
        /// _disposables
        /// </summary>
        private readonly CompositeDisposable _disposables = new CompositeDisposable();

        /// <summary>
        /// KMessage_LaunchChromeError
        /// </summary>
        private readonly string KMessage_LaunchChromeError = "Cannot launch Google Chrome.";

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="settingListAudioModel">SettingListAudioModel</param>
        /// <param name="settingAudioGainModel">SettingAudioGainModel</param>
        /// <param name="settingAudioEqualizer60HzModel">SettingAudioEqualizer60HzModel</param>
        /// <param name="settingAudioEqualizer250HzModel">SettingAudioEqualizer250HzModel</param>
        /// <param name="settingAudioEqualizer1kHzModel">SettingAudioEqualizer1kHzModel</param>
        /// <param name="settingAudioEqualizer4kHzModel">SettingAudioEqualizer4kHzModel</param>
        /// <param name="settingAudioEqualizer12kHzModel">SettingAudioEqualizer12kHzModel</param>
        /// <param name="commonCryptokeyModel">CommonPasswordModel</param>
        /// <param name="jsonModel">CommonJsonModel</param>
        /// <param name="commonDetachModel">CommonLayerOneDetachModel</param>
        public AsSettingBlockListAudioViewModel(SettingListAudioModel settingListAudioModel,
                                                SettingAudioGainModel settingAudioGainModel,
                                                SettingAudioEqualizer60HzModel settingAudioEqualizer60HzModel,
                                                SettingAudioEqualizer250HzModel settingAudioEqualizer250HzModel,
                                                SettingAudioEqualizer1kHzModel settingAudioEqualizer1kHzModel,
                                                SettingAudioEqualizer4kHzModel settingAudioEqualizer4kHzModel,
                                                SettingAudioEqualizer12kHzModel settingAudioEqualizer12kHzModel,
                                                CommonPasswordModel commonCryptokeyModel,
                                                CommonJsonModel jsonModel,
                                                CommonLayerOneDetachModel commonDetachModel)
        {
            // ガベージ回収
            GC.Collect();
            // Runs a full collection, waits for pending finalizers, then collects again so objects
            // whose finalizers just ran are reclaimed as well; the calling thread waits until all
            // three steps finish.
            GC.WaitForPendingFinalizers();
            GC.Collect();

            // DIで受け取る
            _settingListAudioModel = settingListAudioModel;
            _settingAudioGainModel = settingAudioGainModel;
            _settingAudioEqualizer60HzModel = settingAudioEqualizer60HzModel;
            _settingAudioEqualizer250HzModel = settingAudioEqualizer250HzModel;
            _settingAudioEqualizer1kHzModel = settingAudioEqualizer1kHzModel;
            _settingAudioEqualizer4kHzModel = settingAudioEqualizer4kHzModel;
            _settingAudioEqualizer12kHzModel = settingAudioEqualizer12kHzModel;
            _commonCryptokeyModel = commonCryptokeyModel;
            _jsonModel = jsonModel;

            // Loaded時処理
            Loaded = new ReactiveCommand().AddTo(_disposables);
            // This subscription is the only place _readJsonInfo is assigned, so credential lookups
            // return null until Loaded executes; each later execution rereads the file and
            // replaces the previous result.
            Loaded.Subscribe(() =>
                {
                    // JSONファイルを読む
                    _readJsonInfo = _jsonModel.ReadConfigFile((Action)null);
                });

            // SettingListAudioの初期化
            ConstructSettingListAudioModel();

            // SettingBlockListAudioDetachModelInfoを作る
            _commonDetachModel = commonDetachModel;
            // The entry holds this ViewModel as Target and goes into the shared DetachList, so
            // SettingBlockListAudioDetachModelInfo.DetachProc can later null IsAllSelected and
            // Loaded on it.
            var del = new SettingBlockListAudioDetachModelInfo()
            {
                Target = this
            };
            _commonDetachModel.DetachList.Add(del);
        }

        /// <summary>
        /// Disposeメソッド
        /// </summary>
        void IDisposable.Dispose() => (_disposables).Dispose();

        /// <summary>
        /// SettingListAudioの作成
        /// </summary>
        private void ConstructSettingListAudioModel()
        {
            // Keeps whatever collection the model returns. The property is assigned without
            // SetProperty, so no change notification is raised; it is only called from the
            // constructor.
            SettingListAudioData = _settingListAudioModel.SettingListAudioData();
        }

        /// <summary>
        /// Setupボタンクリックイベント
        /// 注意コールバック
        /// <param name="modelInfo">SettingListAudioInfo</param>
        /// <returns>無し</returns>
        /// </summary>
        private void SetupClickCallback(object modelInfo)
        {
            // ガベージ回収
            GC.Collect();
            // The same forced collection as in the constructor, repeated on every Setup click.
            GC.WaitForPendingFinalizers();
            GC.Collect();

            // modelInfo must be a SettingListAudioInfo; any other value leaves info null and the
            // next line throws a NullReferenceException.
            var info = modelInfo as SettingListAudioInfo;
            var ipAddress = (string)info.Name.IpAddress.Value;
            // Builds a root HTTP URL from the row's address alone, with a trailing slash and no
            // port or path.
            var url = "http://" + ipAddress + "/";

            ExecuteLaunchBrowser(url, info);
        }

        /// <summary>
        /// Internet Chrome起動
        /// </summary>
        /// <param name="url">URL</param>
        /// <param name="settingListAudioInfo">SettingListAudioInfo</param>
        /// <returns>無し</returns>
        private void ExecuteLaunchBrowser(string url, SettingListAudioInfo settingListAudioInfo)
        {
            // A fixed path under the 32-bit Program Files folder. No other install location is
            // tried, so a missing executable shows up as the error status set in LaunchChrome.
            var chromePath = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86) + @"\Google\Chrome\Application\chrome.exe";
            LaunchChrome(chromePath, url, settingListAudioInfo);
        }

        /// <summary>
        /// Chrome起動
        /// </summary>
        /// <param name="chromePath">ChromePath</param>
        /// <param name="url">URL</param>
        /// <param name="settingListAudioInfo">SettingListAudioInfo</param>
        /// <returns>無し</returns>
        private void LaunchChrome(string chromePath, string url, SettingListAudioInfo settingListAudioInfo)
        {
            Uri uri;
            // A URL that does not parse as absolute gets the same error message as a failed
            // launch, and no process is started.
            if (!Uri.TryCreate(url, UriKind.Absolute, out uri))
            {
                settingListAudioInfo.Status.Value = this.KMessage_LaunchChromeError;
                return;
            }

            var psInfo = new ProcessStartInfo();
            psInfo.FileName = chromePath;
            // The URI is wrapped in double quotes so the process receives it as one argument;
            // AbsoluteUri is the form normalized by Uri.
            psInfo.Arguments = "\"" + uri.AbsoluteUri + "\"";

            //プロセスの起動
            try
            {
                // Any exception from starting the process, such as a missing executable, is caught
                // below and shown in the row's Status instead of propagating to the view.
                Process.Start(psInfo);
            }
            catch (Exception)
            {
                settingListAudioInfo.Status.Value = this.KMessage_LaunchChromeError;
            }
        }

        /// <summary>
        /// ユーザ名取得
        /// </summary>
        /// <param name="ipAddress">IPアドレス</param>
        /// <returns>ユーザ名</returns>
        private string GetUsername(string ipAddress)
        {
            // Returns null when nothing has been read or no entry matches the address. Otherwise
            // IsDefault chooses between the common username and the entry's own.
            var getSearchInfo = GetSearchInfo(ipAddress);
            if (getSearchInfo == null)
            {
                return null;
            }
            string username;
            if (getSearchInfo.Username.IsDefault == true)
            {
                username = _commonCryptokeyModel.Username();
            }
            else
            {
                username = getSearchInfo.Username.Username;
            }
            return username;
        }

        /// <summary>
        /// パスワード取得
        /// </summary>
        /// <param name="ipAddress">IPアドレス</param>
        /// <returns>パスワード</returns>
        private string GetPassword(string ipAddress)
        {
            // Does its own lookup, separate from GetUsername, so each push scans Search twice.
            var getSearchInfo = GetSearchInfo(ipAddress);
            if (getSearchInfo == null)
            {
                return null;
            }
            string password;
            // When SameAsAdmin is true, the common key is used unchanged as the password;
            // otherwise the entry's stored value is decrypted.
            if (getSearchInfo.Cryptokey.SameAsAdmin == true)
            {
                password = _commonCryptokeyModel.Cryptokey();
            }
            else
            {
                byte[] key;
                byte[] iv;
                // Key and IV are derived from the same common key that the other branch returns
                // directly, so changing that key changes the key and IV used for every stored
                // entry.
                _commonCryptokeyModel.GenKeyFromPassword(_commonCryptokeyModel.Cryptokey(), out key, out iv);

                password = _commonCryptokeyModel.Decrypt(getSearchInfo.Cryptokey.Cryptokey, key, iv);
            }
            return password;
        }

        /// <summary>
        /// アドレスからリード時の情報探索
        /// </summary>
        /// <param name="ipAddress">IPアドレス</param>
        /// <returns>AsJsonInfoSearch</returns>
        private AsJsonInfoSearch GetSearchInfo(string ipAddress)
        {
            // Null before Loaded has executed, since only the Loaded subscription assigns
            // _readJsonInfo.
            if (_readJsonInfo == null)
            {
                return null;
            }
            // Linear scan in which the first entry whose IpAddress equals the string exactly
            // (ordinal, case-sensitive) is returned, so a later duplicate address is never
            // reached.
            foreach (var e in _readJsonInfo.Search)
            {
                if (ipAddress == e.IpAddress)
                {
                    return e;
                }
            }
            // With no match, GetUsername and GetPassword both pass null on as the credentials.
            return null;
        }

        /// <summary>
        /// ハードウェアゲインGotFocusイベント
        /// 注意コールバック
        /// <param name="modelInfo">SettingListAudioInfo</param>
        /// <returns>無し</returns>
        /// </summary>
        private void MicGainGotFocusCallback(object modelInfo)
        {
            var info = modelInfo as SettingListAudioInfo;
            // The snapshot taken on focus is the fallback ValidationMicGain restores when the
            // edited value leaves the allowed range.
            info.MicGainStored.Value = info.MicGain.Value;
        }

        /// <summary>
        /// ハードウェアゲインLostFocusイベント
        /// 注意コールバック
        /// <param name="modelInfo">SettingListAudioInfo</param>
        /// <param name="min">最小値</param>
        /// <param name="max">最大値</param>
        /// <returns>無し</returns>
        /// </summary>
        private void MicGainLostFocusCallback(object modelInfo, int? min, int? max)
        {
            // Validation runs first so an out-of-range entry is replaced by the snapshot before
            // sending; the value is sent on every LostFocus, even when nothing changed.
            ValidationMicGain(modelInfo, min, max);
            MicGainCallbackMain(modelInfo);
        }

        /// <summary>
        /// ハードウェアゲイン↓イベント
        /// 注意コールバック
        /// <param name="modelInfo">SettingListAudioInfo</param>
        /// <returns>無し</returns>
        /// </summary>
        private void MicGainDownButtonCallback(object modelInfo)
        {
            // The button path sends the current MicGain as it is; no range check happens here.
            MicGainCallbackMain(modelInfo);
        }

        /// <summary>
        /// ハードウェアゲイン↑イベント
        /// 注意コールバック
        /// <param name="modelInfo">SettingListAudioInfo</param>
        /// <returns>無し</returns>
        /// </summary>
        private void MicGainUpButtonCallback(object modelInfo)
        {
            MicGainCallbackMain(modelInfo);
        }

        /// <summary>
        /// ハードウェアゲインイベントメイン関数
        /// 注意コールバック
        /// <param name="modelInfo">SettingListAudioInfo</param>
        /// <returns>無し</returns>
        /// </summary>
        private void MicGainCallbackMain(object modelInfo)
        {
            var info = modelInfo as SettingListAudioInfo;
            // Credentials are resolved on every push, so a reload through Loaded takes effect on
            // the next event.
            var ipAddress = (string)info.Name.IpAddress.Value;
            var username = GetUsername(ipAddress);
            var password = GetPassword(ipAddress);
            var micGain = (int)info.MicGain.Value;

            // Modelを呼ぶ
            _settingAudioGainModel.SetGain(ipAddress, username, password, micGain);
        }

        /// <summary>
        /// ハードウェアゲインバリデーション
        /// <param name="modelInfo">SettingListAudioInfo</param>
        /// <param name="min">最小値</param>
        /// <param name="max">最大値</param>
        /// <returns>無し</returns>
        /// </summary>
        private void ValidationMicGain(object modelInfo, int? min, int? max)
        {
            // Without both bounds the value is kept and LostFocus sends it unchecked.
            if (min == null || max == null)
            {
                return;
            }

            var minCast = (int)min;
            var maxCast = (int)max;

            var info = modelInfo as SettingListAudioInfo;
            var micGainCast = (int)info.MicGain.Value;

            // Both bounds are inclusive. Example: min 0, max 30, snapshot 12, typed 45: 45 > 30,
            // so MicGain goes back to 12 and LostFocus then sends 12, whereas a typed 30 would be
            // kept.
            if (minCast > micGainCast || micGainCast > maxCast)
            {
                info.MicGain.Value = (int)info.MicGainStored.Value;
            }
        }

        /// <summary>
        /// イコライザー60HzGotFocusイベント
        /// 注意コールバック
        /// <param name="modelInfo">SettingListAudioInfo</param>
        /// <returns>無し</returns>
        /// </summary>
        private void Equalizer60HzGotFocusCallback(object modelInfo)
        {
            var info = modelInfo as SettingListAudioInfo;
            // Plays the same snapshot role as MicGainStored, for the 60 Hz band.
            info.Equalizer60HzStored.Value = info.Equalizer60.Value;
        }

        /// <summary>
        /// イコライザー60HzLostFocusイベント
        /// 注意コールバック
        /// <param name="modelInfo">SettingListAudioInfo</param>
        /// <param name="min">最小値</param>
        /// <param name="max">最大値</param>
        /// <returns>無し</returns>
        /// </summary>
        private void Equalizer60HzLostFocusCallback(object modelInfo, int? min, int? max)
        {
            // Validation must come first so the band value sent is either in range or the
            // focus-time snapshot.
            ValidationEqualizer60Hz(modelInfo, min, max);
            Equalizer60HzCallbackMain(modelInfo);
        }

        /// <summary>
        /// イコライザー60Hz↓イベント
        /// 注意コールバック
        /// <param name="modelInfo">SettingListAudioInfo</param>
        /// <returns>無し</returns>
        /// </summary>
        private void Equalizer60HzDownButtonCallback(object modelInfo)
        {
            // Sends the current 60 Hz value without a range check.
            Equalizer60HzCallbackMain(modelInfo);
        }

        /// <summary>
        /// イコライザー60Hz↑イベント
        /// 注意コールバック
        /// <param name="modelInfo">SettingListAudioInfo</param>
        /// <returns>無し</returns>
        /// </summary>
        private void Equalizer60HzUpButtonCallback(object modelInfo)
        {
            Equalizer60HzCallbackMain(modelInfo);
        }

        /// <summary>
        /// イコライザー60Hzイベントメイン関数
        /// 注意コールバック
        /// <param name="modelInfo">SettingListAudioInfo</param>
        /// <returns>無し</returns>
        /// </summary>
        private void Equalizer60HzCallbackMain(object modelInfo)
        {
            var info = modelInfo as SettingListAudioInfo;
            var ipAddress = (string)info.Name.IpAddress.Value;
            // Null credentials are passed to the model unchanged when _readJsonInfo is unset or
            // has no entry for this address.
            var username = GetUsername(ipAddress);
            var password = GetPassword(ipAddress);
            var value = (int)info.Equalizer60.Value;

            // Modelを呼ぶ
            _settingAudioEqualizer60HzModel.SetEqualizer(ipAddress, username, password, value);
        }

        /// <summary>
        /// イコライザー60Hzバリデーション
        /// <param name="modelInfo">SettingListAudioInfo</param>
        /// <param name="min">最小値</param>
        /// <param name="max">最大値</param>
        /// <returns>無し</returns>
        /// </summary>
        private void ValidationEqualizer60Hz(object modelInfo, int? min, int? max)
        {
            // Missing bounds leave the typed 60 Hz value in place.
            if (min == null || max == null)
            {
                return;
            }

            var minCast = (int)min;
            var maxCast = (int)max;

            var info = modelInfo as SettingListAudioInfo;
            var equalizer60Cast = (int)info.Equalizer60.Value;

            // Example: min -12, max 12, snapshot 0, typed -15: -12 > -15, so Equalizer60 is reset
            // to 0 before it is sent.
            if (minCast > equalizer60Cast || equalizer60Cast > maxCast)
            {
                info.Equalizer60.Value = (int)info.Equalizer60HzStored.Value;
            }
        }

        /// <summary>
        /// イコライザー250HzGotFocusイベント
        /// 注意コールバック
        /// <param name="modelInfo">SettingListAudioInfo</param>
        /// <returns>無し</returns>
        /// </summary>
        private void Equalizer250HzGotFocusCallback(object modelInfo)
        {
            var info = modelInfo as SettingListAudioInfo;
            // Snapshot for the 250 Hz band, restored by ValidationEqualizer250Hz on an
            // out-of-range entry.
            info.Equalizer250HzStored.Value = info.Equalizer250.Value;
        }

        /// <summary>
        /// イコライザー250HzLostFocusイベント
        /// 注意コールバック
        /// <param name="modelInfo">SettingListAudioInfo</param>
        /// <param name="min">最小値</param>
        /// <param name="max">最大値</param>
        /// <returns>無し</returns>
        /// </summary>
        private void Equalizer250HzLostFocusCallback(object modelInfo, int? min, int? max)
        {
            // Checks the range first, then always sends the resulting 250 Hz value.
            ValidationEqualizer250Hz(modelInfo, min, max);
            Equalizer250HzCallbackMain(modelInfo);
        }

        /// <summary>
        /// イコライザー250Hz↓イベント
        /// 注意コールバック
        /// <param name="modelInfo">SettingListAudioInfo</param>
        /// <returns>無し</returns>
        /// </summary>
        private void Equalizer250HzDownButtonCallback(object modelInfo)
        {
            // Sends the 250 Hz value as it is; the down and up buttons skip validation.
            Equalizer250HzCallbackMain(modelInfo);
        }

        /// <summary>
        /// イコライザー250Hz↑イベント
        /// 注意コールバック
        /// <param name="modelInfo">SettingListAudioInfo</param>
        /// <returns>無し</returns>
        /// </summary>
        private void Equalizer250HzUpButtonCallback(object modelInfo)
        {
            Equalizer250HzCallbackMain(modelInfo);
        }

        /// <summary>
        /// イコライザー250Hzイベントメイン関数
        /// 注意コールバック
        /// <param name="modelInfo">SettingListAudioInfo</param>
        /// <returns>無し</returns>
        /// </summary>
        private void Equalizer250HzCallbackMain(object modelInfo)
        {
            var info = modelInfo as SettingListAudioInfo;
            var ipAddress = (string)info.Name.IpAddress.Value;
            // Each call looks the address up again in _readJsonInfo.
            var username = GetUsername(ipAddress);
            var password = GetPassword(ipAddress);
            var value = (int)info.Equalizer250.Value;

            // Modelを呼ぶ
            _settingAudioEqualizer250HzModel.SetEqualizer(ipAddress, username, password, value);
        }

        /// <summary>
        /// イコライザー250Hzバリデーション
        /// <param name="modelInfo">SettingListAudioInfo</param>
        /// <param name="min">最小値</param>
        /// <param name="max">最大値</param>
        /// <returns>無し</returns>
        /// </summary>
        private void ValidationEqualizer250Hz(object modelInfo, int? min, int? max)
        {
            if (min == null || max == null)
            {
                return;
            }

            var minCast = (int)min;
            var maxCast = (int)max;

            var info = modelInfo as SettingListAudioInfo;
            var equalizer250Cast = (int)info.Equalizer250.Value;

            // Values equal to min or max pass; only a value strictly outside them is replaced by
            // the snapshot.
            if (minCast > equalizer250Cast || equalizer250Cast > maxCast)
            {
                info.Equalizer250.Value = (int)info.Equalizer250HzStored.Value;
            }
        }

        /// <summary>
        /// イコライザー1kHzGotFocusイベント
        /// 注意コールバック
        /// <param name="modelInfo">SettingListAudioInfo</param>
        /// <returns>無し</returns>
        /// </summary>
        private void Equalizer1kHzGotFocusCallback(object modelInfo)
        {
            var info = modelInfo as SettingListAudioInfo;
            // Snapshot for the 1 kHz band.
            info.Equalizer1kHzStored.Value = info.Equalizer1k.Value;
        }

        /// <summary>
        /// イコライザー1kHzLostFocusイベント
        /// 注意コールバック
        /// <param name="modelInfo">SettingListAudioInfo</param>
        /// <param name="min">最小値</param>
        /// <param name="max">最大値</param>
        /// <returns>無し</returns>
        /// </summary>
        private void Equalizer1kHzLostFocusCallback(object modelInfo, int? min, int? max)
        {
            // Range check, then send, in that order, as for every band.
            ValidationEqualizer1kHz(modelInfo, min, max);
            Equalizer1kHzCallbackMain(modelInfo);
        }

        /// <summary>
        /// イコライザー1kHz↓イベント
        /// 注意コールバック
        /// <param name="modelInfo">SettingListAudioInfo</param>
        /// <returns>無し</returns>
        /// </summary>
        private void Equalizer1kHzDownButtonCallback(object modelInfo)
        {
            Equalizer1kHzCallbackMain(modelInfo);
        }

        /// <summary>
        /// イコライザー1kHz↑イベント
        /// 注意コールバック
        /// <param name="modelInfo">SettingListAudioInfo</param>
        /// <returns>無し</returns>
        /// </summary>
        private void Equalizer1kHzUpButtonCallback(object modelInfo)
        {
            // Sends the current 1 kHz value without a range check.
            Equalizer1kHzCallbackMain(modelInfo);
        }

        /// <summary>
        /// イコライザー1kHzイベントメイン関数
        /// 注意コールバック
        /// <param name="modelInfo">SettingListAudioInfo</param>
        /// <returns>無し</returns>
        /// </summary>
        private void Equalizer1kHzCallbackMain(object modelInfo)
        {
            var info = modelInfo as SettingListAudioInfo;
            var ipAddress = (string)info.Name.IpAddress.Value;
            var username = GetUsername(ipAddress);
            var password = GetPassword(ipAddress);
            var value = (int)info.Equalizer1k.Value;

            // Modelを呼ぶ
            _settingAudioEqualizer1kHzModel.SetEqualizer(ipAddress, username, password, value);
        }

        /// <summary>
        /// イコライザー1kHzバリデーション
        /// <param name="modelInfo">SettingListAudioInfo</param>
        /// <param name="min">最小値</param>
        /// <param name="max">最大値</param>
        /// <returns>無し</returns>
        /// </summary>
        private void ValidationEqualizer1kHz(object modelInfo, int? min, int? max)
        {
            if (min == null || max == null)
            {
                return;
            }

            var minCast = (int)min;
            var maxCast = (int)max;

            var info = modelInfo as SettingListAudioInfo;
            var equalizer1kCast = (int)info.Equalizer1k.Value;

            // Example: min -6, max 6, snapshot 2, typed 6: neither condition holds, so 6 is kept
            // and sent.
            if (minCast > equalizer1kCast || equalizer1kCast > maxCast)
            {
                info.Equalizer1k.Value = (int)info.Equalizer1kHzStored.Value;
            }
        }

        /// <summary>
        /// イコライザー4kHzGotFocusイベント
        /// 注意コールバック
        /// <param name="modelInfo">SettingListAudioInfo</param>
        /// <returns>無し</returns>
        /// </summary>
        private void Equalizer4kHzGotFocusCallback(object modelInfo)
        {
            var info = modelInfo as SettingListAudioInfo;
            // Snapshot for the 4 kHz band.
            info.Equalizer4kHzStored.Value = info.Equalizer4k.Value;
        }

        /// <summary>
        /// イコライザー4kHzLostFocusイベント
        /// 注意コールバック
        /// <param name="modelInfo">SettingListAudioInfo</param>
        /// <param name="min">最小値</param>
        /// <param name="max">最大値</param>
        /// <returns>無し</returns>
        /// </summary>
        private void Equalizer4kHzLostFocusCallback(object modelInfo, int? min, int? max)
        {
            // Range check first, then send.
            ValidationEqualizer4kHz(modelInfo, min, max);
            Equalizer4kHzCallbackMain(modelInfo);
        }

        /// <summary>
        /// イコライザー4kHz↓イベント
        /// 注意コールバック
        /// <param name="modelInfo">SettingListAudioInfo</param>
        /// <returns>無し</returns>
        /// </summary>
        private void Equalizer4kHzDownButtonCallback(object modelInfo)
        {
            // Sends the current 4 kHz value without a range check.
            Equalizer4kHzCallbackMain(modelInfo);
        }

        /// <summary>
        /// イコライザー4kHz↑イベント
        /// 注意コールバック
        /// <param name="modelInfo">SettingListAudioInfo</param>
        /// <returns>無し</returns>
        /// </summary>
        private void Equalizer4kHzUpButtonCallback(object modelInfo)
        {
            Equalizer4kHzCallbackMain(modelInfo);
        }

        /// <summary>
        /// イコライザー4kHzイベントメイン関数
        /// 注意コールバック
        /// <param name="modelInfo">SettingListAudioInfo</param>
        /// <returns>無し</returns>
        /// </summary>
        private void Equalizer4kHzCallbackMain(object modelInfo)
        {
            var info = modelInfo as SettingListAudioInfo;
            var ipAddress = (string)info.Name.IpAddress.Value;
            var username = GetUsername(ipAddress);
            var password = GetPassword(ipAddress);
            var value = (int)info.Equalizer4k.Value;

            // Modelを呼ぶ
            _settingAudioEqualizer4kHzModel.SetEqualizer(ipAddress, username, password, value);
        }

        /// <summary>
        /// イコライザー4kHzバリデーション
        /// <param name="modelInfo">SettingListAudioInfo</param>
        /// <param name="min">最小値</param>
        /// <param name="max">最大値</param>
        /// <returns>無し</returns>
        /// </summary>
        private void ValidationEqualizer4kHz(object modelInfo, int? min, int? max)
        {
            if (min == null || max == null)
            {
                return;
            }

            var minCast = (int)min;
            var maxCast = (int)max;

            var info = modelInfo as SettingListAudioInfo;
            var equalizer4kCast = (int)info.Equalizer4k.Value;

            // Out-of-range 4 kHz values fall back to the value saved on focus.
            if (minCast > equalizer4kCast || equalizer4kCast > maxCast)
            {
                info.Equalizer4k.Value = (int)info.Equalizer4kHzStored.Value;
            }
        }

        /// <summary>
        /// イコライザー12kHzGotFocusイベント
        /// 注意コールバック
        /// <param name="modelInfo">SettingListAudioInfo</param>
        /// <returns>無し</returns>
        /// </summary>
        private void Equalizer12kHzGotFocusCallback(object modelInfo)
        {
            var info = modelInfo as SettingListAudioInfo;
            // Snapshot for the 12 kHz band.
            info.Equalizer12kHzStored.Value = info.Equalizer12k.Value;
        }

        /// <summary>
        /// イコライザー12kHzLostFocusイベント
        /// 注意コールバック
        /// <param name="modelInfo">SettingListAudioInfo</param>
        /// <param name="min">最小値</param>
        /// <param name="max">最大値</param>
        /// <returns>無し</returns>
        /// </summary>
        private void Equalizer12kHzLostFocusCallback(object modelInfo, int? min, int? max)
        {
            // Range check first, then send.
            ValidationEqualizer12kHz(modelInfo, min, max);
            Equalizer12kHzCallbackMain(modelInfo);
        }

        /// <summary>
        /// イコライザー12kHz↓イベント
        /// 注意コールバック
        /// <param name="modelInfo">SettingListAudioInfo</param>
        /// <returns>無し</returns>
        /// </summary>
        private void Equalizer12kHzDownButtonCallback(object modelInfo)
        {
            Equalizer12kHzCallbackMain(modelInfo);
        }

        /// <summary>
        /// イコライザー12kHz↑イベント
        /// 注意コールバック
        /// <param name="modelInfo">SettingListAudioInfo</param>
        /// <returns>無し</returns>
        /// </summary>
        private void Equalizer12kHzUpButtonCallback(object modelInfo)
        {
            // Sends the current 12 kHz value without a range check.
            Equalizer12kHzCallbackMain(modelInfo);
        }

        /// <summary>
        /// イコライザー12kHzイベントメイン関数
        /// 注意コールバック
        /// <param name="modelInfo">SettingListAudioInfo</param>
        /// <returns>無し</returns>
        /// </summary>
        private void Equalizer12kHzCallbackMain(object modelInfo)
        {
            var info = modelInfo as SettingListAudioInfo;
            var ipAddress = (string)info.Name.IpAddress.Value;
            var username = GetUsername(ipAddress);
            var password = GetPassword(ipAddress);
            var value = (int)info.Equalizer12k.Value;

            // Modelを呼ぶ
            _settingAudioEqualizer12kHzModel.SetEqualizer(ipAddress, username, password, value);
        }

        /// <summary>
        /// イコライザー12kHzバリデーション
        /// <param name="modelInfo">SettingListAudioInfo</param>
        /// <param name="min">最小値</param>
        /// <param name="max">最大値</param>
        /// <returns>無し</returns>
        /// </summary>
        private void ValidationEqualizer12kHz(object modelInfo, int? min, int? max)
        {
            if (min == null || max == null)
            {
                return;
            }

            var minCast = (int)min;
            var maxCast = (int)max;

            var info = modelInfo as SettingListAudioInfo;
            var equalizer12kCast = (int)info.Equalizer12k.Value;

            // Out-of-range 12 kHz values fall back to the value saved on focus.
            if (minCast > equalizer12kCast || equalizer12kCast > maxCast)
            {
                info.Equalizer12k.Value = (int)info.Equalizer12kHzStored.Value;
            }
        }
    }
}
