/*
 * Holds two independent observable flags for the firmware page: one for a selection that went over
 * some limit and one for the firmware button's enabled state. Nothing in this class links the two.
 * Each is released through the explicit IDisposable.Dispose.
 */
using System;
using System.Reactive.Disposables;
using Reactive.Bindings;
using Reactive.Bindings.Extensions;

namespace Norvilia.Models
{
    /// <summary>
    /// [モデル]Firmwareボタンの状態
    /// </summary>
    public class FirmwareButtonEnableModel : IDisposable
    {
        #region プロパティ

        /// <summary>
        /// [プロパティ]
        /// </summary>
        public ReactiveProperty<bool> ExceededSelection { get; set; }
        
        /// <summary>
        /// [プロパティ]
        /// </summary>
        public ReactiveProperty<bool> IsEnableFirmwareButton { get; set; }

        #endregion

        #region コンストラクタ

        /// <summary>
        /// [コンストラクタ]
        /// </summary>
        public FirmwareButtonEnableModel()
        {
            // Starts false. The limit it refers to is not defined or checked in this class.
            ExceededSelection = new ReactiveProperty<bool>().AddTo(_disposables);
            // Starts false, so the button stays disabled until other code sets it.
            IsEnableFirmwareButton = new ReactiveProperty<bool>().AddTo(_disposables);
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
