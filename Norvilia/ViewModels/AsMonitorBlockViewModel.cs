/*
 * Backs the monitor view: it exposes the monitor rows from MonitorModel and delegate properties
 * that the view's behaviors invoke with the clicked MonitorInfo. Each device action looks up
 * credentials for the row's IP address in the configuration read when Loaded fires, then forwards
 * the request to the matching model. Mute and LED clicks disable hit-testing on their control
 * until the model's completion action re-enables it. Objects added to _disposables are released on
 * Dispose, and the constructor registers a detach entry that can later clear this instance's tree,
 * options and Loaded members.
 */
using System;          // for IDisposable
using System.Linq;  // for Linq
using System.Reactive.Linq;  // for Linq
using System.Reactive.Disposables;  // for CompositeDisposable
using System.Threading;  // for Thread.Sleep()
using System.Windows.Media;  // for Brush, VisualTreeHelper

using Reactive.Bindings;  // for ReactiveProperty
using Reactive.Bindings.Extensions;  // for ToReactiveProperty

using Prism.Mvvm;
using Prism.Regions;  // for RegionMemberLifetimeAttribute

using Norvilia.Models;
using Norvilia.Services;

namespace Norvilia.ViewModels {
    [RegionMemberLifetime(KeepAlive = false)]  // Tabが切り換えられたらDispose()を呼び出す
    public class AsMonitorBlockViewModel : BindableBase, IDisposable {
        private readonly MainPageTreeModel _treeModel;
        private readonly MainPageTitlebarModel _titlebarModel;
        private readonly MonitorModel _monitorModel;
        private readonly CommonPasswordModel _commonCryptokeyModel;
        private readonly CommonFlashModel _commonFlashModel;
        private readonly MonitorLedModel _monitorLedModel;
        private readonly MonitorSetMuteModel _monitorMuteModel;
        private readonly MonitorPowerModel _monitorPowerModel;
        private readonly MonitorSetGainModel _monitorSetGainModel;
        protected readonly CommonJsonModel _jsonModel;  // DeviceModelInfoDialog等からアクセスするためprotected
        /// <summary>
        /// Set on each Loaded execution; while it is still null, every credential lookup yields
        /// null.
        /// </summary>
        private AsJsonInfo _readJsonInfo;
        private readonly CommonLayerZeroDetachModel _commonDetachModel;
        public ReactiveProperty<bool> IsVisibleTree { get; set; }
        public ReactiveProperty<bool> IsEnabledItemOptions { get; set; }
        public ReactiveCommand Loaded { get; set; }
        public ReactiveCollection<MonitorInfo> MonitorData { get; set; }
        /// <summary>
        /// Each read builds a new delegate wrapping the matching private method, so a binding gets
        /// a callable that routes back into this instance.
        /// </summary>
        public Action<object> CallbackFlashClick => new Action<object>(FlashClickCallback);
        public Action<object> CallbackMuteClick => new Action<object>(MuteClickCallback);
        public Action<object> CallbackLedClick => new Action<object>(LedClickCallback);
        public Action<object> CallbackPowerClick => new Action<object>(PowerClickCallback);
        public Action<object> CallbackMicGainGotFocus => new Action<object>(MicGainGotFocusCallback);  // DataGrid内のTextBoxにフォーカスGETした時に発生
        public Action<object, int?, int?> CallbackMicGainLostFocus => new Action<object, int?, int?>(MicGainLostFocusCallback);  // DataGrid内のTextBoxにフォーカスLOSTした時に発生
        public Action<object> CallbackMicGainDownButton => new Action<object>(MicGainDownButtonCallback);
        public Action<object> CallbackMicGainUpButton => new Action<object>(MicGainUpButtonCallback);

        /// <summary>
        /// Holds the Loaded command and every synchronized property created in Loaded; it is
        /// released only through the explicit IDisposable implementation.
        /// </summary>
        private readonly CompositeDisposable _disposables = new CompositeDisposable();

