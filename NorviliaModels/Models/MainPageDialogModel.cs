/*
 * Holds the observable state of a main-window dialog: whether it is visible, plus two free-form
 * strings named Type and WebUrl. All three are registered in _disposables and released together by
 * the explicit IDisposable.Dispose.
 */
using System;
using System.Reactive.Disposables;
using Reactive.Bindings;
using Reactive.Bindings.Extensions;

namespace Norvilia.Models
{
    /// <summary>
    /// [モデル]メインウィンドウのダイアログ
    /// </summary>
    public class MainPageDialogModel : IDisposable
    {
        #region プロパティ

        /// <summary>
        /// [プロパティ]
        /// </summary>
        public ReactiveProperty<bool> IsVisibleDialog { get; set; }
        
        /// <summary>
        /// [プロパティ]
        /// </summary>
        public ReactiveProperty<string> Type { get; set; }
        
        /// <summary>
        /// [プロパティ]
        /// </summary>
        public ReactiveProperty<string> WebUrl { get; set; }
        
        #endregion
        #region コンストラクタ

        /// <summary>
        /// [コンストラクタ]
        /// </summary>
        public MainPageDialogModel()
        {
            // Starts false, so the dialog is hidden at construction.
            IsVisibleDialog = new ReactiveProperty<bool>().AddTo(_disposables);
            // Both strings start empty rather than null, so listeners can read .Value without a
            // null check before any assignment.
            Type = new ReactiveProperty<string>("").AddTo(_disposables);
            WebUrl = new ReactiveProperty<string>("").AddTo(_disposables);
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
