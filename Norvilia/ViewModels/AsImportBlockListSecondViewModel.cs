/*
 * Backs the page that lists the rows of the chosen import file. It takes its row collection from
 * the shared ImportListSecondModel and keeps a three-state select-all value in step with each
 * row's IsSelected, in both directions. The dialog flag, type, URL and Next-button flag get their
 * two-way links to shared models only when the Loaded command runs. Until then, the commands that
 * touch them check for null and do nothing. Everything added to _disposables ends when the view
 * model is disposed.
 */
using Norvilia.Models;
using Prism.Commands;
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
    /// 選択ファイル情報画面用ビューモデルクラス
    /// </summary>
    [RegionMemberLifetime(KeepAlive = false)]
    public class AsImportBlockListSecondViewModel : BindableBase, IDisposable
    {
        // インポートリスト後方ページ用のモデルクラス
        private readonly ImportListSecondModel _importListSecondModel;

        // 「詳細情報」ダイヤログ表示フラグ用モデルクラス
        private readonly MainPageDialogModel _dialogModel;

        // 「インポート」の「次へ」ボタン用モデルクラス
        private readonly ImportButtonSecondEnableModel _importButtonSecondEnableModel;

        // インポートリスト後方ページ上の「リスト情報(DataGridのデータソースとなる)」プロパティ
        public ReactiveCollection<ImportListSecondInfo> ImportListSecondData { get; set; }

        /// <summary>
        /// 関連情報のWEBページを閲覧するためのダイアログ表示フラグプロパティ
        /// </summary>
        public ReactiveProperty<bool> IsVisibleDialog { get; set; }

        /// <summary>
        /// 関連情報用ダイヤログに渡す文字列を保持するプロパティ
        /// </summary>
        public ReactiveProperty<string> Type { get; set; }

        /// <summary>
        /// 関連情報用ダイヤログに渡すファイル情報を保持するプロパティ
        /// </summary>
        public ReactiveProperty<string> WebUrl { get; set; }

        /// <summary>
        /// 「全選択」のEnable : null, OFF : false, ON : trueプロパティ
        /// </summary>
        public ReactiveProperty<bool?> IsAllSelected { get; private set; }

        /// <summary>
        /// 「インポートブロック」画面表示用初期処理Loadedイベントをバインディングするためのプロパティ
        /// </summary>
        public ReactiveCommand Loaded { get; private set; }

        /// <summary>
        /// 「選択(行)」のすべてが未選択時(trueを返す)の「次へ」ボタン制御用コマンドプロパティ
        /// </summary>
        public ReactiveCommand AllSelectedIsFalse { get; private set; }

        /// <summary>
        /// 「選択(行)」のいずれかが選択時(falseを返す)の「次へ」ボタン制御用コマンドプロパティ
        /// </summary>
        public ReactiveCommand AllSelectedIsNotFalse { get; private set; }

        /// <summary>
        /// 「次へ」ボタンの有効化フラグプロパティ(通常はfalseで、DataGridで選択行をすると、trueになり、クリック可能)
        /// </summary>
        public ReactiveProperty<bool> IsEnableImportButtonSecond { get; set; }

        /// <summary>
        /// iDisposable型オブジェクトコントナー
        /// </summary>
        private readonly CompositeDisposable _disposables = new CompositeDisposable();

        /// <summary>
        /// 「関連情報のWEBページを閲覧するためのダイアログ」を表示するためのコマンドプロパティ
        /// </summary>
        private DelegateCommand<object> _showDialog;
        /// <summary>
        /// Command that opens the related-information dialog; it takes the URL as its parameter and
        /// can always execute.
        /// </summary>
        public DelegateCommand<object> ShowDialog
        {
            get
            {
                // Created on first read and reused after that, so every binding shares one
                // instance.
                return _showDialog ?? (_showDialog = new DelegateCommand<object>(ExecuteShowDialog, CanExecuteShowDialog));
            }
        }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public AsImportBlockListSecondViewModel(ImportListSecondModel importListSecondModel, MainPageDialogModel dialogModel, ImportButtonSecondEnableModel importButtonSecondEnableModel)
        {
            // 「リスト情報(DataGridのデータソース)」インポートオブジェクト生成
            _importListSecondModel = importListSecondModel;

            // インポートリスト後方ページ生成メソッド
            ConstructImportListSecondModel();

            // 「詳細情報」ダイヤログ表示フラグ用オブジェクト生成
            _dialogModel = dialogModel;

            // 「次へ」ボタン用オブジェクト生成
            _importButtonSecondEnableModel = importButtonSecondEnableModel;

            // 「インポートブロックセカンド」画面制御生成メソッド
            ConstructImportButtonSecondEnableModel();

            // 「インポートブロック」画面初期化イベントLoadedイベント処理メソッド
            LoadedProc();
        }

        /// <summary>
        /// IDisposableのDisposeメソッド
        /// </summary>
        void IDisposable.Dispose()
        {
            // Disposes the commands and the synchronized properties made in Loaded, which also
            // ends their two-way links to the shared models.
            _disposables.Dispose();
        }

        // --------------------------------------------------
        // ↓↓↓　後方ページ用「リスト情報(DataGridのデータソース)」処理メソッド
        // --------------------------------------------------

        /// <summary>
        /// インポートリスト後方ページ生成メソッド
        /// </summary>
        private void ConstructImportListSecondModel()
        {
            // リスト情報(DataGridのデータソース)ModelからListを配分する
            ImportListSecondData = _importListSecondModel.ImportListSecondData();

            // 1行単位のIsSelected制御メソッド
            ConstructIsSelected();
        }

        // --------------------------------------------------

        /// <summary>
        /// 1行単位のIsSelected制御メソッド
        /// </summary>
        private void ConstructIsSelected()
        {
            // 「ImportListSecondModel : IsSelected」が更新されたとき、「IsAllSelected」に「Null or false or true」を返す。
            this.IsAllSelected =
                ImportListSecondData.ObserveElementObservableProperty(x => x.IsSelected)
                    .Select(x => IsSelected_OneToAll())
                    .ToReactiveProperty();

            // 「IsAllSelected」の値が更新されたとき「IsSelected_AllToOne()メソッドへ渡す。
            this.IsAllSelected.Subscribe(x => IsSelected_AllToOne(x));
        }

        // --------------------------------------------------

        /// <summary>
        /// 「IsSelected_OneToAll()」の処理
        /// </summary>
        private bool? IsSelected_OneToAll()
        {
            // All returns true on an empty sequence, so an empty list yields true here and the
            // second test is never reached.
            if (ImportListSecondData.All(y => y.IsSelected.Value) == true)
            {
                //すべてチェックをつけると「全てチェック」
                // IsAllSelected = IsSelected = true
                return true;
            }
            else if (ImportListSecondData.All(y => !y.IsSelected.Value))
            {
                //一つもチェックをつけていないとき「全てチェック外し」
                // IsAllSelected = IsSelected = false
                return false;
            }
            // With mixed selection, such as rows [true, false, true], neither All holds and the
            // result is null. IsSelected_AllToOne ignores null, and LoadedProc treats it as
            // enabling Next.
            return null;
        }

        // --------------------------------------------

        /// <summary>
        /// 「IsSelected_AllToOne()」の処理
        /// </summary>
        private void IsSelected_AllToOne(bool? isAllSelected)
        {
            // A true or false choice is pushed to every row of a ToList snapshot. Each row change
            // recomputes IsSelected_OneToAll. With three unselected rows and true chosen, the
            // value turns null after the first row, which this method ignores, and turns true
            // after the last row. The loop therefore finishes and the rows end up all selected.
            // Null leaves every row as it is.
            if (isAllSelected == true)
            {
                // すべてがtrueだったら
                ImportListSecondData.ToList().ForEach(r => r.IsSelected.Value = true);
            }
            else if (isAllSelected == false)
            {
                // すべてがfalseだったら
                ImportListSecondData.ToList().ForEach(r => r.IsSelected.Value = false);
            }
        }

        // --------------------------------------------------
        // ↓↓↓　「関連情報のWEBページを閲覧するためのダイアログ」表示メソッドと「次へ」ボタン有効化喪の見メソッド
        // --------------------------------------------------

        /// <summary>
        /// 「DialogView」の「Arrested」Eventのトリガーの中の「フラグ」を変えるメソッド
        /// </summary>
        private void ExecuteShowDialog(object parameter)
        {
            // These properties are created only when Loaded runs, so before then the command
            // changes nothing. Once linked, setting the flag also sets it on the shared dialog
            // model.
            if (this.IsVisibleDialog != null)
            {
                // ダイヤログ表示フラグにtrueをセットする
                this.IsVisibleDialog.Value = true;
            }

            // The fixed string "browser" goes through the two-way link to _dialogModel.Type.
            if (this.Type != null)
            {
                // 関連情報用ダイヤログに渡す文字列を保持するプロパティに"browser"文字列セットする
                this.Type.Value = "browser";
            }

            // A parameter that is not a string becomes null here, so the dialog model receives a
            // null URL.
            if (this.WebUrl != null)
            {
                // 関連情報用ダイヤログに渡すファイル情報をプロパティにセットする
                this.WebUrl.Value = parameter as string;
            }
        }

        // --------------------------------------------

        /// <summary>
        /// ボタン有効化するか無効にするかメソッド
        /// </summary>
        private bool CanExecuteShowDialog(object parameter)
        {
            // Always true, so the command never disables its control.
            return true;
        }

        // --------------------------------------------

        /// <summary>
        /// 「次へ」ボタン無効時・有効時メソッド
        /// </summary>
        private void ConstructImportButtonSecondEnableModel()
        {
            // 「次へ」ボタン無効化disposablesコンテナへ入れる
            AllSelectedIsFalse = new ReactiveCommand().AddTo(_disposables);
            // Disables Next; the value is written through to
            // _importButtonSecondEnableModel.IsEnableButton, so anything watching that shared
            // model sees the change.
            AllSelectedIsFalse.Subscribe(() =>
            {
                // Null until Loaded has run, in which case the command does nothing.
                if(IsEnableImportButtonSecond != null)
                {
                    // 画面の「次へ」ボタンをfalseで無効にする。
                    IsEnableImportButtonSecond.Value = false;
                }
            });

            // 「次へ」ボタン有効化disposablesコンテナへ入れる
            AllSelectedIsNotFalse = new ReactiveCommand().AddTo(_disposables);
            // The counterpart that enables Next, again writing through to the shared model.
            AllSelectedIsNotFalse.Subscribe(() =>
            {
                // Same guard as above: before Loaded, the button state is left alone.
                if (IsEnableImportButtonSecond != null)
                {
                    // 画面の「次へ」ボタンをtrueで有効化にする。
                    IsEnableImportButtonSecond.Value = true;
                }
            });
        }

        // --------------------------------------------

        /// <summary>
        /// 「インポートブロック」画面初期化イベントLoadedイベント処理メソッド
        /// </summary>
        private void LoadedProc()
        {
            // 「インポートブロック」エレメントループ
            Loaded = new ReactiveCommand().AddTo(_disposables);
            // Each run creates fresh synchronized properties, adds them to _disposables and resets
            // the shared dialog model to hidden with an empty type and URL. The Next button is
            // then set from IsAllSelected. True (all rows) or null (mixed) enables it, and only
            // false (no row selected) disables it. An empty list counts as true and so enables it.
            // Because the Next flag is synchronized, this initial value also replaces whatever the
            // shared model held.
            Loaded.Subscribe(() =>
            {
                // ダイヤログ表示フラグプロパティ初期化
                this.IsVisibleDialog = _dialogModel.IsVisibleDialog.ToReactivePropertyAsSynchronized(isVisible => isVisible.Value).AddTo(_disposables);

                // falseに設定する
                IsVisibleDialog.Value = false;

                // 関連情報用ダイヤログに渡す文字列を保持するプロパティ初期化
                this.Type = _dialogModel.Type.ToReactivePropertyAsSynchronized(type => type.Value).AddTo(_disposables);

                // 文字列初期化
                Type.Value = "";

                // 関連情報用ダイヤログに渡すファイル情報を保持するプロパティ
                this.WebUrl = _dialogModel.WebUrl.ToReactivePropertyAsSynchronized(webUrl => webUrl.Value).AddTo(_disposables);

                // 文字列初期化
                WebUrl.Value = "";

                // 「インポート」画面の「次へ」Enableプロパティ初期化制御
                this.IsEnableImportButtonSecond = _importButtonSecondEnableModel.IsEnableButton.ToReactivePropertyAsSynchronized(isEnable => isEnable.Value).AddTo(_disposables);

                // 「次へ」ボタンの有効無効の切り替え制御
                // 「いずれかの行選択」のとき
                if (IsAllSelected.Value != false)
                {
                    // trueにする
                    IsEnableImportButtonSecond.Value = true;
                }
                else
                {
                    // falseにする
                    IsEnableImportButtonSecond.Value = false;
                }
            });
        }
    }
}
