/*
 * Prism module that registers AsMainPage as a navigation target during type registration; its
 * OnInitialized hook does nothing.
 */
using Norvilia.Models;
using Norvilia.Views;
using Norvilia.ViewModels;
using Prism.Ioc;
using Prism.Modularity;
using Prism.Regions;

namespace Norvilia
{
	public class AsMainPageModule : IModule
	{
		public void OnInitialized(IContainerProvider containerProvider)
		{
		}

		public void RegisterTypes(IContainerRegistry containerRegistry)
		{
			containerRegistry.RegisterForNavigation<AsMainPage>();
		}
	}
}
