/*
 * Holds one observable WPF GridLength for the width of the rightmost block in the main window's
 * right pane. It is released by the explicit IDisposable.Dispose.
 */
using System;
using System.Reactive.Disposables;
using System.Windows;
using Reactive.Bindings;
using Reactive.Bindings.Extensions;

namespace Norvilia.Models
{
    /// <summary>
    /// [モデル]メインウィンドウの右ペイン
    /// </summary>
    public class MainPageRightRightModel : IDisposable
    {
        #region プロパティ

        /// <summary>
        /// [プロパティ]
        /// </summary>
        public ReactiveProperty<GridLength> RightRightBlockWidth { get; set; }
        
        #endregion
        #region コンストラクタ

        /// <summary>
        /// [コンストラクタ]
        /// </summary>
        public MainPageRightRightModel()
        {
            // new GridLength(0.0) is a pixel length of zero, so the block starts with no width
            // until another GridLength is assigned.
            RightRightBlockWidth = new ReactiveProperty<GridLength>(new GridLength(0.0)).AddTo(_disposables);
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
