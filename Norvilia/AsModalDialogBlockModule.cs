/*
 * Prism module with empty type registration and initialization, so loading it adds nothing to the
 * container.
 */
using Norvilia.Views;
using Prism.Ioc;
using Prism.Modularity;

namespace Norvilia
{
    public class AsModalDialogBlockModule : IModule
    {
        public void OnInitialized(IContainerProvider containerProvider)
        {
        }

        public void RegisterTypes(IContainerRegistry containerRegistry)
        {
        }
    }
}
