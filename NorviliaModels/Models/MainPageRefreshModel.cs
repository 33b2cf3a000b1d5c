/*
 * Holds two independent observable flags for the Refresh button: whether it is enabled and whether
 * a click has just happened. Both start false and are released together by the explicit
 * IDisposable.Dispose.
 */
using System;
using System.Reactive.Disposables;
using Reactive.Bindings;
using Reactive.Bindings.Extensions;

namespace Norvilia.Models
{
    /// <summary>
    /// [モデル]Refreshボタンの状態
    /// </summary>
    public class MainPageRefreshModel : IDisposable
    {
        #region プロパティ

        /// <summary>
        /// [プロパティ]
        /// </summary>
        public ReactiveProperty<bool> IsEnabledButton { get; set; }
        
        /// <summary>
        /// [プロパティ]
        /// </summary>
        public ReactiveProperty<bool> IsAfterRefreshClick { get; set; }

        #endregion
        #region コンストラクタ

        /// <summary>
        /// [コンストラクタ]
        /// </summary>
        public MainPageRefreshModel()
        {
            // Starts false, so the button is disabled until other code enables it.
            IsEnabledButton = new ReactiveProperty<bool>().AddTo(_disposables);
            // The class never resets this flag itself. After a true, another click is only
            // signalled once outside code has set it back to false.
            IsAfterRefreshClick = new ReactiveProperty<bool>().AddTo(_disposables);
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
