using Norvilia.Models;
using Prism.Commands;
using Prism.Mvvm;
using Prism.Regions;
using Reactive.Bindings;
using Reactive.Bindings.Extensions;
using System;
using System.Reactive.Disposables;

namespace Norvilia.ViewModels
{
    /// <summary>
    /// 選択ファイル情報画面用ビューモデルクラス
    /// </summary>
    [RegionMemberLifetime(KeepAlive = false)]
    public class AsImportBlockFirstViewModel : BindableBase, IDisposable
    {
        // インポートブロックナビゲーション用のインスタンス
        private readonly IRegionManager _regionManager;

        // メイン画面ツリーオブジェクト生成
        private readonly MainPageTreeModel _treeModel;

        // メイン画面タイトルバーオブジェクト生成用
        private readonly MainPageTitlebarModel _titlebarModel;

        // The second page's rows, filled from the chosen file
        private readonly ImportListSecondModel _importListSecondModel;

        /// <summary>
        /// ツリー表示フラグプロパティ
        /// </summary>
        public ReactiveProperty<bool> IsVisibleTree { get; set; }

        /// <summary>
        /// 「項目の選択」アイテム有効化フラグプロパティ
        /// </summary>
        public ReactiveProperty<bool> IsEnabledItemOptions { get; set; }

        /// <summary>
        /// Loadedイベントをバインディングするためのプロパティ
        /// </summary>
        public ReactiveCommand Loaded { get; }

        /// <summary>
        /// 選択ボタンコマンドプロパティ
        /// </summary>
        public ReactiveCommand ChooseClick { get; }

        /// <summary>
        /// 次へボタンコマンドプロパティ
        /// </summary>
        public ReactiveCommand NextClick { get; }

        /// <summary>
        /// インポートするファイルのパスを保持するプロパティ
        /// </summary>
        public ReactivePropertySlim<string> ImportFilePath { get; }

        /// <summary>
        /// 「次へ」ボタンの有効化フラグプロパティ
        /// </summary>
        public ReactivePropertySlim<bool> NextButtonIsEnabled { get; }

        /// <summary>
        /// iDisposable型オブジェクトコントナー
        /// </summary>
        private readonly CompositeDisposable _disposables = new CompositeDisposable();

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public AsImportBlockFirstViewModel(IRegionManager rm, MainPageTreeModel treeModel, MainPageTitlebarModel titlebarModel, ImportListSecondModel importListSecondModel)
        {
            _importListSecondModel = importListSecondModel;

            // 「メイン画面中央ペインビュー」をインスタンスのメンバ変数にセットする
            _treeModel = treeModel;

            // 「メイン画面タイトルバー」をインスタンスのメンバ変数にセットする
            _titlebarModel = titlebarModel;

            // 画面の初期化処理
            Loaded = new ReactiveCommand().AddTo(_disposables);
            // These properties are created only on Loaded, so they are null until the view has
            // loaded; bindings see no value before then.
            Loaded.Subscribe(() =>
            {
                // ツリー表示フラグプロパティ初期化
                this.IsVisibleTree = _treeModel.IsVisibleTree.ToReactivePropertyAsSynchronized(isVisible => isVisible.Value).AddTo(_disposables);

                // 初期のツリー表示フラグをfalseに設定する
                IsVisibleTree.Value = false;

                // 「項目の選択」有効化フラグプロパティ
                this.IsEnabledItemOptions = _titlebarModel.IsEnabledItemOptions.ToReactivePropertyAsSynchronized(isEnabled => isEnabled.Value).AddTo(_disposables);

                // 初期の表示フラグをtrueに設定する
                IsEnabledItemOptions.Value = true;
            });

            // 選択ボタン
            ChooseClick = new ReactiveCommand().AddTo(_disposables);
            // The command has no can-execute condition, so the file dialog can be opened
            // repeatedly; each OK overwrites the path.
            ChooseClick.Subscribe(() =>
            {
                // ファイル選択ダイアログ表示
                ShowFileDialog();
            });

            // インポートファイルのパス
            ImportFilePath = new ReactivePropertySlim<string>("").AddTo(_disposables);

            // ボタンの有効化フラグ
            NextButtonIsEnabled = new ReactivePropertySlim<bool>(false).AddTo(_disposables);

            // IRegionManager
            _regionManager = rm;

            // 次へボタンをクリックしたときの処理
            NextClick = new ReactiveCommand().AddTo(_disposables);
            // Navigation goes to the region named "TabBlock" with the view name
            // "AsImportBlockSecond"; both strings must match the registrations exactly or
            // navigation does nothing. A file that is not a config is refused with a message and
            // the page stays.
            NextClick.Subscribe(() =>
            {
                if (!_importListSecondModel.ReadImportFile(ImportFilePath.Value)) return;
                // 次のビューへナビゲートする
                _regionManager.RequestNavigate("TabBlock", "AsImportBlockSecond");
            });
        }

        /// <summary>
        /// IDisposableのDisposeメソッド
        /// </summary>
        void IDisposable.Dispose()
        {
            // Disposing the container also ends the synchronized properties created on Loaded,
            // since they were added to it.
            _disposables.Dispose();
        }

        // --------------------------------------------------

        /// <summary>
        /// ファイル選択ダイアログを開く
        /// </summary>
        private void ShowFileDialog()
        {
            // The dialog is not disposed after use; Cancel leaves the path and the next button's
            // state unchanged.
            System.Windows.Forms.OpenFileDialog ofdSampleFile = new System.Windows.Forms.OpenFileDialog();

            //System.Windows.Forms.OpenFileDialogクラスのインスタンスを作成
            if (ofdSampleFile.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                // Once a file is chosen, the next button stays enabled; nothing here disables it
                // again.
                ImportFilePath.Value = ofdSampleFile.FileName;

                // 「次へ」ボタンを有効化
                NextButtonIsEnabled.Value = true;
            }
        }
    }
}
