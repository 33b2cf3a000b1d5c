/*
 * Holds three observable flags for the tree menu. All are created in the constructor and added to
 * one shared disposable group, which Dispose releases together.
 */
using System;
using System.Reactive.Disposables;
using Reactive.Bindings.Extensions;
using Reactive.Bindings;

namespace Norvilia.Models
{
    public class MainPageTreeModel : IDisposable
    {
        /// <summary>
        /// メニューの表示プロパティ
        /// </summary>
        public ReactiveProperty<bool> IsVisibleTree { get; set; }

        /// <summary>
        /// メニューの活性プロパティ
        /// </summary>
        public ReactiveProperty<bool> IsEnabledTree { get; set; }

        /// <summary>
        /// 全体設定を選択返すプロパティ
        /// </summary>
        public ReactiveProperty<bool> SkipSelectedTree { get; set; }

        private readonly CompositeDisposable _disposables = new CompositeDisposable();
        public MainPageTreeModel()
        {
            this.IsVisibleTree = new ReactiveProperty<bool>().AddTo(this._disposables);
            // Unlike the other two flags, which start false, the tree starts enabled.
            this.IsEnabledTree = new ReactiveProperty<bool>(true).AddTo(this._disposables);
            this.SkipSelectedTree = new ReactiveProperty<bool>().AddTo(this._disposables);
        }

        /// <summary>
        /// Reachable only through an IDisposable reference, because the implementation is explicit.
        /// </summary>
        void IDisposable.Dispose() => this._disposables.Dispose();
    }
}
