/*
 * Drives firmware application from the right block. The user picks an .img file, and Apply runs a
 * multipart step; two commands fired on completion then chain a set-update step and a polling
 * step. Each step reads three paths from GroupSelectModel again and stops when they are
 * unavailable. IsVisibleProcessing is created only when Loaded runs, and the callbacks check it
 * for null before hiding it. Several properties are two-way links to the injected models, and the
 * instance registers itself for deferred detach, which nulls its properties and commands.
 */
using System;
using System.Reactive.Disposables;
using System.Windows.Forms;
using Norvilia.Models;
using Prism.Mvvm;
using Prism.Regions;
using Reactive.Bindings;
using Reactive.Bindings.Extensions;

namespace Norvilia.ViewModels
{
  // 【右ブロックのViewModelクラス】
  [RegionMemberLifetime(KeepAlive = false)]
  public class AsFirmRightBlockViewModel : BindableBase, IDisposable
  {
    // 変数定義
    readonly CompositeDisposable _disposables = new CompositeDisposable();
    readonly FirmwareButtonEnableModel _firmwareButtonEnableModel;
    readonly GroupSelectModel _groupSelectModel;
    readonly FirmwareExecPollingModel _firmwareExecPollingModel;
    readonly MainPageProcessingModel _processingModel;
    readonly FirmwareExecMultipartModel _firmwareExecMultipartModel;
    readonly FirmwareExecSetUpdateModel _firmwareExecSetUpdateModel;
    readonly FirmwareModel _firmwareModel;
    readonly FirmwarePollingModel _firmwarePollingModel;
    readonly CommonLayerZeroDetachModel _commonDetachModel;

    // プロパティ定義
    public ReactiveCommand Loaded { get; set; }
    public ReactiveCommand ClickChoose { get; set; }
    public ReactivePropertySlim<string> FirmFilePath { get; set; }
    public ReactivePropertySlim<bool> ApplyButtonIsEnabled { get; set; }
    public ReactiveCommand ClickApply { get; set; }
    public ReactiveProperty<bool> IsEnableFirmwareButton { get; set; }
    public ReactiveProperty<bool> IsVisibleProcessing { get; set; }
    public ReactiveProperty<bool> IsFinishExecMultipart { get; set; }
    public ReactiveCommand OnFinishExecMultipart { get; set; }
    public ReactiveProperty<bool> IsFinishExecSetUpdate { get; set; }
    public ReactiveCommand OnFinishExecSetUpdate { get; set; }

