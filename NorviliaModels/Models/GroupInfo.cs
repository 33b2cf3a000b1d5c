/*
 * One node of the group tree: reactive properties for its name, its indices into the config tree,
 * its parent, and its selected and expanded state, plus a child collection. Callers fill the node
 * through the constructor callback, which runs after the defaults are in place.
 */
using System;
using Reactive.Bindings;
using System.Reactive.Disposables;
using Reactive.Bindings.Extensions;

namespace Norvilia.Models
{
    public class GroupInfo : IDisposable
    {
        #region プロパティ
        public ReactiveProperty<string> Name { get; set; } = new ReactiveProperty<string>("", ReactivePropertyMode.DistinctUntilChanged | ReactivePropertyMode.RaiseLatestValueOnSubscribe); //!< 名称
        /// <summary>
        /// Each index starts at -1 until the constructor callback sets it; GroupGenTreeModel sets
        /// unused lower levels to null.
        /// </summary>
        public ReactiveProperty<int?> IndexOne { get; set; } = new ReactiveProperty<int?>(-1, ReactivePropertyMode.DistinctUntilChanged | ReactivePropertyMode.RaiseLatestValueOnSubscribe);  //!< 格納場所添字（１段）
        public ReactiveProperty<int?> IndexTwo { get; set; } = new ReactiveProperty<int?>(-1, ReactivePropertyMode.DistinctUntilChanged | ReactivePropertyMode.RaiseLatestValueOnSubscribe);  //!< 格納場所添字（２段）
        public ReactiveProperty<int?> IndexThree { get; set; } = new ReactiveProperty<int?>(-1, ReactivePropertyMode.DistinctUntilChanged | ReactivePropertyMode.RaiseLatestValueOnSubscribe);  //!< 格納場所添字（３段）
        /// <summary>
        /// Null when the node has no children; it is a plain property, so replacing it raises no
        /// notification.
        /// </summary>
        public ReactiveCollection<GroupInfo> Child { get; set; } //!< 子要素
        public ReactiveProperty<GroupInfo> Parent { get; set; } = new ReactiveProperty<GroupInfo>(); //!< 親要素
        /// <summary>
        /// This initial instance is replaced in the constructor.
        /// </summary>
        public ReactiveProperty<bool> IsSelected { get; set; } = new ReactiveProperty<bool>(false, ReactivePropertyMode.DistinctUntilChanged | ReactivePropertyMode.RaiseLatestValueOnSubscribe); //!< カレント
        public ReactiveProperty<bool> IsExpanded { get; set; } = new ReactiveProperty<bool>(false, ReactivePropertyMode.DistinctUntilChanged | ReactivePropertyMode.RaiseLatestValueOnSubscribe); //!< 開閉状態
        #endregion


        #region メンバ変数
        /// <summary>
        /// Holds only the IsSelected and IsExpanded instances created in the constructor; the other
        /// properties are not registered here.
        /// </summary>
        private readonly CompositeDisposable _disposables = new CompositeDisposable();  //!< 登録解放用インスタンス
        #endregion


        #region コンストラクタ
        public GroupInfo(Action<GroupInfo> callback)
        {
            IsSelected = new ReactiveProperty<bool>(false, ReactivePropertyMode.DistinctUntilChanged | ReactivePropertyMode.RaiseLatestValueOnSubscribe).AddTo(_disposables);
            // New nodes start expanded, which overrides the false from the property initializer.
            IsExpanded = new ReactiveProperty<bool>(true, ReactivePropertyMode.DistinctUntilChanged | ReactivePropertyMode.RaiseLatestValueOnSubscribe).AddTo(_disposables);


            // Runs last, so the callback sees the replaced IsSelected and IsExpanded and can still
            // set any property.
            callback(this);
        }
        #endregion


        #region 公開メンバ関数
        /// <summary>
        /// Explicit implementation, so callers must cast to IDisposable to dispose a node.
        /// </summary>
        void IDisposable.Dispose()
        {
            _disposables.Dispose();
        }
        #endregion
    }
}
