using Prism.Ioc;
using Prism.Modularity;

namespace Norvilia {
    /// <summary>
    /// Registers no types and does no work on initialization, so the view and view model must be
    /// registered elsewhere.
    /// </summary>
    public class AsAboutPaneModule : IModule {
        public AsAboutPaneModule() {
        }

        public void OnInitialized(IContainerProvider containerProvider) {
        }

        public void RegisterTypes(IContainerRegistry containerRegistry) {
        }
    }
}
