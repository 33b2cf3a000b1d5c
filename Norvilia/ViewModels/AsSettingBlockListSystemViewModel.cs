/*
 * Backs a list of system-setting rows whose click callbacks act on a row's IP address: open its
 * web page in a browser, start flashing, or reboot. The rows come from SettingListSystemModel at
 * construction. The JSON config is read only when the Loaded command runs. Until then the
 * credential lookups return null. Username and password are resolved per address from the config's
 * Search entries, with fallback to values from CommonPasswordModel, and are then handed to the
 * flash or reboot model. The instance also registers itself in a shared detach list so its
 * bindable properties can be cleared later.
 */
using Norvilia.Models;
using Norvilia.Services;
using Prism.Mvvm;
using Reactive.Bindings;
using Reactive.Bindings.Extensions;
using System;
using System.Diagnostics;
using System.Reactive.Disposables;
using System.Windows.Forms;

namespace Norvilia.ViewModels
{
    /// <summary>
    /// With KeepAlive false, Prism removes this view from its region when navigation moves away,
    /// rather than keeping it cached.
    /// </summary>
    [Prism.Regions.RegionMemberLifetime(KeepAlive = false)]
    public class AsSettingBlockListSystemViewModel :
        BindableBase, IDisposable
    {
        /// <summary>
        /// The row collection is supplied by the list model. Its SettingListSystemInfo rows are
        /// what the click callbacks receive as their object argument.
        /// </summary>
        public ReactiveCollection<SettingListSystemInfo>
            SettingListSystemData
        { get; set; }
        public ReactiveProperty<Nullable<bool>> IsAllSelected
        { get; set; }

        /// <summary>
        /// Readメソッドが終わったら実行されるイベント
        /// </summary>
        public ReactiveCommand Loaded { get; set; }
        
        /// <summary>
        /// Each read wraps the private handler in a new delegate, so two reads are not
        /// reference-equal. The bound row is passed in as the argument.
        /// </summary>
        public System.Action<object> CallbackSetupClick
        {
            get
            {
                return new Action<object>(SetupClickCallback);
            }
        }
        /// <summary>
        /// Hands the row to FlashClickCallback, which resolves the credentials before flashing.
        /// </summary>
        public System.Action<object> CallbackFlashClick
        {
            get
            {
                return new Action<object>(FlashClickCallback);
            }
        }
        /// <summary>
        /// Hands the row to RebootClickCallback, which resolves credentials the same way as
        /// flashing does.
        /// </summary>
        public System.Action<object> CallbackRebootClick
        {
            get
            {
                return new Action<object>(RebootClickCallback);
            }
        }

        readonly private SettingListSystemModel _settingListSystemModel = null;
        readonly private CommonFlashModel _commonFlashModel = null;
        readonly private SettingSystemRebootModel _settingSystemRebootModel = null;
        readonly private CompositeDisposable _disposables = new CompositeDisposable();
        readonly string KMessage_LaunchChromeError =
            "Cannot launch Google Chrome.";
        /// <summary>
        /// Supplies the shared username and key, plus the key derivation and decryption that
        /// GetPassword uses.
        /// </summary>
        readonly CommonPasswordModel _commonCryptokeyModel = null;
        readonly protected CommonJsonModel _jsonModel = null;
        /// <summary>
        /// Stays null until Loaded runs. GetSearchInfo treats null as no match.
        /// </summary>
        AsJsonInfo _readJsonInfo = null;
        readonly CommonLayerOneDetachModel _commonDetachModel = null;
        //======================================================================
        //----------------------------------------------------------------------
        // Constructor
        //
        public AsSettingBlockListSystemViewModel(
            SettingListSystemModel settingListSystemModel,
            CommonPasswordModel commonCryptokeyModel,
            CommonJsonModel jsonModel,
            CommonFlashModel commonFlashModel,
            SettingSystemRebootModel settingSystemRebootModel,
            CommonLayerOneDetachModel commonDetachModel)
        {
            // A full collection, then a wait for pending finalizers, then a second collection,
            // which reclaims objects whose finalizers ran in between.
            GC.Collect();
            GC.WaitForPendingFinalizers();
            GC.Collect();

            _settingListSystemModel = settingListSystemModel;
            _commonCryptokeyModel = commonCryptokeyModel;
            _jsonModel = jsonModel;
            _commonFlashModel = commonFlashModel;
            _settingSystemRebootModel = settingSystemRebootModel;

            ConstructSettingListSystemModel();

            // ReactiveCommand
            Loaded = (new ReactiveCommand()).AddTo(_disposables);
            // Because the config is read here and not in the constructor, a flash or reboot
            // clicked before Loaded runs receives a null username and password.
            Loaded.Subscribe(() =>
            {
                // Readメソッドが終わったらConfigファイルを読む
                _readJsonInfo = _jsonModel.ReadConfigFile(null);
            });
            //
            _commonDetachModel = commonDetachModel;
            // Target keeps a reference to this instance in the shared detach list, and DetachProc
            // later clears its properties through that reference.
            var detach = new SettingBlockListSystemDetachModelInfo()
            {
                Target = this
            };
            _commonDetachModel.DetachList.Add(detach);
        }
        //----------------------------------------------------------------------
        //
        // Desstractor
        //
        void IDisposable.Dispose()
        {
            _disposables.Dispose();
        }

        private void ConstructSettingListSystemModel()
        {
            // Create ObservableCollection n dive Model.
            SettingListSystemData =
                _settingListSystemModel.SettingListSystemData();
        }
        private void SetupClickCallback(object modelInfo)
        {
            GC.Collect();
            GC.WaitForPendingFinalizers();
            GC.Collect();

            var info = modelInfo as SettingListSystemInfo;
            var ipaddress = info.Name.IpAddress.Value;
            string url = "http://" + ipaddress + "/";
            ExecuteLaunchBrowser(url, info);
        }
        private void ExecuteLaunchBrowser(string url,
            SettingListSystemInfo settingListSystemInfo)
        {
            // The browser path is built only from the 32-bit Program Files folder; no other
            // location is tried.
            string chromePath =
                Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86) +
                @"\Google\Chrome\Application\chrome.exe";
            LaunchChrome(chromePath, url, settingListSystemInfo);
        }

