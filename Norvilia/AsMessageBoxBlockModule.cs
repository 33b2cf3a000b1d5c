using Norvilia.Models;
using Norvilia.ViewModels;
using Norvilia.Views;
using Prism.Ioc;
using Prism.Modularity;

namespace Norvilia {
    /// <summary>
    /// Module entry point; it registers the block's views for navigation and does no start-up work.
    /// </summary>
    public class AsMessageBoxBlockModule : IModule {
        public void OnInitialized(IContainerProvider containerProvider) {
        }

        public void RegisterTypes(IContainerRegistry containerRegistry) {
            containerRegistry.RegisterForNavigation<AsMessageBoxBlock>();
            containerRegistry.RegisterForNavigation<AsMessageBoxBlockSimple>();
        }
    }
}
