/*
 * Holds one observable enabled flag for the third search page's button. It is registered in
 * _disposables and released by the explicit IDisposable.Dispose.
 */
using System;
using System.Reactive.Disposables;
using Reactive.Bindings;
using Reactive.Bindings.Extensions;

namespace Norvilia.Models
{
    /// <summary>
    /// [モデル]Searchボタン画面の状態（第3画面）
    /// </summary>
    public class SearchButtonThirdEnableModel : IDisposable
    {
        #region プロパティ

        /// <summary>
        /// [プロパティ]
        /// </summary>
        public ReactiveProperty<bool> IsEnableButton { get; set; }
        
        #endregion
        
        #region コンストラクタ

        /// <summary>
        /// [コンストラクタ]
        /// </summary>
        public SearchButtonThirdEnableModel()
        {
            // Starts false and is never changed here, so the button stays disabled until outside
            // code sets it true.
            IsEnableButton = new ReactiveProperty<bool>().AddTo(_disposables);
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