        private void LaunchChrome(string chromePath, string url,
            SettingListSystemInfo settingListSystemInfo)
        {
            // Chromeを指定URLで開く
            ProcessStartInfo p = new ProcessStartInfo();
            p.FileName = chromePath;
            // Embedded double quotes are stripped and the whole URL is wrapped in quotes so it
            // passes as one argument: a"b becomes "ab". A null URL starts the browser with no
            // arguments.
            p.Arguments = url == null
                ? null
                : "\"" + url.Replace("\"", string.Empty) + "\"";
            try
            {
                // Any failure to start, such as a missing executable, is written to the row's
                // Status with the launch-error message instead of propagating.
                Process.Start(p);
            }
            catch (System.Exception)
            {
                // 指定プロセス実行できない場合
                settingListSystemInfo.Status.Value = KMessage_LaunchChromeError;
                return;
            }
        }

        private void FlashClickCallback(object modelInfo)
        {
            // システム設定KindのIPアドレスのUsername取得
            var ipAddress = (modelInfo as SettingListSystemInfo).Name.IpAddress.Value;
            // Username and password are looked up separately, so the config's Search list is
            // scanned twice for the same address.
            string username = GetUsername(ipAddress);
            // システム設定KindのIPアドレスのPassword取得
            string password = GetPassword(ipAddress);
            // When no config entry matches, null credentials are passed through unchanged.
            _commonFlashModel.Flashing(ipAddress, username, password);
        }

        private void RebootClickCallback(object modelInfo)
        {
            // システム設定KindのIPアドレスのUsername取得
            var ipAddress = (modelInfo as SettingListSystemInfo).Name.IpAddress.Value;
            string username = GetUsername(ipAddress);
            // システム設定KindのIPアドレスのPassword取得
            string password = GetPassword(ipAddress);
            _settingSystemRebootModel.Rebooting(ipAddress, username, password);
        }

        private void LogClickCallback()
        {
            // 保存先名指定ダイアログオープン
            var dialogSave = new SaveFileDialog();
            dialogSave.ShowDialog();
        }

        /// <summary>
        /// Returns null when the config is unread or has no entry for the address. Otherwise
        /// IsDefault chooses between the shared username from the password model and the entry's
        /// own username.
        /// </summary>
        private string GetUsername(string ipAddress)
        {
            AsJsonInfoSearch info = GetSearchInfo(ipAddress);
            if (info == null)
            {
                return null;
            }

            string username;
            if (info.Username.IsDefault == true)
            {
                username = _commonCryptokeyModel.Username();
            }
            else
            {
                username = info.Username.Username;
            }
            return username;
        }

        /// <summary>
        /// Uses the same lookup as GetUsername. When SameAsAdmin is true, the shared key itself is
        /// returned as the password.
        /// </summary>
        private string GetPassword(string ipAddress)
        {
            AsJsonInfoSearch info = GetSearchInfo(ipAddress);
            if (info == null)
            {
                return null;
            }

            string password;
            if (info.Cryptokey.SameAsAdmin == true)
            {
                password = _commonCryptokeyModel.Cryptokey();
            }
            else
            {
                // Otherwise the stored value is treated as ciphertext: a key and IV are derived
                // from the shared key and used to decrypt it.
                _commonCryptokeyModel.GenKeyFromPassword(
                    _commonCryptokeyModel.Cryptokey(),
                    out var key, out var iv);
                password = _commonCryptokeyModel.Decrypt(
                    info.Cryptokey.Cryptokey, key, iv);
            }
            return password;
        }

        /// <summary>
        /// A linear scan that returns the first entry whose IpAddress equals the argument by exact,
        /// case-sensitive string comparison. Duplicate entries after the first are never reached.
        /// </summary>
        private AsJsonInfoSearch GetSearchInfo(string ipAddress)
        {
            if (_readJsonInfo == null)
            {
                return null;
            }

            // searchのリストが有ったらfor文で検索
            foreach (var info in _readJsonInfo.Search)
            {
                // configファイルのIPアドレスとDLDeviceのIPアドレスが一致して
                // いたら処理
                if (ipAddress == info.IpAddress)
                {
                    return info;
                }
            }

            return null;
        }
    }

    public class SettingBlockListSystemDetachModelInfo :
        CommonDetachModelInfo
    {
        /// <summary>
        /// Casts the target and nulls its IsAllSelected and Loaded properties, leaving the row
        /// collection set.
        /// </summary>
        public override void DetachProc(object target)
        {
            var obj = (AsSettingBlockListSystemViewModel)target;
            obj.IsAllSelected = null;
            obj.Loaded = null;
        }
    }
}