    // コンストラクタ
    public AsFirmRightBlockViewModel(
      FirmwareButtonEnableModel firmwareButtonEnableModel,
      GroupSelectModel groupSelectModel,
      FirmwareExecMultipartModel firmwareExecMultipartModel,
      FirmwareExecSetUpdateModel firmwareExecSetUpdateModel,
      FirmwareExecPollingModel firmwareExecPollingModel,
      MainPageProcessingModel processingModel,
      FirmwareModel firmwareModel,
      FirmwarePollingModel firmwarePollingModel,
      CommonLayerZeroDetachModel commonDetachModel)
    {
      //------ processingModelの初期化 ------
      _processingModel = processingModel;
      //------ Loadedイベントの処理 ------
      Loaded = new ReactiveCommand()
        .AddTo(_disposables);
      // Each Loaded run links a new IsVisibleProcessing to the processing model, so this property
      // is null until the view has loaded.
      Loaded.Subscribe(() =>
      {
        //------ <タイトルバーモジュール>からデータを取得し、ReactivePropertyに連携 ------
        IsVisibleProcessing = _processingModel.IsVisibleProcessing
          .ToReactivePropertyAsSynchronized(isVisible => isVisible.Value)
          .AddTo(_disposables);
      });

      //------ <左ブロックモジュール>の宣言
      ClickChoose = new ReactiveCommand()
          .AddTo(_disposables);
      ClickChoose.Subscribe(() => { ShowFileDialog(); });
      // The path starts empty and Apply starts disabled until ShowFileDialog confirms a file.
      FirmFilePath = new ReactivePropertySlim<string>("").AddTo(_disposables);
      ApplyButtonIsEnabled = new ReactivePropertySlim<bool>(false).AddTo(_disposables);
      //------ <右ブロックモジュール>の宣言
      ClickApply = new ReactiveCommand()
      .AddTo(_disposables);
      // Apply starts the chain: multipart first, then set-update through OnFinishExecMultipart,
      // then polling through OnFinishExecSetUpdate.
      ClickApply.Subscribe(() => { ExecMultipart(); });

      //------ firmwareButtonEnableModelの初期化 ------
      _firmwareButtonEnableModel = firmwareButtonEnableModel;
      // Two-way link to the button-enable model's IsEnableFirmwareButton, so the view binds to the
      // model's current value.
      IsEnableFirmwareButton = _firmwareButtonEnableModel.IsEnableFirmwareButton
        .ToReactivePropertyAsSynchronized(isEnable => isEnable.Value)
        .AddTo(this._disposables);

      //-------<業務進行モジュール>の初期化 ------
      _groupSelectModel = groupSelectModel;

      //------ firmwareExecMultipartModelの初期化 ------
      _firmwareExecMultipartModel = firmwareExecMultipartModel;
      //------ firmwareExecSetUpdateModelの初期化 ------
      _firmwareExecSetUpdateModel = firmwareExecSetUpdateModel;
      //------ firmwareExecPollingModellの初期化 ------
      _firmwareExecPollingModel = firmwareExecPollingModel;

      //------ IsFinishExecMultipartのインスタンス  ------
      IsFinishExecMultipart = _firmwareExecMultipartModel.IsFinishExecMultipart
        .ToReactivePropertyAsSynchronized(isFinish => isFinish.Value)
        .AddTo(this._disposables);
      // Clears the model's finish flag whenever this view is built, so a finish from an earlier
      // run is not carried over.
      IsFinishExecMultipart.Value = false;
      OnFinishExecMultipart = new ReactiveCommand()
        .AddTo(_disposables);
      // When multipart finishes, this command leads on to the set-update step.
      OnFinishExecMultipart.Subscribe(() => { ExecSetUpdate(); });

      //-------IsFinishExecSetUpdateのインスタンス -------
      IsFinishExecSetUpdate = _firmwareExecSetUpdateModel.IsFinishExecSetUpdate
        .ToReactivePropertyAsSynchronized(isFinish => isFinish.Value)
        .AddTo(this._disposables);
      IsFinishExecSetUpdate.Value = false;
      OnFinishExecSetUpdate = new ReactiveCommand()
        .AddTo(_disposables);
      // When set-update finishes, this command leads on to the step-specific polling.
      OnFinishExecSetUpdate.Subscribe(() => { ExecPolling(); });

      //-------<ファームウェアバイナリ ポーリングモジュール>の初期化 ------
      _firmwareModel = firmwareModel;
      _firmwarePollingModel = firmwarePollingModel;

      //------ commonDetachModelの初期化 ------
      _commonDetachModel = commonDetachModel;
      // Registers for deferred detach; FirmRightBlockDetachModelInfo.DetachProc later nulls the
      // properties and commands of Target.
      FirmRightBlockDetachModelInfo _firmRightBlockDetachModelInfo = new FirmRightBlockDetachModelInfo()
      {
        Target = this
      };
      _commonDetachModel.DetachList.Add(_firmRightBlockDetachModelInfo);
    }

    // 変数解放
    void IDisposable.Dispose()
    {
      // Ends all subscriptions and links added with AddTo, including those made by each Loaded
      // run.
      _disposables.Dispose();
    }


    // -----------------------------------<プライベートメソッド>-----------------------------------

    // 【ファイルダイアログ表示】
    private void ShowFileDialog()
    {
      OpenFileDialog openFileDialog = new OpenFileDialog();
      // Only .img files are listed, and DefaultExt appends .img to a typed name that has no
      // extension.
      openFileDialog.Filter = "Disk-image file (*.img)|*.img";
      openFileDialog.DefaultExt = "img";
      // Cancel leaves the previous path and the Apply state unchanged.
      if (openFileDialog.ShowDialog() == DialogResult.OK)
      {
        FirmFilePath.Value = openFileDialog.FileName;
        ApplyButtonIsEnabled.Value = true;
      }
    }

    // 【マルチパート実行】
    private void ExecMultipart()
    {
      string pathOne;
      string pathTwo;
      string pathThree;
      //ロック(FirmwarePollingModel)
      if (IsVisibleProcessing != null)
      {
        // Shows the processing indicator once the view has loaded.
        IsVisibleProcessing.Value = true;
      }
      // Ongoing polling is stopped first; the completion callbacks start it again.
      _firmwarePollingModel.FinishPolling();
      // Paths come from the current group selection. When they are unavailable, the indicator is
      // hidden and nothing is executed.
      _groupSelectModel.GetPath(out bool isPathAvailable, out pathOne,
                                                out pathTwo, out pathThree);
      if (!isPathAvailable)
      {
        IsVisibleProcessing.Value = false;
        return;
      }
      // The chosen image path is passed along with the three paths, and the callback reuses the
      // same three paths to restart polling.
      _firmwareExecMultipartModel.Exec(pathOne, pathTwo, pathThree, FirmFilePath.Value, () =>
      {
        CallbackFinish_Multipart(pathOne, pathTwo, pathThree);
      });
    }

