/*
 * Runs the audio settings save as two steps. SaveClick shows the shared processing indicator,
 * fetches the path and credentials from GroupSelectModel and calls SetList on the first model. The
 * OnFinishExecCgiSetFirst command then calls SetList on the second model and, 100 ms later on a
 * worker thread, sets IsWaiting. The OnWaiting command clears IsWaiting and hides the indicator
 * KTimeoutMsec later. Loaded must run before SaveClick or OnWaiting, since IsVisibleProcessing is
 * created only there.
 */
using Norvilia.Models;
using Prism.Mvvm;
using Prism.Regions;
using Reactive.Bindings;
using Reactive.Bindings.Extensions;
using System;
using System.Reactive.Disposables;
using System.Threading;
using System.Threading.Tasks;

namespace Norvilia.ViewModels
{
    /// <summary>
    /// KeepAlive = false lets Prism remove the view from its region when navigation leaves it.
    /// </summary>
    [RegionMemberLifetime(KeepAlive = false)]
    public class AsSettingBlockAudioViewModel : BindableBase, IDisposable
    {
        #region 定数
        /// <summary>
        /// Time in milliseconds that LocalWait blocks before hiding the processing indicator.
        /// </summary>
        readonly int KTimeoutMsec = 1000;
        #endregion //定数

        #region フィールド
        private readonly GroupSelectModel _groupSelectModel;
        private readonly SettingAudioExecCgiSetFirst _settingAudioExecCgiSetFirst;
        private readonly SettingAudioExecCgiSetSecond _settingAudioExecCgiSetSecond;
        private readonly MainPageProcessingModel _processingModel;
        private readonly CommonLayerOneDetachModel _commonDetachModel;
        #endregion //フィールド

        #region プロパティ
        /// <summary>
        /// 読み込み完了
        /// </summary>
        public ReactiveCommand Loaded { get; set; }

        public ReactiveProperty<bool> IsFinishExecCgiSetFirst { get; set; }
        public ReactiveCommand OnFinishExecCgiSetFirst { get; set; }

        public ReactiveProperty<bool> IsWaiting { get; set; }
        public ReactiveCommand OnWaiting { get; set; }

        public ReactiveCommand SaveClick { get; set; }

        public ReactiveProperty<bool> IsVisibleProcessing { get; set; }
        #endregion //プロパティ

        #region 変数
        private readonly CompositeDisposable _disposables = new CompositeDisposable();
        #endregion // 変数

        #region コンストラクタ
        public AsSettingBlockAudioViewModel(GroupSelectModel groupSelectModel , SettingAudioExecCgiSetFirst settingAudioExecCgiSetFirst , SettingAudioExecCgiSetSecond settingAudioExecCgiSetSecond ,
            MainPageProcessingModel processingModel,
            CommonLayerOneDetachModel commonDetachModel )
        {
            _groupSelectModel = groupSelectModel;
            _settingAudioExecCgiSetFirst = settingAudioExecCgiSetFirst; 
            _settingAudioExecCgiSetSecond = settingAudioExecCgiSetSecond; 
            _processingModel = processingModel;
            _commonDetachModel = commonDetachModel;

            Loaded = new ReactiveCommand().AddTo(_disposables);
            Loaded.Subscribe(() =>
            {
                // The property is synchronized both ways with the model's Value, so setting it
                // here also changes the shared processing model. Each Loaded builds a new
                // synchronized property and adds it to _disposables.
                IsVisibleProcessing = _processingModel.IsVisibleProcessing.ToReactivePropertyAsSynchronized(isVisible => isVisible.Value).AddTo(_disposables);
                IsVisibleProcessing.Value = false;
            });

            // Two-way link to the first model's flag; resetting it to false here keeps a true left
            // over from an earlier save from counting as finished.
            IsFinishExecCgiSetFirst = _settingAudioExecCgiSetFirst.IsFinishExecCgiSet.ToReactivePropertyAsSynchronized(isFinish => isFinish.Value).AddTo(_disposables);
            IsFinishExecCgiSetFirst.Value = false;
            OnFinishExecCgiSetFirst = new ReactiveCommand().AddTo(_disposables);
            OnFinishExecCgiSetFirst.Subscribe(() =>
            {
                FinishExecCgiSetFirst();
            });

            IsWaiting = _settingAudioExecCgiSetFirst.IsWaiting.ToReactivePropertyAsSynchronized(isWaiting => isWaiting.Value).AddTo(_disposables);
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

            // Registers this instance with the shared detach list, through which
            // SettingBlockAudioDetachModelInfo can later null its properties.
            SettingBlockAudioDetachModelInfo detachAction = new SettingBlockAudioDetachModelInfo() { Target = this };
            _commonDetachModel.DetachList.Add(detachAction);
        }
        #endregion //コンストラクタ

        #region IDisposableメンバ
        void IDisposable.Dispose()
        {
            // Disposing releases the commands and the synchronized properties, which also ends
            // their links to the models.
            _disposables.Dispose();
        }
        #endregion

        #region メソッド
        private void ClickSave()
        {
            // Both flags are reset before sending because ReactiveProperty by default notifies
            // only on a change, so the next switch to true must start from false.
            IsFinishExecCgiSetFirst.Value = false;
            IsWaiting.Value = false;
            IsVisibleProcessing.Value = true;

            // result is false when no usable path is available; urlBase, userId and userPassword
            // are used only when it is true.
            _groupSelectModel.GetPath(out bool result, out string urlBase, out string userId, out string userPassword);
            // Without a valid path no request is sent, so the indicator is cleared here.
            if (result == false)
            {
                IsVisibleProcessing.Value = false;
                return;
            }

            _settingAudioExecCgiSetFirst.SetList(urlBase , userId , userPassword);
        }

        private void FinishExecCgiSetFirst()
        {
            // The path is fetched again rather than kept from ClickSave; if it fails now, the
            // second request is not sent and IsVisibleProcessing stays as ClickSave left it.
            _groupSelectModel.GetPath(out bool result, out string urlBase, out string userId, out string userPassword);
            if (result == false)
            {
                return;
            }

            _settingAudioExecCgiSetSecond.SetList(urlBase, userId, userPassword);

            WaitingInit();
        }

        private void WaitingInit()
        {

            Task.Run(() =>
            {
                // Runs on a thread-pool thread; the true value also reaches the first model's
                // IsWaiting through the synchronized link.
                Thread.Sleep(100);
                IsWaiting.Value = true;
            });
        }

        private void WaitingProc()
        {
            // Reset first so a later WaitingInit can raise true again.
            IsWaiting.Value = false;

            Task.Run(() =>
            {
                LocalWait();
            });
        }
        /// <summary>
        /// Blocks its thread-pool thread for KTimeoutMsec (1000 ms), so the indicator stays visible
        /// at least one second after OnWaiting.
        /// </summary>
        private void LocalWait()
        {
            Thread.Sleep(KTimeoutMsec);
            IsVisibleProcessing.Value = false;
        }
        #endregion //メソッド
    }
}