        public AsMonitorBlockViewModel(
                MainPageTreeModel treeModel,
                MonitorModel monitorModel,
                CommonPasswordModel commonCryptokeyModel,
                CommonFlashModel commonFlashModel,
                MonitorLedModel monitorLedModel,
                MonitorSetMuteModel monitorMuteModel,
                MonitorPowerModel monitorPowerModel,
                MonitorSetGainModel monitorSetGainModel,
                CommonJsonModel jsonModel,
                MainPageTitlebarModel titlebarModel,
                CommonLayerZeroDetachModel commonDetachModel) {
            GC.Collect();              // WPFのガーベッジが引っかかるのをしのぐため追加
            GC.WaitForPendingFinalizers();             // WPFのガーベッジが引っかかるのをしのぐため追加
            GC.Collect();              // WPFのガーベッジが引っかかるのをしのぐため追加

            _treeModel = treeModel;
            _titlebarModel = titlebarModel;
            // The tree and titlebar models must be assigned before this, because the Loaded
            // subscription reads them; _jsonModel is assigned later but is used only once Loaded
            // executes.
            ConstructTabButtonModel();

            _monitorModel = monitorModel;
            // _monitorModel must already be set, because the row collection is fetched immediately
            // rather than on Loaded.
            ConstructMonitorModel();

            _commonCryptokeyModel = commonCryptokeyModel;
            _commonFlashModel = commonFlashModel;
            _monitorLedModel = monitorLedModel;
            _monitorMuteModel = monitorMuteModel;
            _monitorPowerModel = monitorPowerModel;
            _monitorSetGainModel = monitorSetGainModel;
            _jsonModel = jsonModel;

            //---------- Detach handle ----------
            _commonDetachModel = commonDetachModel;
            MonitorBlockDetachModelInfo e;
            e = new MonitorBlockDetachModelInfo {
                Target = this
            };
            // The entry keeps a reference to this view model through Target, so DetachProc can
            // later clear its members.
            _commonDetachModel.DetachList.Add(e);
        }

        void IDisposable.Dispose() {
            _disposables.Dispose();
        }

        private void ConstructTabButtonModel() {
            Loaded = new ReactiveCommand().AddTo(_disposables);
            // Every Loaded execution creates fresh two-way synchronized properties and rereads the
            // configuration, so credentials reflect the file as of the latest load; earlier
            // properties stay in _disposables until Dispose.
            Loaded.Subscribe(() => {
                IsVisibleTree = _treeModel.IsVisibleTree.ToReactivePropertyAsSynchronized(isVisible => isVisible.Value).AddTo(_disposables); ;
                // Writing true through the synchronized property pushes it back to the tree model,
                // so the tree becomes visible whenever this view loads.
                IsVisibleTree.Value = true;

                IsEnabledItemOptions = _titlebarModel.IsEnabledItemOptions.ToReactivePropertyAsSynchronized(isEnabled => isEnabled.Value).AddTo(_disposables); ;
                IsEnabledItemOptions.Value = true;

                _readJsonInfo = _jsonModel.ReadConfigFile(null);

                return;
            });
        }

        private void ConstructMonitorModel() {
            MonitorData = _monitorModel.MonitorData();
        }

        /// <summary>
        /// Returns null when no configuration entry matches the address; otherwise it returns the
        /// common username if the entry is marked default, or the entry's own username.
        /// </summary>
        private string GetUsername(string ipAddress) {
            AsJsonInfoSearch search = GetSearchInfo(ipAddress);
            if (search == null) {
                return null;
            }

            string username;
            if (search.Username.IsDefault == true) {
                username = _commonCryptokeyModel.Username();
            } else {
                username = search.Username.Username;
            }
            return username;
        }

        /// <summary>
        /// Returns null when no entry matches. With SameAsAdmin set, the common cryptokey itself is
        /// the password; otherwise a key and IV are derived from that cryptokey and used to decrypt
        /// the entry's stored value.
        /// </summary>
        private string GetPassword(string ipAddress) {
            AsJsonInfoSearch search = GetSearchInfo(ipAddress);
            if (search == null) {
                return null;
            }

            string password;
            if (search.Cryptokey.SameAsAdmin == true) {
                password = _commonCryptokeyModel.Cryptokey();
            } else {
                byte[] key;
                byte[] iv;
                _commonCryptokeyModel.GenKeyFromPassword(_commonCryptokeyModel.Cryptokey(), out key, out iv);
                password = _commonCryptokeyModel.Decrypt(search.Cryptokey.Cryptokey, key, iv);
            }
            return password;
        }

        /// <summary>
        /// Linear search by exact string match on the IP address; with duplicate entries the first
        /// one wins.
        /// </summary>
        private AsJsonInfoSearch GetSearchInfo(string ipAddress) {
            if (_readJsonInfo == null) {
                return null;    
            }
            foreach (var item in _readJsonInfo.Search) {
                if (ipAddress == item.IpAddress) {
                    return item;
                }
            }
            return null;
        }

        private void FlashClickCallback(object modelInfo) {
            // modelInfo must be a MonitorInfo; the behaviors call this only with a non-null
            // ModelInfo.
            MonitorInfo info = modelInfo as MonitorInfo;
            string ipAddress = info.Name.IpAddress.Value;
            string username = GetUsername(ipAddress);
            string password = GetPassword(ipAddress);

            _commonFlashModel.Flashing(ipAddress, username, password);
        }

