using Prism.Ioc;
using Prism.Modularity;

namespace Norvilia
{
    /// <summary>
    /// Prism loads this module for its view and view model only; it registers no services, so both
    /// methods stay empty.
    /// </summary>
    public class AsProcessingBlockModule : IModule
    {
        public void OnInitialized(IContainerProvider containerProvider)
        {
        }

        public void RegisterTypes(IContainerRegistry containerRegistry)
        {
        }
    }
}
