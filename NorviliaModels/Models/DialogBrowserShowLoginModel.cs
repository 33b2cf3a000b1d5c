/*
 * Holds the observable state of a login dialog: whether to show it, its nullable result, and the
 * entered user name and password strings. All four are registered in _disposables and released
 * together by the explicit IDisposable.Dispose, which needs an IDisposable reference.
 */
using System;
using System.Reactive.Disposables;
using Reactive.Bindings;
using Reactive.Bindings.Extensions;

namespace Norvilia.Models
{
    /// <summary>
    /// [モデル]ログイン画面の表示
    /// </summary>
    public class DialogBrowserShowLoginModel : IDisposable
    {
        #region コンストラクタ

        /// <summary>
        /// [コンストラクタ]
        /// </summary>
        public DialogBrowserShowLoginModel()
        {
            // Starts false, so the dialog is not requested at construction.
            IsShowLoginDlog = new ReactiveProperty<bool>().AddTo(_disposables);
            // Nullable, so it can be true, false or null. It starts at false rather than null.
            DlogResult = new ReactiveProperty<bool?>(false).AddTo(_disposables);
            // Both text properties start as empty strings rather than null, so a listener reading
            // .Value before any input gets a string.
            Username  = new ReactiveProperty<string>("").AddTo(_disposables);
            Password  = new ReactiveProperty<string>("").AddTo(_disposables);
        }
        
        #endregion
        
        #region プロパティ

        /// <summary>
        /// [プロパティ]
        /// </summary>
        public ReactiveProperty<bool> IsShowLoginDlog { get; set; }

        /// <summary>
        /// [プロパティ]
        /// </summary>
        public ReactiveProperty<bool?> DlogResult { get; set; }

        /// <summary>
        /// [プロパティ]
        /// </summary>
        public ReactiveProperty<string> Username { get; set; }

        /// <summary>
        /// [プロパティ]
        /// </summary>
        public ReactiveProperty<string> Password { get; set; }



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
