using Prism.Ioc;
using Prism.Modularity;

namespace Norvilia;

/// <summary>
/// Prism module for the option pane; it registers no types and does no start-up work.
/// </summary>
public class AsOptionPaneModule : IModule
{
	public void OnInitialized(IContainerProvider containerProvider)
	{

	}

	public void RegisterTypes(IContainerRegistry containerRegistry)
	{

	}
}