    // 【セットアップデート実行】
    private void ExecSetUpdate()
    {
      string pathOne;
      string pathTwo;
      string pathThree;
      // The paths are read again instead of being passed on from the multipart step, so a group
      // selection changed in between is picked up.
      _groupSelectModel.GetPath(out bool isPathAvailable, out pathOne,
                                                out pathTwo, out pathThree);
      if (!isPathAvailable)
      {
        IsVisibleProcessing.Value = false;
        return;
      }
      // The callback decides whether polling resumes after set-update.
      _firmwareExecSetUpdateModel.Exec(pathOne, pathTwo, pathThree, () =>
      {
        CallbackFinish_SetUpdate(pathOne, pathTwo, pathThree);
      });
    }

    // 【ポーリング実行】
    private void ExecPolling()
    {
      string pathOne;
      string pathTwo;
      string pathThree;
      _groupSelectModel.GetPath(out bool isPathAvailable, out pathOne,
                                                out pathTwo, out pathThree);
      if (!isPathAvailable)
      {
        IsVisibleProcessing.Value = false;
        return;
      }
      // Runs the step-specific polling through FirmwareExecPollingModel; when it completes, the
      // general polling of FirmwarePollingModel restarts.
      _firmwareExecPollingModel.StartPolling(pathOne, pathTwo, pathThree, () =>
      {
        CallbackFinish_Polling(pathOne, pathTwo, pathThree);
      });
    }

    // 【マルチパート終了後のコールバック処理】
    private void CallbackFinish_Multipart(string pathOne, string pathTwo, string pathThree)
    {
      // Reads the rows from FirmwareModel again. The first row that is checked and has
      // IsSuccessExecMultipart set to true sets isFailed and ends the scan.
      var firmwareDataList = _firmwareModel.FirmwareData();
      bool isFailed = false;
      foreach (var oneRow in firmwareDataList)
      {
        if (oneRow.IsSelected.Value && oneRow.IsSuccessExecMultipart.Value)
        {
          isFailed = true;
          break;
        }
      }
      // Polling restarts and the indicator hides only when no row matched; otherwise both are left
      // as they are.
      if (!isFailed)
      {
        _firmwarePollingModel.StartPolling(pathOne, pathTwo, pathThree);
        if (IsVisibleProcessing != null)
        {
          IsVisibleProcessing.Value = false;
        }
      }
    }

    // 【セットアップデート終了後のコールバック処理】
    private void CallbackFinish_SetUpdate(string pathOne, string pathTwo, string pathThree)
    {
      // Same scan as after multipart, but a row matches only when it is checked and both
      // IsSuccessExecMultipart and IsSuccessExecSetUpdate are true.
      var firmwareDataList = _firmwareModel.FirmwareData();
      bool isFailed = false;
      foreach (var oneRow in firmwareDataList)
      {
        if (oneRow.IsSelected.Value &&
            oneRow.IsSuccessExecMultipart.Value &&
            oneRow.IsSuccessExecSetUpdate.Value)
        {
          isFailed = true;
          break;
        }
      }
      if (!isFailed)
      {
        _firmwarePollingModel.StartPolling(pathOne, pathTwo, pathThree);
        if (IsVisibleProcessing != null)
        {
          IsVisibleProcessing.Value = false;
        }
      }
    }

    // 【ポーリング終了後のコールバック処理】
    private void CallbackFinish_Polling(string pathOne, string pathTwo, string pathThree)
    {
      // Polling always resumes here after the step-specific polling finishes, with no row check.
      _firmwarePollingModel.StartPolling(pathOne, pathTwo, pathThree);
      if (IsVisibleProcessing != null)
      {
        IsVisibleProcessing.Value = false;
      }
    }
  }

  // --------------------------------<遅延削除用のインスタンス>--------------------------------
  public class FirmRightBlockDetachModelInfo : CommonDetachModelInfo
  {
    public override void DetachProc(object target)
    {
      // The cast throws InvalidCastException if Target is not an AsFirmRightBlockViewModel.
      AsFirmRightBlockViewModel _target = (AsFirmRightBlockViewModel)target;

      //プロパティ解放
      _target.FirmFilePath = null;
      // Only the references are cleared. The objects stay in _disposables, so Dispose still
      // releases them.
      _target.ApplyButtonIsEnabled = null;
      _target.IsEnableFirmwareButton = null;
      _target.IsVisibleProcessing = null;
      _target.IsFinishExecMultipart = null;
      _target.IsFinishExecSetUpdate = null;

      //reactiveCommand
      _target.Loaded = null;
      _target.ClickChoose = null;
      _target.ClickApply = null;
      _target.OnFinishExecMultipart = null;
      _target.OnFinishExecSetUpdate = null;
    }
  }
}
