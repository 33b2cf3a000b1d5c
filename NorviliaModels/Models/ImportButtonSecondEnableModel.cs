/*
 * Holds one observable enabled flag for an import button. The flag is registered in _disposables
 * and released by the explicit IDisposable.Dispose.
 */
using System;
using System.Reactive.Disposables;
using Reactive.Bindings;
using Reactive.Bindings.Extensions;

namespace Norvilia.Models
{
    /// <summary>
    /// [モデル]Importボタン（2）の状態
    /// </summary>
    public class ImportButtonSecondEnableModel : IDisposable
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
        public ImportButtonSecondEnableModel()
        {
            // Starts false. Nothing in this class changes it, so its value comes entirely from
            // outside code.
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
