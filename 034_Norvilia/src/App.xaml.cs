using Norvilia.ViewModels;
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
        /// <summary>
        /// Prism calls this once at startup; Unity builds the window, and the ViewModelLocator
        /// attribute in its XAML wires MainWindowViewModel to it.
        /// </summary>
        protected override Window CreateShell()
        {
            return Container.Resolve<MainWindow>();
        }

        /// <summary>
        /// Every feature module must be listed here, or its views are never registered and
        /// navigation to them fails. The login page module and main page module are registered
        /// first.
        /// </summary>
        protected override void ConfigureModuleCatalog(IModuleCatalog moduleCatalog)
        {
            //モジュールの追加
            moduleCatalog.AddModule<Modules.AsLoginPage.AsLoginPageModule>();
            moduleCatalog.AddModule<Modules.AsMainPage.AsMainPageModule>();
            moduleCatalog.AddModule<Modules.AsDialogBlock.AsDialogBlockModule>();
            moduleCatalog.AddModule<Modules.AsCalibrationBlock.AsCalibrationBlockModule>();
            moduleCatalog.AddModule<Modules.AsExportBlock.AsExportBlockModule>();
            moduleCatalog.AddModule<Modules.AsFirmwareBlock.AsFirmwareBlockModule>();
            moduleCatalog.AddModule<Modules.AsImportBlock.AsImportBlockModule>();
            moduleCatalog.AddModule<Modules.AsMessageBoxBlock.AsMessageBoxBlockModule>();
            moduleCatalog.AddModule<Modules.AsMonitorBlock.AsMonitorBlockModule>();
            moduleCatalog.AddModule<Modules.AsProcessingBlock.AsProcessingBlockModule>();
            moduleCatalog.AddModule<Modules.AsSearchBlock.AsSearchBlockModule>();
            moduleCatalog.AddModule<Modules.AsSettingBlock.AsSettingBlockModule>();
            moduleCatalog.AddModule<Modules.AsTreeBlock.AsTreeBlockModule>();
            moduleCatalog.AddModule<Modules.AsAboutPane.AsAboutPaneModule>();
        }
    }
}
