/*
 * Holds two observable on/off flags for the title bar's menu and overall-settings buttons. Both
 * start false and are registered with one shared disposable group, so disposing the model disposes
 * both.
 */
using System;
using System.Reactive.Disposables;
using Reactive.Bindings.Extensions;
using Reactive.Bindings;

namespace Norvilia.Models
{
    public class MainPageTitlebarModel : IDisposable
    {
        /// <summary>
        /// メニューボタンの活性プロパティ
        /// </summary>
        public ReactiveProperty<bool> IsEnabledMenu { get; set; }

        /// <summary>
        /// 全体設定ボタンの活性プロパティ
        /// </summary>
        public ReactiveProperty<bool> IsEnabledItemOptions { get; set; }

        private readonly CompositeDisposable _disposables = new CompositeDisposable();

        public MainPageTitlebarModel()
        {
            this.IsEnabledMenu = new ReactiveProperty<bool>().AddTo(this._disposables);
            this.IsEnabledItemOptions = new ReactiveProperty<bool>().AddTo(this._disposables);
        }

        /// <summary>
        /// This is an explicit interface implementation, so callers must cast to IDisposable or use
        /// a using block to dispose the model.
        /// </summary>
        void IDisposable.Dispose() => this._disposables.Dispose();
    }
}
