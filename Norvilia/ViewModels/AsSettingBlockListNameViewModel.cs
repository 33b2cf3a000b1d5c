/*
 * Backs the device name list. It exposes SettingListNameInfo rows from SettingListNameModel,
 * clears a row's Status message when its name or one of its three path fields changes, and opens a
 * row's device page in a browser on Setup. The delete button's enabled state is left to
 * SettingNameDelButtonEnableModel and bound through IsEnableDeleteButton, which is only created
 * when Loaded executes. The constructor also registers this instance with
 * CommonLayerOneDetachModel so its bound properties can be cleared later.
 */
using Norvilia.Models;
using Prism.Mvvm;
using Reactive.Bindings;
using Reactive.Bindings.Extensions;
using System;
using System.Reactive.Disposables;
using System.Reactive.Linq;

namespace Norvilia.ViewModels
{
    /// <summary>
    /// AsSettingBlockListNameViewModel
    /// </summary>
    [Prism.Regions.RegionMemberLifetime(KeepAlive = false)]
    public class AsSettingBlockListNameViewModel : BindableBase, IDisposable
    {
        // Model
        private readonly SettingListNameModel _settingListNameModel;
        /// <summary>
        /// Shared source of the delete button's enabled state, asked to recompute on each delete
        /// check box click.
        /// </summary>
        private readonly SettingNameDelButtonEnableModel _settingNameDelButtonEnableModel;

        /// <summary>
        /// SettingListNameData
        /// </summary>
        public ReactiveCollection<SettingListNameInfo> SettingListNameData { get; set; }

        /// <summary>
        /// IsAllSelected
        /// </summary>
        public ReactiveProperty<bool?> IsAllSelected { get; set; }

        /// <summary>
        /// Loaded
        /// </summary>
        public ReactiveCommand Loaded { get; set; }

        /// <summary>
        /// IsEnableDeleteButton
        /// </summary>
        public ReactiveProperty<bool> IsEnableDeleteButton { get; set; }

        // コールバック

        public Action<object> CallbackSetupClick => new Action<object>(SetupClickCallback);

        /// <summary>
        /// Each getter returns a new delegate. The four text-changed callbacks share one rule, each
        /// with its own skip flag on the row.
        /// </summary>
        public Action<object> CallbackNameInputTextChanged => new Action<object>((object e) => NameInputTextChangedCallback(e));
        public Action<object> CallbackPathOneTextChanged => new Action<object>((object e) => PathOneTextChangedCallback(e));
        public Action<object> CallbackPathTwoTextChanged => new Action<object>((object e) => PathTwoTextChangedCallback(e));
        public Action<object> CallbackPathThreeTextChanged => new Action<object>((object e) => PathThreeTextChangedCallback(e));
        /// <summary>
        /// The only callback here that ignores its row argument.
        /// </summary>
        public Action<object> CallbackDeleteCheckBoxClick => new Action<object>((object e) => DeleteCheckBoxClickCallback(e));

        /// <summary>
        /// _disposables
        /// </summary>
        private readonly CompositeDisposable _disposables = new CompositeDisposable();

        /// <summary>
        /// KMessage_LaunchChromeError
        /// </summary>
        private readonly string KMessage_LaunchChromeError = "Cannot launch Google Chrome.";

        /// <summary>
        /// _commonDetachModel
        /// </summary>
        private readonly CommonLayerOneDetachModel _commonDetachModel;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="settingListNameModel">SettingListNameModel</param>
        /// <param name="settingNameDelButtonEnableModel">SettingNameDelButtonEnableModel</param>
        /// <param name="commonDetachModel">CommonLayerOneDetachModel</param>
        public AsSettingBlockListNameViewModel(SettingListNameModel settingListNameModel,
                                               SettingNameDelButtonEnableModel settingNameDelButtonEnableModel,
                                               CommonLayerOneDetachModel commonDetachModel)
        {
            // ガベージ回収
            GC.Collect();
            // Forced full collection, finalizer wait and second collection, done before any state
            // is set.
            GC.WaitForPendingFinalizers();
            GC.Collect();

            // DIで受け取る
            _settingListNameModel = settingListNameModel;
            _settingNameDelButtonEnableModel = settingNameDelButtonEnableModel;

            // Loaded時処理
            Loaded = new ReactiveCommand().AddTo(_disposables);
            // IsEnableDeleteButton stays null until Loaded executes; executing Loaded again builds
            // another synchronized property and adds it to _disposables as well.
            Loaded.Subscribe(() =>
                {
                    // Two-way sync through the selector: model changes to IsEnableButton.Value
                    // flow into this property, and writes to this property flow back to that
                    // Value.
                    IsEnableDeleteButton = _settingNameDelButtonEnableModel.IsEnableButton.ToReactivePropertyAsSynchronized(isEnable => isEnable.Value).AddTo(_disposables);
                });

            // SettingListNameの初期化
            ConstructSettingListNameModel();

            // SettingBlockListNameDetachModelInfoを作る
            _commonDetachModel = commonDetachModel;
            // The entry holds this ViewModel as Target, so
            // SettingBlockListNameDetachModelInfo.DetachProc can later null its bound properties.
            var del = new SettingBlockListNameDetachModelInfo()
            {
                Target = this
            };
            _commonDetachModel.DetachList.Add(del);
        }

        /// <summary>
        /// Disposeメソッド
        /// </summary>
        void IDisposable.Dispose() => (_disposables).Dispose();

        /// <summary>
        /// SettingListNameの作成
        /// </summary>
        private void ConstructSettingListNameModel()
        {
            // Keeps the model's collection as it is; it is only called from the constructor.
            SettingListNameData = _settingListNameModel.SettingListNameData();
        }

