using Norvilia.Views;
using Prism.Ioc;
using Prism.Modularity;

namespace Norvilia
{
    /// <summary>
    /// Loading this module registers the two login pages for navigation and runs no start-up work.
    /// </summary>
    public class AsLoginPageModule : IModule
    {
        public void OnInitialized(IContainerProvider containerProvider)
        {
        }

        public void RegisterTypes(IContainerRegistry containerRegistry)
        {
            containerRegistry.RegisterForNavigation<AsLoginPageInit>();
            containerRegistry.RegisterForNavigation<AsLoginPageMain>();
        }
    }
}
