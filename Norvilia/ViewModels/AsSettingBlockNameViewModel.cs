/*
 * Drives save and delete for a name-setting block through a chain of stages, each signalled by a
 * flag that is reset to false and later set to true. Save runs the init step and counts the
 * entries that initialized, then shows the processing flag. After short delays it reads the
 * selected group path, runs the CGI set, corrects the group tree, regenerates it and runs the
 * finish step. Only then does it hide the processing flag. Delete removes by path and jumps
 * straight to tree regeneration. The flags are two-way synchronized with model properties, and the
 * selected path is kept in fields between stages.
 */
using Norvilia.Models;
using Norvilia.Services;
using Prism.Mvvm;
using Reactive.Bindings;
using Reactive.Bindings.Extensions;
using System;
using System.Reactive.Disposables;
using System.Reactive.Subjects;
using System.Threading.Tasks;

namespace Norvilia.ViewModels
{
    [Prism.Regions.RegionMemberLifetime(KeepAlive = false)]
    public class AsSettingBlockNameViewModel :
        BindableBase, IDisposable
    {
        public ReactiveCommand Loaded { get; set; }
        public ReactiveCommand DeleteClick { get; set; }
        public ReactiveCommand SaveClick { get; set; }
        /// <summary>
        /// Null until Loaded runs, and DetachProc sets it to null again, which is why every use is
        /// wrapped in a null check.
        /// </summary>
        public ReactiveProperty<bool> IsVisibleProcessing { get; set; }
        /// <summary>
        /// Each Is... flag paired with an On... command marks the end of one stage, and the command
        /// calls the method for the next stage.
        /// </summary>
        public ReactiveProperty<bool> IsFinishExecCgiSet { get; set; }
        public ReactiveCommand OnFinishExecCgiSet { get; set; }
        public ReactiveProperty<bool> IsAfterSaveClick { get; set; }
        public ReactiveProperty<bool> IsFinishCorrectTree { get; set; }
        public ReactiveProperty<bool> IsFinishGenTree { get; set; }
        public ReactiveProperty<bool> IsEnableDeleteButton { get; set; }
        public ReactiveCommand OnAfterSaveClick { get; set; }
        public ReactiveCommand OnFinishCorrectTree { get; set; }
        public ReactiveCommand OnFinishGenTree { get; set; }

        readonly private SettingListNameModel _settingListNameModel = null;
        readonly private SettingNameExecInit _settingNameExecInit = null;
        readonly private SettingNameExecCgiSet _settingNameExecCgiSet = null;
        readonly private SettingNameExecFinish _settingNameExecFinish = null;
        readonly private GroupSelectModel _groupSelectModel = null;
        readonly private GroupGenTreeModel _groupGenTreeModel = null;
        readonly private MainPageTreeModel _mainPageTreeModel = null;
        readonly private MainPageProcessingModel _processingModel = null;
        readonly private SettingNameExecEnableModel _settingNameExecEnableModel = null;
        readonly private SettingNameDelButtonEnableModel _settingNameDelButtonEnableModel = null;
        readonly private SettingNameExecDelete _settingNameExecDelete = null;
        readonly private CompositeDisposable _disposables = new CompositeDisposable();
        /// <summary>
        /// Path parts stored by CgiSet or ClickDelete and read later by ExecGenTree, which takes no
        /// arguments.
        /// </summary>
        string _pathOne = null;
        string _pathTwo = null;
        string _pathThree = null;
        readonly CommonLayerOneDetachModel _commonDetachModel = null;
        //======================================================================
        //----------------------------------------------------------------------
        // Constructor
        //
        public AsSettingBlockNameViewModel(
            SettingListNameModel settingListNameModel,
            SettingNameExecInit settingNameExecInit,
            SettingNameExecCgiSet settingNameExecCgiSet,
            SettingNameExecFinish settingNameExecFinish,
            GroupSelectModel groupSelectModel,
            MainPageProcessingModel processingModel,
            SettingNameExecEnableModel settingNameExecEnableModel,
            GroupGenTreeModel groupGenTreeModel,
            MainPageTreeModel mainPageTreeModel,
            SettingNameDelButtonEnableModel settingNameDelButtonEnableModel,
            SettingNameExecDelete settingNameExecDelete,
            CommonLayerOneDetachModel commonDetachModel)
        {
            _settingListNameModel = settingListNameModel;
            _settingNameExecInit = settingNameExecInit;
            _settingNameExecCgiSet = settingNameExecCgiSet;
            _settingNameExecFinish = settingNameExecFinish;
            _groupSelectModel = groupSelectModel;
            _processingModel = processingModel;
            _settingNameExecEnableModel = settingNameExecEnableModel;
            _groupGenTreeModel = groupGenTreeModel;
            _mainPageTreeModel = mainPageTreeModel;
            _settingNameDelButtonEnableModel = settingNameDelButtonEnableModel;
            _settingNameExecDelete = settingNameExecDelete;

            // ReactiveCommand
            Loaded = (new ReactiveCommand()).AddTo(_disposables);
            // Each run of Loaded creates a new synchronized property and replaces the previous
            // one. Older instances stay in _disposables until Dispose.
            Loaded.Subscribe(() =>
            {
                // メインページのグループ実行中フラグのDisposableリストへの追加
                IsVisibleProcessing =
                    _processingModel.IsVisibleProcessing.ToReactivePropertyAsSynchronized(
                        isVisible => isVisible.Value)
                        .AddTo(_disposables);
            }
            );

            DeleteClick = (new ReactiveCommand()).AddTo(_disposables);
            DeleteClick.Subscribe(() => ClickDelete());

            SaveClick = (new ReactiveCommand()).AddTo(_disposables);
            SaveClick.Subscribe(() => ClickSave());

            //
            // CgiSetの終了
            //
            IsFinishExecCgiSet =
                _settingNameExecCgiSet.IsFinishExecCgiSet.ToReactivePropertyAsSynchronized(
                    isFinish => isFinish.Value)
                    .AddTo(_disposables);
            // Writing through the synchronized property also sets the model's flag, so
            // construction resets that shared model state to false.
            IsFinishExecCgiSet.Value = false;
            // ReactiveCommand
            OnFinishExecCgiSet = (new ReactiveCommand()).AddTo(_disposables);
            // The end of the CGI set leads into ExecCorrectTree through FinishExecCgiSet.
            OnFinishExecCgiSet.Subscribe(() => FinishExecCgiSet());

            //
            // データベースの結果の表示有効化の合図
            //
            IsAfterSaveClick =
                _settingNameExecEnableModel.IsAfterSaveClick.ToReactivePropertyAsSynchronized(
                    isAfter => isAfter.Value)
                    .AddTo(_disposables);
            IsAfterSaveClick.Value = false;
            // ReactiveCommand
            OnAfterSaveClick = (new ReactiveCommand()).AddTo(_disposables);
            OnAfterSaveClick.Subscribe(() => AfterClickSave());

            //
            // GroupGenTreeModel.CorrecTreeメソッドの完了
            //
            IsFinishCorrectTree =
                _settingNameExecEnableModel.IsFinishCorrectTree.ToReactivePropertyAsSynchronized(
                    isFinish => isFinish.Value)
                    .AddTo(_disposables);
            IsFinishCorrectTree.Value = false;
            // ReactiveCommand
            OnFinishCorrectTree = (new ReactiveCommand()).AddTo(_disposables);
            OnFinishCorrectTree.Subscribe(() => FinishCorrectTree());

            //
            // GroupGenTreeModel.GenTreeMainメソッドの完了
            //
            IsFinishGenTree =
                _settingNameExecEnableModel.IsFinishGenTree.ToReactivePropertyAsSynchronized(
                    isFinish => isFinish.Value)
                    .AddTo(_disposables);
            IsFinishGenTree.Value = false;
            // ReactiveCommand
            OnFinishGenTree = (new ReactiveCommand()).AddTo(_disposables);
            OnFinishGenTree.Subscribe(() => FinishGenTree());

            //
            // 削除ボタン表示有効化の合図
            //
            IsEnableDeleteButton =
                _settingNameDelButtonEnableModel.IsEnableButton.ToReactivePropertyAsSynchronized(
                    isEnable => isEnable.Value)
                    .AddTo(_disposables);
            // Only initialized here; no other member of this class sets it true, so any later
            // value comes from the model side.
            IsEnableDeleteButton.Value = false;
            //
            _commonDetachModel = commonDetachModel;
            var detach = new SettingBlockNameDetachModelInfo()
            {
                Target = this
            };
            // Registers this instance in the shared detach list, whose DetachProc nulls every flag
            // and command property.
            _commonDetachModel.DetachList.Add(detach);
        }
        //----------------------------------------------------------------------
        //
        // Desstractor
        //
        void IDisposable.Dispose()
        {
            _disposables.Dispose();
        }

        // 入力会社情報を保存
        private void ClickSave()
        {
            // Runs the init step before counting, so the count reflects whatever state that step
            // leaves in the list.
            _settingNameExecInit.Exec();

            // 成功した接続先数
            var countEnableInfo = CountEnableInfo();
            // With no successful entry the save stops here, before the processing flag is shown.
            if (countEnableInfo == 0)
            {
                return;
            }

            if (IsVisibleProcessing != null)
            {
                IsVisibleProcessing.Value = true;
            }

            //
            // IsAfterSaveClickプロパティの値変更→購読したメソッドへ
            //
            IsAfterSaveClick.Value = false;

            // 0.1秒後にスレッド処理する
            Task.Run(() =>
            {
                // IsAfterSaveClick is set false first, then true after 100 ms on a worker thread.
                // This makes the value change even if an earlier save left it true; by default
                // ReactiveProperty skips notification for an unchanged value.
                System.Threading.Thread.Sleep(100);
                // IsAfterSaveClickプロパティTrue
                IsAfterSaveClick.Value = true;
            });
        }
        /// <summary>
        /// 接続先情報リスト(SettingListNameData)の内、
        /// IsSuccessInit == trueの数を返す
        /// </summary>
        /// <returns></returns>
        private int CountEnableInfo()
        {
            // Example: three entries with IsSuccessInit true, false, true give 2. An empty list
            // gives 0, and a null Value is not counted.
            var data = _settingListNameModel.SettingListNameData();

            int count = 0;

            foreach (SettingListNameInfo info in data)
            {
                if (info.IsSuccessInit.Value == true)
                {
                    count++;
                }
            }
            return count;
        }

        /// <summary>
        /// 0.1秒後にCgiSetを実行する
        /// </summary>
        private void AfterClickSave()
        {
            // Waits 100 ms on a worker thread, so CgiSet runs off the calling thread.
            Task.Run(() =>
            {
                System.Threading.Thread.Sleep(100);

                CgiSet();
            });
        }

        /// <summary>
        /// SystemListの選択グループを読む → 次の処理へ
        /// </summary>
        private void CgiSet()
        {
            bool isPath;
            string pathOne = null;
            string pathTwo = null;
            string pathThree = null;

            // When isPath is false there is no usable group selection, and the path parts are
            // ignored.
            _groupSelectModel.GetPath(out isPath, out pathOne, out pathTwo, out pathThree);

            //
            // IsPath==falseの時は実行中フラグを折りたたんで終了
            //
            if (!isPath)
            {
                if (IsVisibleProcessing != null)
                {
                    IsVisibleProcessing.Value = false;
                }
                return;
            }

            // Stored for ExecGenTree, which runs later in the chain, after the CGI set and the
            // tree correction.
            this._pathOne = pathOne;
            this._pathTwo = pathTwo;
            this._pathThree = pathThree;

            //
            // IsFinishExecCgiSetプロパティの値変更→購読したメソッドへ
            //
            IsFinishExecCgiSet.Value = false;
            // The flag was reset just before this call so that a later true registers as a change.
            // The OnFinishExecCgiSet command then leads on to FinishExecCgiSet.
            _settingNameExecCgiSet.SetList(
                pathOne, pathTwo, pathThree);

        }
        /// <summary>
        /// CgiSetが終わったら呼ばれるメソッド
        /// </summary>
        private void FinishExecCgiSet()
        {
            ExecCorrectTree();
        }

        private void ExecCorrectTree()
        {
            IsFinishCorrectTree.Value = false;

            // CorrectTree runs on a worker thread after 100 ms. Its completion callback sets
            // IsFinishCorrectTree true, which is the signal for FinishCorrectTree and then
            // ExecGenTree.
            Task.Run(() =>
            {
                System.Threading.Thread.Sleep(100);

                _groupGenTreeModel.CorrectTree(() =>
                {
                    //
                    // IsFinishCorrectTreeプロパティの値変更
                    // → 購読したGenTreeMain
                    // メソッドの実行
                    //
                    IsFinishCorrectTree.Value = true;
                });
            });
        }

        /// <summary>
        /// GroupGenTreeModel.CorrectTreeメソッドが正常終了したら呼ばれる
        /// </summary>
        private void FinishCorrectTree()
        {
            ExecGenTree();
        }

        /// <summary>
        /// 選択ボックスのパス(pathOne、pathTwo、PathThree)
        /// を送ってグループツリーを作り直す
        /// </summary>
        private void ExecGenTree()
        {
            IsFinishGenTree.Value = false;

            // Built from the stored fields, so both the save path and the delete path must set
            // them before reaching here, and both do.
            var p = new GroupGenTreeModel.SelectPathInfo()
            {
                pathOne = _pathOne,
                pathTwo = _pathTwo,
                pathThree = _pathThree
            };

            _groupGenTreeModel.GenTreeMain(p);

            //
            // 選択されているT_DeviceGroupレコードTを持つグループにチェックがつくメソッド
            // (SelectedTree)を呼ばずに終了
            //
            _mainPageTreeModel.SkipSelectedTree.Value = true;

            // SkipSelectedTree is set true just before this call. SelectedTree's completion
            // callback then raises IsFinishGenTree, the signal for FinishGenTree.
            _groupSelectModel.SelectedTree(() =>
            {
                IsFinishGenTree.Value = true;
            });
        }

        /// <summary>
        /// 権限管理設定一覧の作り直し完了後、
        /// グループ設定の実行中フラグを折りたたむ
        /// </summary>
        private void FinishGenTree()
        {

            //
            // 0.1秒後にスレッド処理する
            // この0.1秒で、CIMC接続ができなかったことが認識される
            //
            Task.Run(() =>
            {
                // The finish step runs 100 ms later on a worker thread, and only after it does the
                // processing flag get hidden.
                System.Threading.Thread.Sleep(100);

                // FIN 完了メッセージの表示
                _settingNameExecFinish.Exec();

                // 実行中フラグを折りたたむ
                if (IsVisibleProcessing != null)
                {
                    IsVisibleProcessing.Value = false;
                }
            });
        }

        private void ClickDelete()
        {
            // Delete shows the processing flag before checking the path, and hides it again when
            // there is no path.
            if (IsVisibleProcessing != null)
            {
                IsVisibleProcessing.Value = true;
            }

            bool isPath;
            string pathOne = null;
            string pathTwo = null;
            string pathThree = null;

            _groupSelectModel.GetPath(
                out isPath, out pathOne, out pathTwo, out pathThree);

            //
            // IsPath==falseの時は実行中フラグを折りたたんで終了
            //
            if (!isPath)
            {
                if (IsVisibleProcessing != null)
                {
                    IsVisibleProcessing.Value = false;
                }
                return;
            }

            this._pathOne = pathOne;
            this._pathTwo = pathTwo;
            this._pathThree = pathThree;

            // Unlike save, delete skips init, the CGI set and tree correction, and goes straight
            // to regenerating the tree with the same paths.
            _settingNameExecDelete.DeleteMic(pathOne, pathTwo, pathThree);

            // The processing flag is hidden only once the end of GenTree leads on to
            // FinishGenTree.
            ExecGenTree();
        }
    }

    public class SettingBlockNameDetachModelInfo :
        CommonDetachModelInfo
    {
        /// <summary>
        /// Nulls all thirteen flag and command properties of the target, while the path fields and
        /// injected models stay set.
        /// </summary>
        public override void DetachProc(object target)
        {
            var obj = (AsSettingBlockNameViewModel)target;
            obj.IsVisibleProcessing = null;
            obj.IsFinishExecCgiSet = null;
            obj.IsAfterSaveClick = null;
            obj.IsFinishCorrectTree = null;
            obj.IsFinishGenTree = null;
            obj.IsEnableDeleteButton = null;
            obj.Loaded = null;
            obj.DeleteClick = null;
            obj.SaveClick = null;
            obj.OnFinishExecCgiSet = null;
            obj.OnAfterSaveClick = null;
            obj.OnFinishCorrectTree = null;
            obj.OnFinishGenTree = null;
        }
    }
}