        /// <summary>
        /// Setupボタンクリックイベント
        /// 注意コールバック
        /// <param name="modelInfo">SettingListNameInfo</param>
        /// <returns>無し</returns>
        /// </summary>
        private void SetupClickCallback(object modelInfo)
        {
            // ガベージ回収
            GC.Collect();
            GC.WaitForPendingFinalizers();
            GC.Collect();

            // modelInfo must be a SettingListNameInfo; otherwise info is null and the next line
            // throws.
            var info = modelInfo as SettingListNameInfo;
            var ipAddress = (string)info.Name.IpAddress.Value;
            // Root HTTP URL of the row's address, with a trailing slash and no port or path.
            var url = "http://" + ipAddress + "/";

            ExecuteLaunchBrowser(url, info);
        }

        /// <summary>
        /// Internet Chrome起動
        /// </summary>
        /// <param name="url">URL</param>
        /// <param name="settingListNameInfo">SettingListNameInfo</param>
        /// <returns>無し</returns>
        private void ExecuteLaunchBrowser(string url, SettingListNameInfo settingListNameInfo)
        {
            // Fixed path under the 32-bit Program Files folder; a missing file surfaces as the
            // row's error status.
            var chromePath = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86) + @"\Google\Chrome\Application\chrome.exe";
            LaunchChrome(chromePath, url, settingListNameInfo);
        }

        /// <summary>
        /// Chrome起動
        /// </summary>
        /// <param name="chromePath">ChromePath</param>
        /// <param name="url">URL</param>
        /// <param name="settingListNameInfo">SettingListNameInfo</param>
        /// <returns>無し</returns>
        private void LaunchChrome(string chromePath, string url, SettingListNameInfo settingListNameInfo)
        {
            Uri uri;
            // A URL that does not parse as absolute sets the error status and starts nothing.
            if (!Uri.TryCreate(url, UriKind.Absolute, out uri))
            {
                settingListNameInfo.Status.Value = this.KMessage_LaunchChromeError;
                return;
            }

            var psInfo = new System.Diagnostics.ProcessStartInfo();
            psInfo.FileName = chromePath;
            // Quoted so the URI reaches the process as a single argument.
            psInfo.Arguments = "\"" + uri.AbsoluteUri + "\"";

            //プロセスの起動
            try
            {
                // Launch failures, such as a missing executable, are caught and reported in the
                // row's Status.
                System.Diagnostics.Process.Start(psInfo);
            }
            catch (Exception)
            {
                settingListNameInfo.Status.Value = this.KMessage_LaunchChromeError;
            }
        }

        /// <summary>
        /// NameInputTextChangedコールバック
        /// 注意コールバック
        /// <param name="modelInfo">SettingListNameInfo</param>
        /// <returns>なし</returns>
        /// </summary>
        private void NameInputTextChangedCallback(object modelInfo)
        {
            // Same cast precondition as SetupClickCallback.
            var info = modelInfo as SettingListNameInfo;

            // 特定の状況で無視する
            if (info.SkipTextChanged_NameInput.Value)
            {
                // One-shot flag: the first change after it is set is swallowed and the flag reset,
                // so Status survives that change. Example: flag true and two edits, the first call
                // only resets the flag and the second sets Status to empty.
                info.SkipTextChanged_NameInput.Value = false;
                return;
            }

            // すべての場合Statusをクリアする
            info.Status.Value = "";
        }

        /// <summary>
        /// PathOneTextChangedコールバック
        /// 注意コールバック
        /// <param name="modelInfo">SettingListNameInfo</param>
        /// <returns>なし</returns>
        /// </summary>
        private void PathOneTextChangedCallback(object modelInfo)
        {
            var info = modelInfo as SettingListNameInfo;

            // 特定の状況で無視する
            if (info.SkipTextChanged_PathOne.Value)
            {
                // Same one-shot skip as the name field, using the first path's own flag.
                info.SkipTextChanged_PathOne.Value = false;
                return;
            }

            // すべての場合Statusをクリアする
            info.Status.Value = "";
        }

        /// <summary>
        /// PathTwoTextChangedコールバック
        /// 注意コールバック
        /// <param name="modelInfo">SettingListNameInfo</param>
        /// <returns>なし</returns>
        /// </summary>
        private void PathTwoTextChangedCallback(object modelInfo)
        {
            var info = modelInfo as SettingListNameInfo;

            // 特定の状況で無視する
            if (info.SkipTextChanged_PathTwo.Value)
            {
                // One-shot skip for the second path field.
                info.SkipTextChanged_PathTwo.Value = false;
                return;
            }

            // すべての場合Statusをクリアする
            info.Status.Value = "";
        }

        /// <summary>
        /// PathThreeTextChangedコールバック
        /// 注意コールバック
        /// <param name="modelInfo">SettingListNameInfo</param>
        /// <returns>なし</returns>
        /// </summary>
        private void PathThreeTextChangedCallback(object modelInfo)
        {
            var info = modelInfo as SettingListNameInfo;

            // 特定の状況で無視する
            if (info.SkipTextChanged_PathThree.Value)
            {
                // One-shot skip for the third path field.
                info.SkipTextChanged_PathThree.Value = false;
                return;
            }

            // すべての場合Statusをクリアする
            info.Status.Value = "";
        }

        /// <summary>
        /// DeleteCheckBoxClickコールバック
        /// 注意コールバック
        /// <param name="modelInfo">SettingListNameInfo</param>
        /// <returns>なし</returns>
        /// </summary>
        private void DeleteCheckBoxClickCallback(object modelInfo)
        {
            // The whole recomputation is left to the model; which row was clicked is not passed
            // on.
            _settingNameDelButtonEnableModel.SetEnableDeleteButton();
        }
    }
}
