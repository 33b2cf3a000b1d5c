/*
 * Registers the four AsSearchBlock views with the Prism container for region navigation, so that
 * view models can request them by name. AsSearchBlockFirstViewModel does this with
 * "AsSearchBlockLaunch" and "AsSearchBlockSecond" in the "TabBlock" region. Nothing runs after the
 * module is initialized.
 */
using Norvilia.Views;
using Norvilia.Models;
using Norvilia.ViewModels;
using Prism.Ioc;
using Prism.Modularity;
using Prism.Mvvm;
using Prism.Regions;
using System.Windows;

namespace Norvilia
{
    /// <summary>
    /// AsSearchBlock 機能ドメインモジュールクラス
    /// </summary>
    public class AsSearchBlockModule : IModule
    {
        /// <summary>
        /// モジュール初期化完了時処理
        /// </summary>
        /// <param name="containerProvider">コンテナープロバイダ</param>
        public void OnInitialized(IContainerProvider containerProvider)
        {
        }

        /// <summary>
        /// ドメイン型初期化処理
        /// </summary>
        /// <param name="containerRegistry">コンテナーレジストリ</param>
        public void RegisterTypes(IContainerRegistry containerRegistry)
        {
            // RegisterForNavigation with no name argument uses the type name as the navigation
            // key.
            containerRegistry.RegisterForNavigation<AsSearchBlockLaunch>();
            containerRegistry.RegisterForNavigation<AsSearchBlockFirst>();
            containerRegistry.RegisterForNavigation<AsSearchBlockSecond>();
            containerRegistry.RegisterForNavigation<AsSearchBlockThird>();
        }
    }
}
