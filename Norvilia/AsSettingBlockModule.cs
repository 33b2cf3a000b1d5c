using Prism.Ioc;
using Prism.Regions;
using Prism.Modularity;
using Norvilia.Views;

namespace Norvilia
{
    /// <summary>
    /// Registers the settings screen and its four sub-pages for navigation; the models they use are
    /// resolvable elsewhere.
    /// </summary>
    public class AsSettingBlockModule : IModule
    {
        public void OnInitialized(IContainerProvider containerProvider)
        {
        }

        public void RegisterTypes(IContainerRegistry containerRegistry)
        {
            containerRegistry.RegisterForNavigation<AsSettingBlock>();
            containerRegistry.RegisterForNavigation<AsSettingBlockName>();
            containerRegistry.RegisterForNavigation<AsSettingBlockAudio>();
            containerRegistry.RegisterForNavigation<AsSettingBlockNetwork>();
            containerRegistry.RegisterForNavigation<AsSettingBlockSystem>();
        }
    }
}
