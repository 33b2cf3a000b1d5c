using Norvilia.Views;
using Prism.Ioc;
using Prism.Modularity;

namespace Norvilia
{
    /// <summary>
    /// Prism loads this module for its view and view model only; it registers the view for
    /// navigation and no services.
    /// </summary>
    public class AsProcessingBlockModule : IModule
    {
        public void OnInitialized(IContainerProvider containerProvider)
        {
        }

        public void RegisterTypes(IContainerRegistry containerRegistry)
        {
            containerRegistry.RegisterForNavigation<AsProcessingBlock>();
        }
    }
}
