/*
 * Backs the lot list page. It shows rows from SearchListFirstModel and keeps a tri-state
 * select-all checkbox consistent with each row's IsSelected, in both directions. Row changes
 * recompute IsAllSelected, and a true or false written to IsAllSelected is pushed to every row. On
 * Loaded, and through the two select-all commands, it writes the Next-button flag that is two-way
 * synchronized with SearchButtonFirstEnableModel. The instance registers with
 * CommonLayerZeroDetachModel, whose entry disposes it and clears its properties.
 */
using Norvilia.Models;
using Prism.Mvvm;
using Prism.Regions;
using Reactive.Bindings;
using Reactive.Bindings.Extensions;
using System;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;

namespace Norvilia.ViewModels
{
    /// <summary>
    /// AS_SEARCH_BLOCK_LIST_FIRST_VIEWのViewModelです。
    /// </summary>
    [RegionMemberLifetime(KeepAlive = false)]
    public class AsSearchBlockListFirstViewModel : BindableBase, IDisposable
    {
        /// <summary>
        /// AsSearchBlockListFirstDataテーブルからデータを取得するモデル
        /// </summary>
        private readonly SearchListFirstModel _searchListFirstModel;
        /// <summary>
        /// DBロット検索ボタン制御モデル
        /// </summary>
        private readonly SearchButtonFirstEnableModel _searchButtonFirstEnableModel;
        /// <summary>
        /// 解体モデル
        /// </summary>
        private readonly CommonLayerZeroDetachModel _commonDetachModel;

        #region プロパティ

        //ロット一覧表示
        /// <summary>
        /// AsSearchBlockListFirstData
        /// </summary>
        public ReactiveCollection<SearchListFirstInfo> SearchListFirstData { get; set; }

        /// <summary>
        /// チェックボックスの状態を表すリアクティブプロパティです。
        /// </summary>
        public ReactiveProperty<bool?> IsAllSelected { get; set; }


        //Loadedイベント
        /// <summary>
        /// Viewがロードされたときに呼ばれるリアクティブコマンドです。
        /// </summary>
        public ReactiveCommand Loaded { get; set; }

        //すべて選択がfalseの場合の処理
        /// <summary>
        /// すべて選択がfalseのときに呼ばれるリアクティブコマンドです。
        /// </summary>
        public ReactiveCommand AllSelectedIsFalse { get; set; }

        //すべて選択がnullもしくはtrueの場合の処理
        /// <summary>
        /// すべて選択がfalseでないときに呼ばれるリアクティブコマンドです。
        /// </summary>
        public ReactiveCommand AllSelectedIsNotFalse { get; set; }

        // 次へボタンの制御
        /// <summary>
        /// ロット検索への遷移ボタンの押下可不可
        /// ボタンの押下可不可を有効にするリアクティブプロパティです。
        /// </summary>
        public ReactiveProperty<bool> IsEnableSearchButtonFirst { get; set; }

        /// <summary>
        /// 解放される寿命のあるモデルなどを入れておく入れ物
        /// </summary>
        private readonly CompositeDisposable _disposables = new CompositeDisposable();
        #endregion

        #region コンストラクター
        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="searchListFirstModel">AsSearchListFirstModelテーブルから取ってくるモデル</param>
        /// <param name="searchButtonFirstEnableModel">ButtonFirstEnableModel</param>
        /// <param name="commonDetachModel">解体する</param>
        public AsSearchBlockListFirstViewModel(
            SearchListFirstModel searchListFirstModel,
            SearchButtonFirstEnableModel searchButtonFirstEnableModel,
            CommonLayerZeroDetachModel commonDetachModel
            )
        {
            // Runs a full collection, waits for pending finalizers, then collects again. The
            // second pass reclaims objects whose finalizers have just run.
            GC.Collect();
            GC.WaitForPendingFinalizers();
            GC.Collect();

            _searchListFirstModel = searchListFirstModel;
            // IsAllSelected is created here. The Loaded handler built next reads
            // IsAllSelected.Value, so this property must exist before Loaded fires.
            ConstructSearchListFirstModel();

            _searchButtonFirstEnableModel = searchButtonFirstEnableModel;
            ConstructSearchButtonFirstEnableModel();

            _commonDetachModel = commonDetachModel;
            // Registers the instance so that SearchBlockListFirstDetachModelInfo can dispose it
            // and clear its properties.
            _commonDetachModel.DetachList.Add(new SearchBlockListFirstDetachModelInfo { Target = this });
        }
        #endregion

        /// <summary>
        /// DetachProc casts to IDisposable to call this. It ends the select-all subscriptions and
        /// the link to SearchButtonFirstEnableModel.
        /// </summary>
        void IDisposable.Dispose()
        {
            _disposables.Dispose();
        }

        #region メソッド

