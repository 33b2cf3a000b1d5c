using Norvilia.Views;
using Prism.Ioc;
using Prism.Modularity;

namespace Norvilia
{
    /// <summary>
    /// Registers the two calibration pages for navigation; it does no work on initialization.
    /// </summary>
    public class AsCalibrationBlockModule : IModule
    {
        public void OnInitialized(IContainerProvider containerProvider)
        {
        }

        public void RegisterTypes(IContainerRegistry containerRegistry)
        {
            containerRegistry.RegisterForNavigation<AsCalibrationBlockFirst>();
            containerRegistry.RegisterForNavigation<AsCalibrationBlockSecond>();
        }
    }
}
