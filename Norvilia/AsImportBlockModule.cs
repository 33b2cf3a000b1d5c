/*
 * Registers the three import pages with the container so Prism can navigate to them by name. The
 * module does nothing once it has initialized.
 */
using Norvilia.Models;
using Norvilia.ViewModels;
using Norvilia.Views;
using Prism.Commands;
using Prism.Ioc;
using Prism.Mvvm;
using Prism.Modularity;
using Prism.Regions;
using System.Windows;
using System.Windows.Controls;
using Prism.Regions.Behaviors;
using Reactive.Bindings;
using Reactive.Bindings.Extensions;
using System.Reactive.Disposables;
using System.Windows.Threading;

namespace Norvilia
{
    /// <summary>
    /// Registers the import pages for navigation; it does nothing on initialization.
    /// </summary>
    public class AsImportBlockModule : IModule
    {
        public void OnInitialized(IContainerProvider containerProvider)
        {
        }

        public void RegisterTypes(IContainerRegistry containerRegistry)
        {
            // Each view is registered under its class name. RequestNavigate must pass exactly that
            // name, as with "AsImportBlockSecond".
            containerRegistry.RegisterForNavigation<AsImportBlockFirst>();
            containerRegistry.RegisterForNavigation<AsImportBlockSecond>();
            containerRegistry.RegisterForNavigation<AsImportBlockThird>();
        }
    }
}