        /// <summary>
        /// SearchListFirstModelを利用して構成するメソッドです。
        /// </summary>
        void ConstructSearchListFirstModel()
        {
            // SeaerchListFirstModelからデータを取ってくる
            SearchListFirstData = _searchListFirstModel.SearchListFirstData();
            // 全チェックボックスの初期化
            ConstructIsSelected();
        }
        /// <summary>
        /// 全チェックボックスの初期化
        /// </summary>
        void ConstructIsSelected()
        {
            // ロット検索ページのチェックボックス機能
            IsAllSelected = SearchListFirstData
                            .ObserveElementObservableProperty(x => x.IsSelected)
                            .Select(x => IsSelected_OneToAll())
                            .ToReactiveProperty(mode: ReactivePropertyMode.Default)
                            .AddTo(_disposables);
            // Rows feed IsAllSelected through ObserveElementObservableProperty, and this
            // subscription feeds it back to the rows; Default mode drops repeated values, which
            // ends the loop. Example: with three unchecked rows, setting the header true sets row
            // 1, the header recomputes to null and IsSelected_AllToOne ignores null. Row 2 keeps
            // it null, so nothing is raised. Row 3 makes it true, which sets all rows true again,
            // and the header stays true.
            IsAllSelected.Subscribe(x => IsSelected_AllToOne(x)).AddTo(_disposables);
        }

        /// <summary>
        /// すべて選択チェックボックスが押された時の動き
        /// ・すべて選択にチェックがある場合：全チェックが入る <- チェックがないとき
        /// ・すべて選択にチェックがない場合：全チェックが戻る <- チェックがあるとき
        /// </summary>
        /// <param name="isAllSelected">すべて選択の状態</param>
        void IsSelected_AllToOne(bool? isAllSelected)
        {
            if (isAllSelected is true)
            {
                // Iterates a list copied by ToList. A null value, meaning a mixed state, changes
                // no row.
                SearchListFirstData.ToList().ForEach(r => r.IsSelected.Value = true);
            }
            else if (isAllSelected is false)
            {
                SearchListFirstData.ToList().ForEach(r => r.IsSelected.Value = false);
            }
        }
        /// <summary>
        /// すべて選択チェックボックスの状態の処理
        /// 全部チェックが入ったら、すべて選択にチェックを入れる
        /// 全部外したら、すべて選択チェックを外す
        /// それ以外は未確定にする
        /// </summary>
        bool? IsSelected_OneToAll()
        {
            // An empty list returns true here, because All is true when there are no elements.
            // This check comes before the all-false case, so rows [true, true] give true, and rows
            // [true, false] fall through to null.
            if (SearchListFirstData.All(y => y.IsSelected.Value)) return true;
            if (SearchListFirstData.All(y => y.IsSelected.Value is false)) return false;

            return null;
        }

        /// <summary>
        /// 次へボタンの制御
        /// </summary>
        void ConstructSearchButtonFirstEnableModel()
        {
            // Viewのloadedイベントの作成
            Loaded = new ReactiveCommand()
                        .AddTo(_disposables);
            Loaded.Subscribe(() =>
            {
                // IsEnableSearchButtonFirstのボタンの制御
                // 起動と同時にボタンを有効または無効にします
                IsEnableSearchButtonFirst = _searchButtonFirstEnableModel.IsEnableButton
                                            .ToReactivePropertyAsSynchronized(
                                                isEnable => isEnable.Value,
                                                ReactivePropertyMode.RaiseLatestValueOnSubscribe)
                                            .AddTo(_disposables);
                // False means no row is selected and disables Next. True or null means at least
                // one row is selected, or the list is empty, and enables Next. The write goes
                // through to the shared model.
                if (IsAllSelected.Value is false) IsEnableSearchButtonFirst.Value = false;
                else IsEnableSearchButtonFirst.Value = true;
            });
            // AsSearchBlockListFirstViewModelが持つIsEnableSearchFirstを
            // false: ロット検索ボタン押下不可に遷移
            // これはプロパティのbool状態を変化させたい場合に用いる。
            AllSelectedIsFalse = new ReactiveCommand()
                                    .AddTo(_disposables);
            AllSelectedIsFalse.Subscribe(() =>
            {
                // The null check covers the command being executed before Loaded has created the
                // property, or after DetachProc has cleared it.
                if (IsEnableSearchButtonFirst is not null) IsEnableSearchButtonFirst.Value = false;
            });
            // プロパティのbool状態が継続して使用したい場合は、ブーレアン値を直接いじるかたち
            AllSelectedIsNotFalse = new ReactiveCommand()
                                       .AddTo(_disposables);
            AllSelectedIsNotFalse.Subscribe(() =>
            {
                // Works like AllSelectedIsFalse but writes true. Both commands set the flag
                // directly instead of deriving it from IsAllSelected.
                if (IsEnableSearchButtonFirst is not null) IsEnableSearchButtonFirst.Value = true;
            });
        }

        #endregion
    }

    #region CommonDetachModelInfo
    /// <summary>
    /// Detach entry for the list page. It disposes the target first, so the subscriptions and
    /// synchronized links stop, then nulls the reactive properties and commands.
    /// SearchListFirstData is left unchanged.
    /// </summary>
    public class SearchBlockListFirstDetachModelInfo : CommonDetachModelInfo
    {
        public override void DetachProc(object target)
        {
            AsSearchBlockListFirstViewModel lthis = (AsSearchBlockListFirstViewModel)target;
            ((IDisposable)lthis).Dispose();
            lthis.IsAllSelected = default;
            lthis.IsEnableSearchButtonFirst = default;
            lthis.Loaded = default;
            lthis.AllSelectedIsFalse = default;
            lthis.AllSelectedIsNotFalse = default;
        }
    }
    #endregion
}
