/*
 * Backs the left firmware list. It shows the rows from FirmwareModel and counts the checked rows
 * to set a selection-limit flag. It also decides whether the firmware button is enabled, based on
 * the update states of the checked rows. Several properties are two-way links to the injected
 * models, so writing their Value changes the model itself. The Loaded command must run before any
 * row click, because IsEnableFirmwareButton is created only there and the button check writes to
 * it. The instance registers itself for deferred detach, which later nulls its properties and
 * commands.
 */
using System;
using System.Reactive.Disposables;
using Norvilia.Models;
using Prism.Mvvm;
using Prism.Regions;
using Reactive.Bindings;
using Reactive.Bindings.Extensions;

namespace Norvilia.ViewModels
{
  // 【左ブロックのViewModelクラス】
  [RegionMemberLifetime(KeepAlive = false)]
  public class AsFirmLeftBlockViewModel : BindableBase, IDisposable
  {
    // 変数定義
    readonly CompositeDisposable _disposables = new CompositeDisposable();
    readonly MainPageTreeModel _treeModel;
    readonly MainPageTitlebarModel _titlebarModel;
    readonly FirmwareModel _firmwareModel;
    readonly FirmwareButtonEnableModel _firmwareButtonEnableModel;
    readonly CommonLayerZeroDetachModel _commonDetachModel;

    // プロパティ定義
    public ReactiveProperty<bool> IsVisibleTree { get; set; }
    public ReactiveProperty<bool> IsEnabledItemOptions { get; set; }
    public ReactiveCollection<FirmwareInfo> FirmwareData { get; set; }
    public ReactiveProperty<bool> ExceededSelection { get; set; }
    public ReactiveCommand Loaded { get; set; }
    public ReactiveCommand ClickSelectRow { get; set; }
    public ReactiveCommand OnExceededSelection { get; set; }
    public ReactiveCommand OffExceededSelection { get; set; }
    public ReactiveProperty<bool> IsEnableFirmwareButton { get; set; }
    public ReactiveProperty<bool> IsEnableSelectAll { get; set; }

    // コンストラクタ
    public AsFirmLeftBlockViewModel(
      MainPageTreeModel treeModel,
      FirmwareModel firmwareModel,
      FirmwareButtonEnableModel firmwareButtonEnableModel,
      MainPageTitlebarModel titlebarModel,
      CommonLayerZeroDetachModel commonDetachModel)
    {
      //------ メモリの解放 ------
      GC.Collect();
      GC.WaitForPendingFinalizers();
      GC.Collect();

      //------ treeModelの初期化 ------
      _treeModel = treeModel;
      //------ firmwareModelの初期化 ------
      _firmwareModel = firmwareModel;
      //------ firmwareButtonEnableModelの初期化 ------
      _firmwareButtonEnableModel = firmwareButtonEnableModel;
      //------ titlebarModelの初期化 ------
      _titlebarModel = titlebarModel;
      //------ FirmwareModelの初期化 ------
      ConstructFirmwareModel();
      //------ FirmwareButtonEnableModelの初期化 ------
      ConstructFirmwareButtonEnableModel();
      //------ Loadedイベントの処理 ------
      LoadedProc();

      //------ commonDetachModelの初期化 ------
      _commonDetachModel = commonDetachModel;
      // Adds this view model to the detach list. DetachProc later receives Target and clears its
      // reactive properties and commands, but FirmwareData is left set.
      FirmLeftBlockDetachModelInfo _firmLeftBlockDetachModelInfo = new FirmLeftBlockDetachModelInfo()
      {
        Target = this
      };
      _commonDetachModel.DetachList.Add(_firmLeftBlockDetachModelInfo);
    }

    // 変数解放
    void IDisposable.Dispose()
    {
      // Disposing the composite ends every command subscription and two-way model link added with
      // AddTo, including those created by each Loaded run.
      _disposables.Dispose();
    }



    // --------------------------------<プライベートメソッド>--------------------------------

    // 【ファームウェアモデルの初期化のメソッド】
    private void ConstructFirmwareModel()
    {
      // Both the selection count and the button check loop over this collection, so it must be set
      // before ConstructIsSelected and before any command runs.
      FirmwareData = _firmwareModel.FirmwareData();

      ConstructIsSelected();
    }

    // 【行選択(バイナリのチェックボックス)】
    private void ConstructIsSelected()
    {
      ClickSelectRow = new ReactiveCommand()
        .AddTo(_disposables);
      // Each row click recounts the checked rows from scratch instead of tracking changes, then
      // re-evaluates the firmware button.
      ClickSelectRow.Subscribe(() => { SelectRowClicked(); });

      // Two-way link: the selector points at the model's ExceededSelection.Value, so writes here
      // reach the model and model changes arrive here.
      ExceededSelection = _firmwareButtonEnableModel.ExceededSelection
        .ToReactivePropertyAsSynchronized(exceededSelection => exceededSelection.Value)
        .AddTo(_disposables);
      // Each new view starts with the limit flag cleared, and through the link this also clears it
      // in the model.
      ExceededSelection.Value = false;
    }

    // 【行選択】
    private void SelectRowClicked()
    {
      // Counts checked rows only up to 10. For example, with 12 checked rows the loop stops at the
      // tenth and sets the flag; with 9 checked rows it runs to the end and the flag is cleared
      // below.
      int selectedCount = 0;
      foreach (var oneRow in FirmwareData)
      {
        if (oneRow.IsSelected.Value)
        {
          selectedCount += 1;
          if (selectedCount >= 10)
          {
            ExceededSelection.Value = true;
            break;
          }
        }
      }
      // A count below 10 means the loop ran to the end, so fewer than 10 rows are checked.
      if (selectedCount < 10)
      {
        ExceededSelection.Value = false;
      }
      // Needs IsEnableFirmwareButton, which exists only after Loaded has run.
      CheckEnableFirmwareButton();
    }

