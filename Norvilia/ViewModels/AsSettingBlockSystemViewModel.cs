/*
 * Drives the save action of the system setting page. A save click shows the shared processing
 * overlay and asks the group model for the selected group's paths. If they are available, it hands
 * them to the CGI-set model and raises the waiting flag after a short delay. The OnWaiting command
 * lowers that flag and hides the overlay one second later on a background task.
 * IsVisibleProcessing exists only after Loaded has run, so SaveClick must not fire before it.
 */
using Prism.Mvvm;
using Prism.Regions;
using Reactive.Bindings;
using Reactive.Bindings.Extensions;
using System;
using System.Reactive.Disposables;
using System.Threading;
using System.Threading.Tasks;
using Norvilia.Models;

namespace Norvilia.ViewModels
{
    /// <summary>
    /// Prism removes this view model from its region when it is navigated away, instead of keeping
    /// it alive.
    /// </summary>
    [RegionMemberLifetime(KeepAlive = false)]
    public class AsSettingBlockSystemViewModel : BindableBase, IDisposable
    {
        private readonly CompositeDisposable _disposables = new CompositeDisposable();

        private readonly GroupSelectModel _groupSelectModel;
        private readonly SettingSystemExecCgiSet _settingSystemExecCgiSet;
        private readonly MainPageProcessingModel _processingModel;
        /// <summary>
        /// Milliseconds that LocalWait sleeps after OnWaiting before it hides the overlay.
        /// </summary>
        private const int KTimeoutMsec = 1000;
        private readonly CommonLayerOneDetachModel _commonDetachModel;

        public ReactiveCommand Loaded { get; set; }

        public ReactiveCommand SaveClick { get; set; }

        public ReactiveCommand OnWaiting { get; set; }

        public ReactiveProperty<bool> IsWaiting { get; set; }

        public ReactiveProperty<bool> IsVisibleProcessing { get; set; }
        public AsSettingBlockSystemViewModel(
            GroupSelectModel groupSelectModel,
            SettingSystemExecCgiSet settingSystemExecCgiSet,
            MainPageProcessingModel processingModel,
            CommonLayerOneDetachModel commonDetachModel)
        {
            _groupSelectModel = groupSelectModel;
            _settingSystemExecCgiSet = settingSystemExecCgiSet;
            _processingModel = processingModel;

            Loaded = new ReactiveCommand().AddTo(_disposables);
            Loaded.Subscribe(() =>
            {
                IsVisibleProcessing = _processingModel.IsVisibleProcessing.ToReactivePropertyAsSynchronized(isVisible => isVisible.Value).AddTo(_disposables);
                IsVisibleProcessing.Value = false;
            });

            // Two-way synchronized with the model's IsWaiting, so setting it here also resets the
            // model's flag.
            IsWaiting = _settingSystemExecCgiSet.IsWaiting.ToReactivePropertyAsSynchronized(isWaiting => isWaiting.Value).AddTo(_disposables);
            IsWaiting.Value = false;

            SaveClick = new ReactiveCommand().AddTo(_disposables);
            SaveClick.Subscribe(() =>
            {
                ClickSave();
            });

            OnWaiting = new ReactiveCommand().AddTo(_disposables);
            OnWaiting.Subscribe(() =>
            {
                WaitingProc();
            });

            _commonDetachModel = commonDetachModel;
            // Registers in the layer-one detach list; AsSettingBlockViewModel calls Detach on a
            // model of this type before each navigation in SettingListArea.
            SettingBlockSystemDetachModelInfo detachModelInfo = new SettingBlockSystemDetachModelInfo { Target = this };
            _commonDetachModel.DetachList.Add(detachModelInfo);
        }

        void IDisposable.Dispose()
        {
            _disposables.Dispose();
        }

        private void ClickSave()
        {
            // Cleared first so that the true value set by WaitingInit is a change from false.
            IsWaiting.Value = false;
            IsVisibleProcessing.Value = true;

            // When the selected group has no usable path no request is sent, so the overlay is
            // hidden again.
            _groupSelectModel.GetPath(out bool isAvailable, out string remoteRor, out string remotePath, out string groupPath);
            if (!isAvailable)
            {
                IsVisibleProcessing.Value = false;
                return;
            }

            _settingSystemExecCgiSet.SetList(remoteRor, remotePath, groupPath);

            WaitingInit();
        }

        private void WaitingInit()
        {
            // Runs on a thread-pool thread, so the caller is not blocked; IsWaiting turns true
            // about 100 ms after the request is handed over.
            Task.Run(() =>
            {
                Thread.Sleep(100);  // ラグ解消
                IsWaiting.Value = true;
            });
        }

        private void WaitingProc()
        {
            // Lowered at once so the next save can raise it again.
            IsWaiting.Value = false;

            Task.Run(() =>
            {
                LocalWait();
            });
        }

        private void LocalWait()
        {
            // Example: if OnWaiting runs at time 0, the overlay is hidden at about 1000 ms.
            Thread.Sleep(KTimeoutMsec);

            IsVisibleProcessing.Value = false;
        }

    }

    public class SettingBlockSystemDetachModelInfo : CommonDetachModelInfo
    {
        public override void DetachProc(object target)
        {
            // The cast requires the target to be this view model, which the constructor sets on
            // registration; afterwards every command and flag property is null.
            AsSettingBlockSystemViewModel viewModel = (AsSettingBlockSystemViewModel)target;
            viewModel.IsWaiting = null;
            viewModel.IsVisibleProcessing = null;
            viewModel.Loaded = null;
            viewModel.SaveClick = null;
            viewModel.OnWaiting = null;
        }
    }
}
