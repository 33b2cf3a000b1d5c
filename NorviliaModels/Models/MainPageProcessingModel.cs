/*
 * Holds one observable flag that controls a processing indicator. It is registered in _disposables
 * and released by the explicit IDisposable.Dispose.
 */
using System;
using System.Reactive.Disposables;
using Reactive.Bindings;
using Reactive.Bindings.Extensions;

namespace Norvilia.Models
{
    /// <summary>
    /// [モデル]処理中の表示
    /// </summary>
    public class MainPageProcessingModel : IDisposable
    {
        #region プロパティ

        /// <summary>
        /// [プロパティ]
        /// </summary>
        public ReactiveProperty<bool> IsVisibleProcessing { get; set; }

        #endregion

        #region コンストラクタ

        /// <summary>
        /// [コンストラクタ]
        /// </summary>
        public MainPageProcessingModel()
        {
            // Starts false, so the indicator is off at construction. Setting it true again while
            // it is already true raises no new notification.
            IsVisibleProcessing = new ReactiveProperty<bool>().AddTo(_disposables);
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
