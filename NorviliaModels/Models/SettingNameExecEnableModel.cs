/*
 * Holds three observable flags for the name settings screen: a save click has happened, tree
 * correction has finished, and tree generation has finished. All start false, and the explicit
 * IDisposable.Dispose releases them together.
 */
using System;
using System.Reactive.Disposables;
using Reactive.Bindings;
using Reactive.Bindings.Extensions;

namespace Norvilia.Models
{
    /// <summary>
    /// [モデル]名前画面の実行処理
    /// </summary>
    public class SettingNameExecEnableModel : IDisposable
    {
        #region プロパティ

        /// <summary>
        /// [プロパティ]保存ボタンを押下後
        /// </summary>
        public ReactiveProperty<bool> IsAfterSaveClick { get; set; }

        /// <summary>
        /// [プロパティ]ツリー編集完了後
        /// </summary>
        public ReactiveProperty<bool> IsFinishCorrectTree { get; set; }
        /// <summary>
        /// [プロパティ]
        /// </summary>
        public ReactiveProperty<bool> IsFinishGenTree { get; set; }

        #endregion
        
        #region コンストラクタ

        /// <summary>
        /// [コンストラクタ]
        /// </summary>
        public SettingNameExecEnableModel()
        {
            // This class never resets the flag, so a repeated save only notifies listeners after
            // outside code has set it back to false.
            IsAfterSaveClick = new ReactiveProperty<bool>().AddTo(_disposables);
            IsFinishCorrectTree = new ReactiveProperty<bool>().AddTo(_disposables);
            // Independent of IsFinishCorrectTree; nothing in this class orders or links the two
            // completion flags.
            IsFinishGenTree = new ReactiveProperty<bool>().AddTo(_disposables);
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
