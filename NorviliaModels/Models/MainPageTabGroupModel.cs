/*
 * Holds the observable checked state of seven main-window tabs (monitor, setting, calibration,
 * firmware, search, import and export) and one flag for whether the tabs are enabled. Every flag
 * starts false. The class keeps no rule that exactly one tab is checked; each flag changes only
 * when outside code sets it. All eight are registered in _disposables, and the explicit
 * IDisposable.Dispose releases them in one call.
 */
using System;
using System.Reactive.Disposables;
using Reactive.Bindings;
using Reactive.Bindings.Extensions;

namespace Norvilia.Models
{
    /// <summary>
    /// [モデル]タブ群
    /// </summary>
    public class MainPageTabGroupModel : IDisposable
    {
        #region コンストラクタ

        /// <summary>
        /// [コンストラクタ]
        /// </summary>
        public MainPageTabGroupModel()
        {
            // No tab starts checked. _disposables is a field initializer, so it already exists
            // here even though it is declared below.
            IsCheckedTabMonitor =       new ReactiveProperty<bool>().AddTo(_disposables);
            IsCheckedTabSetting =       new ReactiveProperty<bool>().AddTo(_disposables);
            IsCheckedTabCalibration =   new ReactiveProperty<bool>().AddTo(_disposables);
            IsCheckedTabFirmware =      new ReactiveProperty<bool>().AddTo(_disposables);
            IsCheckedTabSearch =        new ReactiveProperty<bool>().AddTo(_disposables);
            IsCheckedTabImport =        new ReactiveProperty<bool>().AddTo(_disposables);
            IsCheckedTabExport =        new ReactiveProperty<bool>().AddTo(_disposables);
            // Starts false, so the tabs begin disabled until other code enables them,
            // independently of the checked flags above.
            IsEnabledTab =              new ReactiveProperty<bool>().AddTo(_disposables);
        }
        #endregion
        
        #region プロパティ

        /// <summary>
        /// [プロパティ]
        /// </summary>
        public ReactiveProperty<bool> IsCheckedTabMonitor { get; set; }
        
        /// <summary>
        /// [プロパティ]
        /// </summary>
        public ReactiveProperty<bool> IsCheckedTabSetting { get; set; }
        
        /// <summary>
        /// [プロパティ]
        /// </summary>
        public ReactiveProperty<bool> IsCheckedTabCalibration { get; set; }
        
        /// <summary>
        /// [プロパティ]
        /// </summary>
        public ReactiveProperty<bool> IsCheckedTabFirmware { get; set; }
        
        /// <summary>
        /// [プロパティ]
        /// </summary>
        public ReactiveProperty<bool> IsCheckedTabSearch { get; set; }
        
        /// <summary>
        /// [プロパティ]
        /// </summary>
        public ReactiveProperty<bool> IsCheckedTabImport { get; set; }
        
        /// <summary>
        /// [プロパティ]
        /// </summary>
        public ReactiveProperty<bool> IsCheckedTabExport { get; set; }

        /// <summary>
        /// [プロパティ]
        /// </summary>
        public ReactiveProperty<bool> IsEnabledTab { get; set; }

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
