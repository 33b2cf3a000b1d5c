using System.Windows;
using Norvilia.Views;
using Prism.Ioc;
using Prism.Modularity;
using Prism.Regions;

namespace Norvilia
{
  // 【AsFirmwareBlockモジュール】
  public class AsFirmwareBlockModule : IModule
  {
    /// <summary>
    /// Registers the left and right firmware blocks for navigation and runs nothing on
    /// initialization.
    /// </summary>
    public void OnInitialized(IContainerProvider containerProvider)
    {
    }

    public void RegisterTypes(IContainerRegistry containerRegistry)
    {
      containerRegistry.RegisterForNavigation<AsFirmLeftBlock>();
      containerRegistry.RegisterForNavigation<AsFirmRightBlock>();
    }
  }
}
