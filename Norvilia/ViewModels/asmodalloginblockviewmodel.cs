/*
 * Exposes a shared model's username and password as bindable properties for the login dialog.
 * Executing Loaded creates both properties as two-way synchronized views of the model values, so
 * edits made in the dialog reach the model. All subscriptions join one disposable group, which
 * disposal releases.
 */
using Norvilia.Models;
using Prism.Mvvm;
using Prism.Regions;
using Reactive.Bindings;
using Reactive.Bindings.Extensions;
using System;
using System.Reactive.Disposables;
using System.Reactive.Linq;

namespace Norvilia.ViewModels
{
    /// <summary>
    /// Prism discards this view model instead of keeping it alive after navigating away.
    /// </summary>
    [RegionMemberLifetime(KeepAlive = false)]
    public class AsModalLoginBlockViewModel : BindableBase, IDisposable
    {
        private readonly CompositeDisposable _disposables = new CompositeDisposable();
        private readonly DialogBrowserShowLoginModel _showLoginModel;

        public AsModalLoginBlockViewModel(DialogBrowserShowLoginModel showLoginModel)
        {
            _showLoginModel = showLoginModel;
            Loaded = new ReactiveCommand().AddTo(_disposables);
            Loaded.Subscribe(() =>
            {
                // Both properties stay null until Loaded executes.
                Username = _showLoginModel.Username.ToReactivePropertyAsSynchronized(password => password.Value).AddTo(_disposables);
                Password = _showLoginModel.Password.ToReactivePropertyAsSynchronized(password => password.Value).AddTo(_disposables);
            });
        }

        void IDisposable.Dispose()
        {
            _disposables.Dispose();
        }

        public ReactiveCommand Loaded { get; }

        public ReactiveProperty<string> Username { get; set; }
        public ReactiveProperty<string> Password { get; set; }
    }
}
