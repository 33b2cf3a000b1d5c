/*
 * Exposes the shared dialog model's WebUrl to the view as a property kept in step both ways. The
 * subscription is released when the view model is disposed, and KeepAlive = false lets the region
 * discard the view after navigating away.
 */
using Norvilia.Models;
using Prism.Mvvm;
using Prism.Regions;
using Reactive.Bindings;
using Reactive.Bindings.Extensions;
using System;
using System.Reactive.Disposables;

namespace Norvilia.ViewModels
{
    /// <summary>
    /// AsDialogBlockBrowser の ViewModel: the address held by the shared dialog model.
    /// </summary>
    [RegionMemberLifetime(KeepAlive = false)]
    public class AsDialogBlockBrowserViewModel : BindableBase, IDisposable
    {
        public ReactiveProperty<string> WebUrl { get; }

        private readonly CompositeDisposable _disposables = new CompositeDisposable();

        public AsDialogBlockBrowserViewModel(MainPageDialogModel dialogModel)
        {
            WebUrl = dialogModel.WebUrl.ToReactivePropertyAsSynchronized(webUrl => webUrl.Value).AddTo(_disposables);
        }

        void IDisposable.Dispose() => _disposables.Dispose();
    }
}
