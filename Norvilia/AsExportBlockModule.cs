using Norvilia.Views;
using Prism.Ioc;
using Prism.Modularity;

namespace Norvilia
{
    /// <summary>
    /// Registers the export page for navigation; it does nothing on initialization.
    /// </summary>
    public class AsExportBlockModule : IModule
    {
        public void OnInitialized(IContainerProvider containerProvider)
        {
        }

        public void RegisterTypes(IContainerRegistry containerRegistry)
        {
            containerRegistry.RegisterForNavigation<AsExportBlock>();
        }
    }
}
