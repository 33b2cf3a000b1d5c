/*
 * Second calibration block screen's view model has no dependencies or bindings; it only implements
 * IDisposable over a disposable container.
 */
using System;
using System.Reactive.Disposables;
using Prism.Mvvm;
using Prism.Regions;

/// <summary>
/// NorviliaのViewModel群
/// </summary>
#pragma warning disable 1587
namespace Norvilia.ViewModels
{
    /// <summary>
    /// CalibrationBlock第二画面用ViewModel
    /// </summary>
    [RegionMemberLifetime(KeepAlive = false)]
    public class AsCalibrationBlockSecondViewModel : BindableBase, IDisposable
    {
        /// <summary>
        /// 終了時にDisposeするリスト
        /// </summary>
        private readonly CompositeDisposable _disposables = new CompositeDisposable();

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public AsCalibrationBlockSecondViewModel()
        {
        }

        /// <summary>
        /// Dispose処理
        /// </summary>
        void IDisposable.Dispose()
        {
            // Nothing is ever added to _disposables, so this disposes an empty container.
            _disposables.Dispose();
        }
    }
}
