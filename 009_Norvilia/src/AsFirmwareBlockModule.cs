using System.Windows;
using Prism.Ioc;
using Prism.Modularity;
using Prism.Regions;

namespace Norvilia
{
  // 【AsFirmwareBlockモジュール】
  public class AsFirmwareBlockModule : IModule
  {
    /// <summary>
    /// Registers no types and runs nothing on initialization; the module only takes part in Prism
    /// module loading.
    /// </summary>
    public void OnInitialized(IContainerProvider containerProvider)
    {
    }

    public void RegisterTypes(IContainerRegistry containerRegistry)
    {
    }
  }
}