        private void MuteClickCallback(object modelInfo) {
            MonitorInfo info = modelInfo as MonitorInfo;
            // Hit-testing is turned off before the request, so further clicks on the toggle are
            // ignored until the completion action restores it.
            info.IsHitTestVisibleMute.Value = false;

            string ipAddress = info.Name.IpAddress.Value;
            string username = GetUsername(ipAddress);
            string password = GetPassword(ipAddress);
            bool currentMute = info.MuteForCgi.Value;

            // The requested state is the inverse of MuteForCgi: if the row is currently muted
            // (true), false is sent.
            _monitorMuteModel.Mute(ipAddress, username, password, !currentMute, () => {
                // The extra second keeps the toggle unclickable after the model signals
                // completion, spacing out successive requests.
                Thread.Sleep(1000);
                info.IsHitTestVisibleMute.Value = true;
            });
        }

        private void LedClickCallback(object modelInfo) {
            MonitorInfo info = modelInfo as MonitorInfo;
            info.IsHitTestVisibleLed.Value = false;

            string ipAddress = info.Name.IpAddress.Value;
            string username = GetUsername(ipAddress);
            string password = GetPassword(ipAddress);
            bool currentLed = info.Led.Value;

            // Unlike mute, the current Led value is passed as is rather than inverted.
            _monitorLedModel.LedEnable(ipAddress, username, password, currentLed, () => {
                Thread.Sleep(1000);
                info.IsHitTestVisibleLed.Value = true;
            });
        }

        private void PowerClickCallback(object modelInfo) {
            MonitorInfo info = modelInfo as MonitorInfo;

            string ipAddress = info.Name.IpAddress.Value;
            string username = GetUsername(ipAddress);
            string password = GetPassword(ipAddress);
            bool currentPower = info.IsActive.Value;

            // Requests the opposite of IsActive and passes the row itself along with the request.
            _monitorPowerModel.Power(ipAddress, username, password, !currentPower, info);
        }

        private void MicGainGotFocusCallback(object modelInfo) {
            MonitorInfo info = modelInfo as MonitorInfo;
            // Snapshots the gain when editing starts, so ValidationMicGain can roll back an
            // out-of-range entry.
            info.MicGainStored.Value = info.MicGain.Value;
        }

        private void MicGainLostFocusCallback(object modelInfo, int? min, int? max) {
            // Validation runs first, so an out-of-range value is replaced by the stored one before
            // it is sent to the device.
            ValidationMicGain(modelInfo, min, max);
            MicGainCallbackMain(modelInfo);
        }

        private void MicGainDownButtonCallback(object modelInfo) {
            // Button steps send the current MicGain without range validation.
            MicGainCallbackMain(modelInfo);
        }

        private void MicGainUpButtonCallback(object modelInfo) {
            MicGainCallbackMain(modelInfo);
        }

        private void MicGainCallbackMain(object modelInfo) {
            MonitorInfo info = modelInfo as MonitorInfo;

            string ipAddress = info.Name.IpAddress.Value;
            string username = GetUsername(ipAddress);
            string password = GetPassword(ipAddress);
            int gain = info.MicGain.Value;

            _monitorSetGainModel.SetGain(ipAddress, username, password, gain);            
        }

        private void ValidationMicGain(object modelInfo, int? min, int? max) {
            // min/maxがnullの時は、"no range validation"なので何もしない
            if ((min == null) || (max == null)) {
                return;
            }

            int min2 = (int)min;
            int max2 = (int)max;

            // その視覚におけるgainを抽出してみる
            MonitorInfo info = modelInfo as MonitorInfo;
            int gain = info.MicGain.Value;

            // BindingExpression失敗した時用のValidation：失敗したらstored値を戻す
            if (min2 > gain || gain > max2) {
                info.MicGain.Value = info.MicGainStored.Value;
            }
        }
    }

    // ---------- Detach handle ----------
    public class MonitorBlockDetachModelInfo : CommonDetachModelInfo {
        /// <summary>
        /// The target must be an AsMonitorBlockViewModel, as the constructor supplies. The cleared
        /// objects are set to null here but not disposed.
        /// </summary>
        public override void DetachProc(object target) {
            AsMonitorBlockViewModel targetWork = (AsMonitorBlockViewModel)target;

            targetWork.IsVisibleTree = null;
            targetWork.IsEnabledItemOptions = null;
            targetWork.Loaded = null;
        }
    }
}
