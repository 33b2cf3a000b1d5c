using Norvilia.Views;
using Prism.Ioc;
using Prism.Modularity;

namespace Norvilia {
    /// <summary>
    /// Registers the about pane for navigation; it does no work on initialization.
    /// </summary>
    public class AsAboutPaneModule : IModule {
        public AsAboutPaneModule() {
        }

        public void OnInitialized(IContainerProvider containerProvider) {
        }

        public void RegisterTypes(IContainerRegistry containerRegistry) {
            containerRegistry.RegisterForNavigation<AsAboutPane>();
        }
    }
}
