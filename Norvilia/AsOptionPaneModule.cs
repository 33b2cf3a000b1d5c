using Norvilia.Views;
using Prism.Ioc;
using Prism.Modularity;

namespace Norvilia;

/// <summary>
/// Prism module for the option pane; it registers the pane for navigation and does no start-up work.
/// </summary>
public class AsOptionPaneModule : IModule
{
	public void OnInitialized(IContainerProvider containerProvider)
	{

	}

	public void RegisterTypes(IContainerRegistry containerRegistry)
	{
		containerRegistry.RegisterForNavigation<AsOptionPane>();
	}
}
