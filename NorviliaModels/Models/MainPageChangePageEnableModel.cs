/*
 * Holds six observable flags, one for each main-window target page: monitor, calibration,
 * firmware, search, import and export. Each flag is independent, and this class keeps no rule that
 * only one is true at a time. All six are registered in _disposables, and the explicit
 * IDisposable.Dispose releases them in one call.
 */
using System;
using System.Reactive.Disposables;
using Reactive.Bindings;
using Reactive.Bindings.Extensions;

namespace Norvilia.Models
{
    /// <summary>
    /// [モデル]メインウィンドウの表示遷移
    /// </summary>
    public class MainPageChangePageEnableModel : IDisposable
    {
        #region プロパティ

        /// <summary>
        /// [プロパティ]
        /// </summary>
        public ReactiveProperty<bool> IsChangeToMonitor { get; set; }

        /// <summary>
        /// [プロパティ]
        /// </summary>
        public ReactiveProperty<bool> IsChangeToCalibration { get; set; }
        
        /// <summary>
        /// [プロパティ]
        /// </summary>
        public ReactiveProperty<bool> IsChangeToFirmware { get; set; }
        
        /// <summary>
        /// [プロパティ]
        /// </summary>
        public ReactiveProperty<bool> IsChangeToSearch { get; set; }
        
        /// <summary>
        /// [プロパティ]
        /// </summary>
        public ReactiveProperty<bool> IsChangeToImport { get; set; }
        
        /// <summary>
        /// [プロパティ]
        /// </summary>
        public ReactiveProperty<bool> IsChangeToExport { get; set; }
        #endregion
        #region コンストラクタ

        /// <summary>
        /// [コンストラクタ]
        /// </summary>
        public MainPageChangePageEnableModel()
        {
            // All six flags start false. _disposables is declared further down, but as a field
            // initializer it is built before this constructor body runs, so AddTo always has a
            // live container.
            IsChangeToMonitor = new ReactiveProperty<bool>().AddTo(_disposables);
            IsChangeToCalibration = new ReactiveProperty<bool>().AddTo(_disposables);
            IsChangeToFirmware = new ReactiveProperty<bool>().AddTo(_disposables);
            IsChangeToSearch = new ReactiveProperty<bool>().AddTo(_disposables);
            IsChangeToImport = new ReactiveProperty<bool>().AddTo(_disposables);
            // A flag already true does not notify again when set true, so a listener waiting on a
            // repeat request needs the flag reset to false first.
            IsChangeToExport = new ReactiveProperty<bool>().AddTo(_disposables);
        }
        #endregion

        #region 非UIロジック

        /// <summary>
        /// [非UIロジック]
        /// </summary>
        private readonly CompositeDisposable _disposables = new CompositeDisposable();

        #endregion

        #region 実装 IDisposable

        /// <summary>
        /// [実装 IDisposable]
        /// </summary>
        void IDisposable.Dispose() => _disposables.Dispose();

        #endregion
    }
}
