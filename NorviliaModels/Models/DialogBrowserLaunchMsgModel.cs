/*
 * Holds one observable flag saying whether a web browser launch is in progress. It is registered
 * in _disposables, which the explicit IDisposable.Dispose releases.
 */
using System;
using System.Reactive.Disposables;
using Reactive.Bindings;
using Reactive.Bindings.Extensions;

namespace Norvilia.Models
{
    /// <summary>
    /// [モデル]Webブラウザ起動中のメッセージ
    /// </summary>
    public class DialogBrowserLaunchMsgModel : IDisposable
    {
        #region コンストラクタ

        /// <summary>
        /// [コンストラクタ]
        /// </summary>
        public DialogBrowserLaunchMsgModel()
        {
            // Starts false, so no launch is reported until other code sets it true.
            IsLaunching = new ReactiveProperty<bool>().AddTo(_disposables);
        }
        
        #endregion
        
        #region プロパティ

        /// <summary>
        /// [プロパティ]
        /// </summary>
        public ReactiveProperty<bool> IsLaunching { get; set; }
        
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
