/*
 * Sets up a Prism application on the Unity container. AsLogCgi.Configure runs first, and then
 * Prism's own startup registers types, creates the main window as the shell and loads the listed
 * modules. Registration sets the default ReactiveProperty scheduler and finds model classes by
 * reflection to register as singletons.
 */
using System.Linq;
using System.Reactive.Concurrency;
using System.Threading;
using Norvilia.Models;
using Norvilia.ViewModels;
using Reactive.Bindings;
using Norvilia.Views;
using Prism.Ioc;
using Prism.Modularity;
using Prism.Unity;
using System.Reactive.Disposables;
using System.Windows;

namespace Norvilia
{
    /// <summary>
    /// App.xaml の相互作用ロジック
    /// </summary>
    public partial class App : PrismApplication
    {
        protected override void OnStartup(StartupEventArgs e)
        {
            // Called before base.OnStartup because Prism's base startup is what runs
            // RegisterTypes, CreateShell and module initialization.
            AsLogCgi.Configure();
            base.OnStartup(e);
        }

        protected override Window CreateShell()
        {
            return Container.Resolve<MainWindow>();
        }

        /// <summary>
        /// The models are shared: one instance of each serves every view model, so one page's
        /// change reaches the others.
        /// </summary>
        protected override void RegisterTypes(IContainerRegistry containerRegistry)
        {
            // Captures the synchronization context current on the startup thread, so
            // ReactiveProperty notifications are posted through it; this must happen before any
            // view model builds its properties.
            ReactivePropertyScheduler.SetDefault(new SynchronizationContextScheduler(SynchronizationContext.Current));
            // Matches by exact namespace and name suffix: LoginModel qualifies, but an abstract
            // class, a class in a sub-namespace such as Norvilia.Models.X, or one named
            // ModelHelper does not.
            foreach (var type in typeof(LoginModel).Assembly.GetTypes().Where(t => t.IsClass && !t.IsAbstract && t.Namespace == "Norvilia.Models" && t.Name.EndsWith("Model")))
            {
                // Registered as itself, so the first resolve creates the instance and later
                // resolves reuse it.
                containerRegistry.RegisterSingleton(type, type);
            }
        }

        protected override void ConfigureModuleCatalog(IModuleCatalog moduleCatalog)
        {
            //モジュールの追加
            moduleCatalog.AddModule<AsLoginPageModule>();
            moduleCatalog.AddModule<AsMainPageModule>();
            moduleCatalog.AddModule<AsDialogBlockModule>();
            moduleCatalog.AddModule<AsCalibrationBlockModule>();
            moduleCatalog.AddModule<AsExportBlockModule>();
            moduleCatalog.AddModule<AsFirmwareBlockModule>();
            moduleCatalog.AddModule<AsImportBlockModule>();
            moduleCatalog.AddModule<AsMessageBoxBlockModule>();
            moduleCatalog.AddModule<AsMonitorBlockModule>();
            moduleCatalog.AddModule<AsProcessingBlockModule>();
            moduleCatalog.AddModule<AsSearchBlockModule>();
            moduleCatalog.AddModule<AsSettingBlockModule>();
            moduleCatalog.AddModule<AsTreeBlockModule>();
            moduleCatalog.AddModule<AsAboutPaneModule>();
            moduleCatalog.AddModule<AsOptionPaneModule>();
            moduleCatalog.AddModule<AsModalDialogBlockModule>();
        }
    }
}
