using Norvilia.Models;
using Norvilia.ViewModels;
using Norvilia.Views;
using Prism.Ioc;
using Prism.Modularity;

namespace Norvilia {
    /// <summary>
    /// Module entry point; it registers no types and does no start-up work, so the block's view and
    /// view models are resolved elsewhere.
    /// </summary>
    public class AsMessageBoxBlockModule : IModule {
        public void OnInitialized(IContainerProvider containerProvider) {
        }

        public void RegisterTypes(IContainerRegistry containerRegistry) {
        }
    }
}
