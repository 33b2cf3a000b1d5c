/*
 * Holds four observable flags for switching the settings screen between its name, audio, network
 * and system areas. The flags are independent, and this class does not clear the others when one
 * becomes true. All four are registered in _disposables and released together by the explicit
 * IDisposable.Dispose.
 */
using System;
using System.Reactive.Disposables;
using Reactive.Bindings;
using Reactive.Bindings.Extensions;

namespace Norvilia.Models
{
    /// <summary>
    /// [モデル]設定画面の表示遷移
    /// </summary>
    public class SettingChangePageEnableModel : IDisposable
    {
        #region プロパティ

        /// <summary>
        /// [プロパティ]名前画面への表示遷移
        /// </summary>
        public ReactiveProperty<bool> IsChangeToNameArea { get; set; }

        /// <summary>
        /// [プロパティ]語り・異常音画面への表示遷移
        /// </summary>
        public ReactiveProperty<bool> IsChangeToAudioArea { get; set; }
        
        /// <summary>
        /// [プロパティ]ネットワーク設定画面への表示遷移
        /// </summary>
        public ReactiveProperty<bool> IsChangeToNetworkArea { get; set; }
        
        /// <summary>
        /// [プロパティ]システム設定画面への表示遷移
        /// </summary>
        public ReactiveProperty<bool> IsChangeToSystemArea { get; set; }
        
        #endregion
        #region コンストラクタ

        /// <summary>
        /// [コンストラクタ]
        /// </summary>
        public SettingChangePageEnableModel()
        {
            // All four flags start false, so no area switch is requested at construction.
            IsChangeToNameArea = new ReactiveProperty<bool>().AddTo(_disposables);
            IsChangeToAudioArea = new ReactiveProperty<bool>().AddTo(_disposables);
            IsChangeToNetworkArea = new ReactiveProperty<bool>().AddTo(_disposables);
            // A flag already true raises no notification when set true again, so requesting the
            // same area twice needs a false in between.
            IsChangeToSystemArea = new ReactiveProperty<bool>().AddTo(_disposables);
        }

        #endregion

        #region 非UIロジック

        /// <summary>
        /// [非UIロジック]
        /// </summary>
        private readonly CompositeDisposable _disposables = new CompositeDisposable();

        #endregion

        #region 実装 IDisposable

        /// <summary>
        /// [実装 IDisposable]
        /// </summary>
        void IDisposable.Dispose() => _disposables.Dispose();

        #endregion
    }
}
