using Prism.Ioc;
using Prism.Modularity;

using Norvilia.ViewModels;
using Norvilia.Views;

namespace Norvilia {
    /// <summary>
    /// Registers the monitor view for navigation; the view model is resolved with its model
    /// dependencies supplied from elsewhere.
    /// </summary>
    public class AsMonitorBlockModule : IModule {
        // モジュール初期化
        public void OnInitialized(IContainerProvider containerProvider) {
            // モジュールローダで初期読み込みの場合のみ動作する
        }

        // プレゼンテーション中にDI登録
        public void RegisterTypes(IContainerRegistry containerRegistry) {
            containerRegistry.RegisterForNavigation<AsMonitorBlock>();
        }
    }
}
