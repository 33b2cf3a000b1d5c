/*
 * Backs the AsProcessingBlock view with no bindable state; it owns a CompositeDisposable released
 * on disposal.
 */
using System;
using System.Reactive.Disposables;

using Prism.Mvvm;
using Prism.Regions;

namespace Norvilia.ViewModels
{
    /// <summary>
    /// The region discards this instance on navigating away rather than keeping it.
    /// </summary>
    [RegionMemberLifetime(KeepAlive = false)]
    public class AsProcessingBlockViewModel : BindableBase, IDisposable
    {
        private readonly CompositeDisposable _disposables = new CompositeDisposable();

        public AsProcessingBlockViewModel()
        {
        }

        void IDisposable.Dispose()
        {
            _disposables.Dispose();
        }
    }
}
