// A small stand-in for Prism (Prism.Core, Prism.Wpf, Prism.Unity), which NuGet does not serve here, holding only the members this program uses.
using System;
using System.Windows;
using Prism.Events;
using Prism.Ioc;
using Prism.Modularity;
using Prism.Mvvm;
using Prism.Regions;

namespace Prism
{
    /// <summary>
    /// On startup: creates the container and registers the container itself, the module catalog,
    /// the app-wide region manager and an event aggregator; calls <see cref="RegisterTypes"/> and
    /// <see cref="ConfigureModuleCatalog"/>; creates every module, calls RegisterTypes on each, then
    /// OnInitialized on each; creates the shell (<see cref="CreateShell"/>), makes it the
    /// MainWindow and, in <see cref="OnInitialized"/>, shows it.
    /// </summary>
    public abstract class PrismApplicationBase : Application
    {
        private IContainerExtension _containerExtension;
        private IModuleCatalog _moduleCatalog;

        public IContainerProvider Container => _containerExtension;

        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);
            Initialize();
        }

        protected virtual void Initialize()
        {
            _containerExtension = CreateContainerExtension();
            var container = _containerExtension;
            ViewModelLocationProvider.SetDefaultViewModelFactory(type => container.Resolve(type));
            _moduleCatalog = CreateModuleCatalog();
            RegisterRequiredTypes(_containerExtension);
            RegisterTypes(_containerExtension);
            ConfigureModuleCatalog(_moduleCatalog);
            InitializeModules();

            var shell = CreateShell();
            if (shell != null) MainWindow = shell;
            OnInitialized();
        }

        protected abstract IContainerExtension CreateContainerExtension();

        protected virtual IModuleCatalog CreateModuleCatalog() => new ModuleCatalog();

        protected virtual void RegisterRequiredTypes(IContainerRegistry containerRegistry)
        {
            containerRegistry.RegisterInstance(typeof(IContainerExtension), _containerExtension);
            containerRegistry.RegisterInstance(typeof(IContainerProvider), _containerExtension);
            containerRegistry.RegisterInstance(typeof(IContainerRegistry), _containerExtension);
            containerRegistry.RegisterInstance(typeof(IModuleCatalog), _moduleCatalog);
            var regionManager = new RegionManager(_containerExtension);
            containerRegistry.RegisterInstance(typeof(IRegionManager), regionManager);
            containerRegistry.RegisterInstance(typeof(RegionManager), regionManager);
            containerRegistry.RegisterSingleton(typeof(IEventAggregator), typeof(EventAggregator));
        }

        /// <summary>Registers the application's own types (shared models, views for navigation).</summary>
        protected abstract void RegisterTypes(IContainerRegistry containerRegistry);

        /// <summary>Adds the application's modules to the catalog.</summary>
        protected virtual void ConfigureModuleCatalog(IModuleCatalog moduleCatalog) { }

        protected virtual void InitializeModules()
        {
            var modules = new System.Collections.Generic.List<IModule>();
            foreach (Type moduleType in _moduleCatalog.Modules)
            {
                var module = (IModule)_containerExtension.Resolve(moduleType);
                module.RegisterTypes(_containerExtension);
                modules.Add(module);
            }
            foreach (var module in modules) module.OnInitialized(_containerExtension);
        }

        /// <summary>Creates the main window.</summary>
        protected abstract Window CreateShell();

        /// <summary>Runs after the shell is created; shows it.</summary>
        protected virtual void OnInitialized()
        {
            MainWindow?.Show();
        }
    }
}
