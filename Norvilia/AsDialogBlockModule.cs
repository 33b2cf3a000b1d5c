using Norvilia.Views;
using Prism.Ioc;
using Prism.Modularity;
using System.Windows;

namespace Norvilia
{
    /// <summary>
    /// Module of AsDialogBlock
    /// </summary>
    public class AsDialogBlockModule : IModule
    {
        /// <summary>
        /// Called after the module is registered
        /// </summary>
        /// <param name="containerProvider">containerProvider of Prism</param>
        public void OnInitialized(IContainerProvider containerProvider)
        {
        }

        /// <summary>
        /// Register Type: Before register Module
        /// </summary>
        /// <param name="containerRegistry">containerRegistry of Prism</param>
        public void RegisterTypes(IContainerRegistry containerRegistry)
        {
            containerRegistry.RegisterForNavigation<AsDialogBlock>();
            containerRegistry.RegisterForNavigation<AsDialogBlockOutClose>();
            containerRegistry.RegisterForNavigation<AsDialogBlockBrowser>();
        }
    }
}