    // 【ボタン有効無効用モデルの初期化のメソッド】
    private void ConstructFirmwareButtonEnableModel()
    {
      OnExceededSelection = new ReactiveCommand()
        .AddTo(_disposables);
      // These two commands lock or unlock unchecked rows through their IsEnabled value; they
      // change neither the count nor the flag.
      OnExceededSelection.Subscribe(() => { ExceededSelection_On(); });

      OffExceededSelection = new ReactiveCommand()
        .AddTo(_disposables);
      OffExceededSelection.Subscribe(() => { ExceededSelection_Off(); });
    }

    // 【Loaded用メソッド】
    private void LoadedProc()
    {
      Loaded = new ReactiveCommand()
        .AddTo(_disposables);
      Loaded.Subscribe(() =>
      {
        // Each Loaded run builds new two-way links and adds them to _disposables, so links from
        // earlier runs stay active until Dispose.
        IsVisibleTree = _treeModel.IsVisibleTree
          .ToReactivePropertyAsSynchronized(isVisible => isVisible.Value)
          .AddTo(_disposables);
        // Writes through to the tree model, which shows the tree whenever this block loads.
        IsVisibleTree.Value = true;

        IsEnabledItemOptions = _titlebarModel.IsEnabledItemOptions
          .ToReactivePropertyAsSynchronized(isEnabled => isEnabled.Value)
          .AddTo(_disposables);
        // Writes through to the title bar model, enabling its item options on load.
        IsEnabledItemOptions.Value = true;

        IsEnableFirmwareButton = _firmwareButtonEnableModel.IsEnableFirmwareButton
          .ToReactivePropertyAsSynchronized(isEnable => isEnable.Value)
          .AddTo(_disposables);
        // Evaluates the button once on load so it matches the rows that are already checked.
        CheckEnableFirmwareButton();
      });
    }

    // 【ファームボタンの有効無効の判定】
    private void CheckEnableFirmwareButton()
    {
      //FirmwareDataからバイナリ更新状態をチェックし、バイナリ更新状態が「Failed」・「Finished」を判定
      bool isVaild = false;
      // First pass: at least one checked row must be in KState_Error or KState_Idle. With no
      // checked rows, the button is disabled.
      foreach (var oneRow in FirmwareData)
      {
        if (oneRow.IsSelected.Value)
        {
          if (oneRow.StateType.Value == FirmwareInfo.UpdateStateType.KState_Error ||
              oneRow.StateType.Value == FirmwareInfo.UpdateStateType.KState_Idle)
          {
            isVaild = true;
            break;
          }
        }
      }
      if (!isVaild)
      {
        IsEnableFirmwareButton.Value = false;
        return;
      }

      //チェックが入っている全てのバイナリ更新状態を判定
      isVaild = true;
      // Second pass: every checked row must be in one of those two states. For example, checked
      // rows in Idle and Error enable the button, while Idle together with any other state
      // disables it.
      foreach (var oneRow in FirmwareData)
      {
        if (oneRow.IsSelected.Value)
        {
          if (oneRow.StateType.Value != FirmwareInfo.UpdateStateType.KState_Error &&
              oneRow.StateType.Value != FirmwareInfo.UpdateStateType.KState_Idle)
          {
            isVaild = false;
            break;
          }
        }
      }
      IsEnableFirmwareButton.Value = isVaild;
    }

    // 【バイナリロック(ON)】
    private void ExceededSelection_On()
    {
      //ExceededSelectionOnの処理
      foreach (var oneRow in FirmwareData)
      {
        // Only unchecked rows still in KState_Error or KState_Idle are disabled. Checked rows stay
        // clickable so they can be unchecked, and rows in other states are left alone.
        if (oneRow.IsSelected.Value == false)
        {
          if (oneRow.StateType.Value == FirmwareInfo.UpdateStateType.KState_Error ||
              oneRow.StateType.Value == FirmwareInfo.UpdateStateType.KState_Idle)
          {
            oneRow.IsEnabled.Value = false;
          }
        }
      }
    }


    // 【バイナリロック(OFF)]
    private void ExceededSelection_Off()
    {
      //ExceededSelectionOffの処理
      foreach (var oneRow in FirmwareData)
      {
        // Re-enables the same set of rows that ExceededSelection_On disables.
        if (oneRow.IsSelected.Value == false)
        {
          if (oneRow.StateType.Value == FirmwareInfo.UpdateStateType.KState_Error ||
              oneRow.StateType.Value == FirmwareInfo.UpdateStateType.KState_Idle)
          {
            oneRow.IsEnabled.Value = true;
          }
        }
      }
    }
  }

  // --------------------------------<遅延削除用のインスタンス>--------------------------------
  public class FirmLeftBlockDetachModelInfo : CommonDetachModelInfo
  {
    public override void DetachProc(object target)
    {
      // The cast throws InvalidCastException if Target is not an AsFirmLeftBlockViewModel.
      AsFirmLeftBlockViewModel _target = (AsFirmLeftBlockViewModel)target;

      // Only the references are cleared. The objects stay in _disposables, so Dispose still
      // releases them.
      _target.IsVisibleTree = null;
      _target.IsEnabledItemOptions = null;
      _target.ExceededSelection = null;
      _target.IsEnableFirmwareButton = null;
      _target.IsEnableSelectAll = null;
      //reactiveCommand
      _target.Loaded = null;
      _target.ClickSelectRow = null;
      _target.OnExceededSelection = null;
      _target.OffExceededSelection = null;
    }
  }
}
