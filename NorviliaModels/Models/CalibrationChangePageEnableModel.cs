/*
 * Holds a single observable flag that asks the calibration screen to go back to its first page.
 * Other code sets the flag and listens to it. The flag is registered in _disposables, and the
 * explicit IDisposable.Dispose releases it, so disposal needs an IDisposable reference.
 */
using System;
using System.Reactive.Disposables;
using Reactive.Bindings;
using Reactive.Bindings.Extensions;

namespace Norvilia.Models
{
    /// <summary>
    /// [モデル]キャリブレーション画面の表示遷移
    /// </summary>
    public class CalibrationChangePageEnableModel : IDisposable
    {
        #region コンストラクタ

        /// <summary>
        /// [コンストラクタ]
        /// </summary>
        public CalibrationChangePageEnableModel()
        {
            // Starts false. In the library's default mode, assigning the current value again
            // raises no notification, so a second true only reaches listeners after a false in
            // between.
            IsChangeToFirstPage = new ReactiveProperty<bool>().AddTo(_disposables);
        }
        #endregion
        
        #region プロパティ

        /// <summary>
        /// [プロパティ]一覧画面への表示遷移
        /// </summary>
        public ReactiveProperty<bool> IsChangeToFirstPage { get; set; }
        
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
