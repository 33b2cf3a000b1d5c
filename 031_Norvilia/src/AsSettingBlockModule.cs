using Prism.Ioc;
using Prism.Regions;
using Prism.Modularity;

namespace Norvilia
{
    /// <summary>
    /// Registers no types and does no setup on load, so everything this block's views use must be
    /// resolvable elsewhere.
    /// </summary>
    public class AsSettingBlockModule : IModule
    {
        public void OnInitialized(IContainerProvider containerProvider)
        {
        }

        public void RegisterTypes(IContainerRegistry containerRegistry)
        {
        }
    }
}
