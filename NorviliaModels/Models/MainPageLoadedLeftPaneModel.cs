/*
 * Holds one observable flag telling whether the left pane's tree has finished being corrected. It
 * is released through the explicit IDisposable.Dispose.
 */
using System;
using System.Reactive.Disposables;
using Reactive.Bindings;
using Reactive.Bindings.Extensions;

namespace Norvilia.Models
{
    /// <summary>
    /// [モデル]ツリーグループを表示 
    /// </summary>
    public class MainPageLoadedLeftPaneModel : IDisposable
    {
        #region プロパティ
        /// <summary>
        /// [プロパティ]
        /// </summary>
        public ReactiveProperty<bool> IsFinishCorrectTree { get; set; }

        #endregion
        #region コンストラクタ

        /// <summary>
        /// [コンストラクタ]
        /// </summary>
        public MainPageLoadedLeftPaneModel()
        {
            // Starts false. Because the library skips notifications for unchanged values,
            // assigning true twice notifies listeners only once.
            IsFinishCorrectTree = new ReactiveProperty<bool>().AddTo(_disposables);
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
