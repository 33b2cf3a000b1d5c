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
    /// Module with empty hooks: it registers no types and does nothing on initialization, so views
    /// and view models must be registered elsewhere for navigation to resolve them.
    /// </summary>
    public class AsImportBlockModule : IModule
    {
        public void OnInitialized(IContainerProvider containerProvider)
        {
        }

        public void RegisterTypes(IContainerRegistry containerRegistry)
        {
        }
    }
}
