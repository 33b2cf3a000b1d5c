/*
 * A network-settings block view model with no bound state or commands. It holds only an empty
 * disposable container, and Prism drops it from its region on navigation away.
 */
using Norvilia.Models;
using Norvilia.Services;
using Prism.Mvvm;
using Reactive.Bindings;
using Reactive.Bindings.Extensions;
using System;
using System.Reactive.Disposables;

namespace Norvilia.ViewModels
{
    [Prism.Regions.RegionMemberLifetime(KeepAlive = false)]
    public class AsSettingBlockNetworkViewModel :
        BindableBase, IDisposable
    {
        readonly private CompositeDisposable _disposables =
            new CompositeDisposable();
        //======================================================================
        //----------------------------------------------------------------------
        // Constructor
        //
        public AsSettingBlockNetworkViewModel()
        {
        }
        //----------------------------------------------------------------------
        //
        // Desstractor
        //
        void IDisposable.Dispose()
        {
            // Disposes the container, which holds nothing here.
            _disposables.Dispose();
        }
    }
}
