/*
 * Prism module whose initialization and registration hooks are both empty, so loading it registers
 * no types and runs nothing.
 */
using Prism.Ioc;
using Prism.Modularity;

namespace Norvilia
{
    public class AsTreeBlockModule : IModule
    {
        public void OnInitialized
        (
            IContainerProvider containerProvider
        )
        {
        }

        public void RegisterTypes
        (
            IContainerRegistry containerRegistry
        )
        {
        }
    }
}
