/*
 * Holds the observable state of a main-window message box: its visibility and its text. The text
 * falls back to the value of KMessage_Default. Both properties are released by the explicit
 * IDisposable.Dispose.
 */
using System;
using System.Reactive.Disposables;
using Reactive.Bindings;
using Reactive.Bindings.Extensions;

namespace Norvilia.Models
{
    /// <summary>
    /// [モデル]メインウィンドウのメッセージボックス
    /// </summary>
    public class MainPageMessageBoxModel : IDisposable
    {
        #region プロパティ

        /// <summary>
        /// [プロパティ]
        /// </summary>
        public ReactiveProperty<bool> IsVisibleMessageBox { get; set; }
        
        /// <summary>
        /// [プロパティ]
        /// </summary>
        public ReactiveProperty<string> Message { get; set; }
        
        #endregion
        
        #region コンストラクタ

        /// <summary>
        /// [コンストラクタ]
        /// </summary>
        public MainPageMessageBoxModel()
        {
            // Starts false, so the box is hidden until other code shows it.
            IsVisibleMessageBox = new ReactiveProperty<bool>().AddTo(_disposables);
            // KMessage_Default is an instance field initializer, so it is already "Error" when
            // this constructor body runs, and Message starts with that text.
            Message = new ReactiveProperty<string>(KMessage_Default).AddTo(_disposables);
        }

        #endregion

        #region 非UIロジック

        /// <summary>
        /// [非UIロジック]
        /// </summary>
        private readonly CompositeDisposable _disposables = new CompositeDisposable();

        /// <summary>
        /// [非UIロジック]
        /// </summary>
        private readonly string KMessage_Default = "Error";

        #endregion

        #region 実装 IDisposable

        /// <summary>
        /// [実装 IDisposable]
        /// </summary>
        void IDisposable.Dispose() => _disposables.Dispose();

        #endregion
    }
}
