/*
 * Backs the first calibration screen. It takes a device list from the list model and keeps a
 * three-state select-all header in step with the check box on each row. Button enablement goes
 * through the control-enable model, and each row can run a flash or a test-signal action. The
 * header property is two-way synchronized with that model; every change to it is pushed down to
 * the rows, and row or header clicks recompute it from the rows. Flash and signal actions look up
 * credentials for the row's IP address in a configuration snapshot read once in the constructor,
 * decrypting the password when needed.
 */
using System;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Threading;
using Norvilia.Models;
using Norvilia.Services;
using Prism.Mvvm;
using Prism.Regions;
using Reactive.Bindings;
using Reactive.Bindings.Extensions;
using ReactiveProperty = Reactive.Bindings.ReactiveProperty;


#pragma warning disable 1587
/// <summary>
/// NorviliaのViewModel群
/// </summary>
namespace Norvilia.ViewModels
{
    /// <summary>
    /// CalTopBlock第一画面用ViewModel
    /// </summary>
    [RegionMemberLifetime(KeepAlive = false)]
    public class AsCalTopBlockFirstViewModel : BindableBase, IDisposable
    {
        /// <summary>
        /// 終了時にDisposeするリスト
        /// </summary>
        private readonly CompositeDisposable _disposables = new CompositeDisposable();

        /// <summary>
        /// [3-1]Calibrationの機器一覧Modelクラス
        /// </summary>
        private readonly CalibrationListFirstModel _calibrationListFirstModel;

        /// <summary>
        /// [3-1]Calibrationの各コントロール活性化処理のModelクラス
        /// </summary>
        private readonly CalibrationControlFirstEnableModel _calControlEnableModel;

        /// <summary>
        /// [3-1]Calibrationのパスワード処理のModelクラス
        /// </summary>
        private readonly CommonPasswordModel _commonCryptokeyModel;

        /// <summary>
        /// [3-1]Calibrationのフラッシュ処理のModelクラス
        /// </summary>
        private readonly CommonFlashModel _commonFlashModel;

        /// <summary>
        /// [3-1]CalibrationのCommonJsonModelクラス
        /// </summary>
        private readonly CommonJsonModel _jsonModel;

        /// <summary>
        /// [3-1]Calibrationのテスト信号処理Modelクラス
        /// </summary>
        private readonly CalibrationFirstSignalModel _calibrationFirstSignalModel;

        /// <summary>
        /// [3-1]CalibrationのreadJsonInfo情報を格納
        /// </summary>
        private readonly AsJsonInfo _readJsonInfo;

        /// <summary>
        /// [3-1]Calibrationの各クラスのDetach処理
        /// </summary>
        private readonly CommonLayerZeroDetachModel _commonDetachModel;

        /// <summary>
        /// [3-1]機器一覧
        /// </summary>
        public ReactiveCollection<CalibrationListFirstInfo> CalibrationListFirstData { get; set; }

        /// <summary>
        /// [3-1]すべて選択
        /// </summary>
        public ReactiveProperty<bool?> IsAllSelected { get; set; }

        /// <summary>
        /// [3-1]初期表示時の処理
        /// </summary>
        public ReactiveCommand Loaded { get; set; }

        /// <summary>
        /// [3-1]SelectAll の IsSelectedのチェック状態切り替え時の処理
        /// </summary>
        public ReactiveCommand ClickSelectAll { get; set; }

        /// <summary>
        /// [3-1]SelectAll を除く その他のDataGridRow IsSelectedのチェック状態切り替え時の処理
        /// </summary>
        public ReactiveCommand ClickSelectRow { get; set; }

        /// <summary>
        /// [3-1]対象機器のIsSelectedが全てFALSEの場合にDataGrid ボタンを非活性化
        /// </summary>
        public ReactiveCommand AllSelectedIsFalse { get; set; }

        /// <summary>
        /// [3-1]対象機器のIsSelectedがTRUEの場合にDataGrid ボタンを活性化
        /// </summary>
        public ReactiveCommand AllSelectedIsNotFalse { get; set; }

        /// <summary>
        /// [3-1]ゲイン調整ボタンクリック可・不可の切り替え（true：活性、false：非活性）
        /// </summary>
        public ReactiveProperty<bool> IsEnableCalButton { get; set; }

        /// <summary>
        /// [3-1]全選択クリック可・不可の切り替え（true：活性、false：非活性）
        /// </summary>
        public ReactiveProperty<bool> IsEnableSelectAll { get; set; }

        /// <summary>
        /// [3-1]DataGridのFlashボタンクリック処理を実施するCall Back用の変数
        /// </summary>
        public Action<object> CallbackFlashClick => FlashClickCallback;

        /// <summary>
        /// [3-1]DataGridのSignalボタンクリック処理を実施するCall Back用の変数
        /// </summary>
        public Action<object> CallbackSignalClick => SignalClickCallback;

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="calibrationListFirstModel"></param>
        /// <param name="calControlEnableModel"></param>
        /// <param name="commonCryptokeyModel"></param>
        /// <param name="commonFlashModel"></param>
        /// <param name="jsonModel"></param>
        /// <param name="calibrationFirstSignalModel"></param>
        /// <param name="commonDetachModel"></param>
        public AsCalTopBlockFirstViewModel(CalibrationListFirstModel calibrationListFirstModel, CalibrationControlFirstEnableModel calControlEnableModel, CommonPasswordModel commonCryptokeyModel, CommonFlashModel commonFlashModel, CommonJsonModel jsonModel, CalibrationFirstSignalModel calibrationFirstSignalModel, CommonLayerZeroDetachModel commonDetachModel)
        {
            // メモリに無駄に確保されている領域を解放し、メモリの使用量を削減する
            GC.Collect();
            GC.WaitForPendingFinalizers();
            // WaitForPendingFinalizers lets finalizers from the first collection finish, so this
            // second collection can reclaim the objects they released.
            GC.Collect();

            _commonCryptokeyModel = commonCryptokeyModel;
            _commonFlashModel = commonFlashModel;
            _jsonModel = jsonModel;
            _calibrationFirstSignalModel = calibrationFirstSignalModel;

            _calibrationListFirstModel = calibrationListFirstModel;
            _calControlEnableModel = calControlEnableModel;

            // The configuration is read only here, and GetSearchInfo searches only this snapshot,
            // so later edits to the file are not seen by this screen. A null result makes every
            // username and password lookup return null.
            _readJsonInfo = _jsonModel.ReadConfigFile(null);

            // 機器一覧のQueryからViewへの表示
            ConstructCalibrationListFirstModel();

            // Query～View～Command のロジック構築
            ConstructCalibrationControlFirstEnableModel();

            _commonDetachModel = commonDetachModel;

            // 0番レイヤのDetachクラスのリストに自画面のDetachクラスを追加
            CalTopBlockFirstDetachModelInfo targetDetachInfo = new CalTopBlockFirstDetachModelInfo()
            {
                Target = this
            };
            // The shared detach model now holds this instance as Target, and
            // CalTopBlockFirstDetachModelInfo casts it back when its DetachProc runs.
            _commonDetachModel.DetachList.Add(targetDetachInfo);
        }

        /// <summary>
        /// Dispose処理
        /// </summary>
        void IDisposable.Dispose()
        {
            // Disposes every command and property registered with AddTo, including
            // IsEnableCalButton, which is only registered once Loaded has executed.
            _disposables.Dispose();
        }

        /// <summary>
        /// 機器一覧のQueryからViewへの表示
        /// </summary>
        private void ConstructCalibrationListFirstModel()
        {
            // Rows are used as the list model returns them, and all selection logic below reads
            // and writes IsSelected on these row objects.
            CalibrationListFirstData = _calibrationListFirstModel.CalibrationListFirstData();

            // JSPアプリ説明書「3-3-5. 機器一覧のSelectAll、行の切り替え処理」
            ConstructIsSelected();
        }

        /// <summary>
        /// JSPアプリ説明書「3-3-5. 機器一覧のSelectAll、行の切り替え処理」
        /// </summary>
        private void ConstructIsSelected()
        {
            // SelectAll の IsSelectedのチェック状態切り替え時の処理
            ClickSelectAll = new ReactiveCommand().AddTo(_disposables);
            // A header click does not use the clicked value directly; SelectAllClicked recomputes
            // the header state from the current row selections.
            ClickSelectAll.Subscribe(() =>
            {
                SelectAllClicked();
            });

            // SelectAll を除く その他のDataGridRow IsSelectedのチェック状態切り替え時の処理
            ClickSelectRow = new ReactiveCommand().AddTo(_disposables);
            ClickSelectRow.Subscribe(() =>
            {
                SelectRowClicked();
            });

            // Writes to IsAllSelected reach the control-enable model's IsAllSelected.Value, and
            // changes there flow back. In Default mode the property sends its current value to a
            // new subscriber and skips repeats of the same value, so the subscription below runs
            // once at once and again only on real changes.
            IsAllSelected = _calControlEnableModel.IsAllSelected.ToReactivePropertyAsSynchronized(allSelected => allSelected.Value, ReactivePropertyMode.Default).AddTo(_disposables);

            // SelectAllヘッダのIsAllSelected がクリックされた時の処理
            IsAllSelected.Subscribe(x => IsSelected_AllToOne(x));
        }

        /// <summary>
        /// SelectAll の IsSelectedのチェック状態切り替え時の処理
        /// </summary>
        private void SelectAllClicked()
        {
            // DataGridが空の場合
            if (CalibrationListFirstData.Count == 0)
            {
                // The empty check must come first, because All on an empty list returns true and
                // would otherwise set the header to checked.
                IsAllSelected.Value = false;
                return;
            }

            // DataGridのIsSelectが全てTrueだった場合
            if (CalibrationListFirstData.All(y => y.IsSelected.Value))
            {
                IsAllSelected.Value = true;
                return;
            }

            // DataGridのIsSelectedが全てFalseだった場合
            if (CalibrationListFirstData.All(y => !y.IsSelected.Value))
            {
                // If this test also fails, the rows are mixed, so the header becomes null, the
                // indeterminate state, which IsSelected_AllToOne ignores.
                IsAllSelected.Value = false;
                return;
            }

            // 上記の場合以外の場合
            IsAllSelected.Value = null;
        }

        /// <summary>
        /// SelectAll を クリック時にその他の行のIsSelectedを切り替え
        /// </summary>
        /// <param name="isAllSelected"></param>
        private void IsSelected_AllToOne(bool? isAllSelected)
        {
            // 対象機器のIsSelectedが全てTRUEの場合
            if (isAllSelected == true)
            {
                // True selects only rows whose IsEnabled is true, and disabled rows keep their
                // state. Example: rows enabled, disabled, enabled, all clear, end as selected,
                // clear, selected. ToList supplies the List ForEach method.
                CalibrationListFirstData.ToList().ForEach(r =>
                {
                    if (r.IsEnabled.Value)
                    {
                        r.IsSelected.Value = true;
                    }
                }); // Inputで更新したDataGridの状態をUpdateで実施
                return;
            }

            // 対象機器のIsSelectedが全てFALSEの場合
            if (isAllSelected == false)
            {
                // False clears every row, enabled or not. A null header matches neither branch and
                // leaves the rows as they are.
                CalibrationListFirstData.ToList().ForEach(r => r.IsSelected.Value = false); // Inputで更新したDataGridの状態をUpdateで実施
            }
        }

        /// <summary>
        /// SelectAll を除く その他のDataGridRow IsSelectedのチェック状態切り替え時の処理
        /// </summary>
        private void SelectRowClicked()
        {
            // Counts the selected rows. The zero test comes before the full test, so an empty grid
            // (count 0, Count 0) gives false rather than true. Example: 3 rows with 2 selected
            // give count 2, which is neither 0 nor 3, so the header becomes null.
            int count = 0;

            foreach (var y in CalibrationListFirstData)
            {
                if (y.IsSelected.Value)
                {
                    count++;
                }
            }

            // DataGridのIsSelectedが全てFalseだった場合
            if (count == 0)
            {
                IsAllSelected.Value = false;
                return;
            }

            // DataGridのIsSelectが全てTrueだった場合
            if (count == CalibrationListFirstData.Count)
            {
                IsAllSelected.Value = true;
                return;
            }

            // 上記の場合以外の場合
            IsAllSelected.Value = null;
        }

        /// <summary>
        /// Command～Viewへの関数実行
        /// </summary>
        private void ConstructCalibrationControlFirstEnableModel()
        {
            // 初期表示時の処理
            Loaded = new ReactiveCommand().AddTo(_disposables);
            // IsEnableCalButton is created only here, so it stays null until Loaded executes, and
            // the two commands below check for null for that reason. Each execution of Loaded
            // replaces it with a new synchronized property.
            Loaded.Subscribe(() =>
            {
                // ゲイン調整ボタンクリック可・不可の切り替え（true：活性、false：非活性）
                IsEnableCalButton = _calControlEnableModel.IsEnableCalButton.ToReactivePropertyAsSynchronized(isEnable => isEnable.Value, ReactivePropertyMode.Default).AddTo(_disposables);

                //条件1：DataGridの全件についてゲイン調整ボタンがクリック可能
                //条件2：DataGridの選択件数が1件以上
                if ((IsAllSelected.Value != false) && (CalibrationListFirstData.Count > 0))
                {
                    // Enabled when the header is true or null, meaning at least one row is
                    // selected, and the grid is not empty. Example: 4 rows with 1 selected give a
                    // null header, so the button is enabled; a false header disables it.
                    IsEnableCalButton.Value = true;
                }
                else
                {
                    IsEnableCalButton.Value = false;
                }
            });

            // 対象機器のIsSelectedが全てFALSEの場合
            AllSelectedIsFalse = new ReactiveCommand().AddTo(_disposables);
            AllSelectedIsFalse.Subscribe(() =>
            {
                // Before Loaded has run the property does not exist, so this command then changes
                // nothing; the same holds for AllSelectedIsNotFalse.
                if (IsEnableCalButton != null)
                {
                    IsEnableCalButton.Value = false;
                }
            });

            // 対象機器のIsSelectedがTRUEの場合
            AllSelectedIsNotFalse = new ReactiveCommand().AddTo(_disposables);
            AllSelectedIsNotFalse.Subscribe(() =>
            {
                if (IsEnableCalButton != null)
                {
                    IsEnableCalButton.Value = true;
                }
            });

            // 全選択クリック可・不可の切り替え（true：活性、false：非活性）
            IsEnableSelectAll = _calControlEnableModel.IsEnableSelectAll.ToReactivePropertyAsSynchronized(isEnable => isEnable.Value, ReactivePropertyMode.Default).AddTo(_disposables);
        }

        /// <summary>
        /// DataGridのFlashボタンクリック処理を実施するCall Back用の変数
        /// </summary>
        /// <param name="modelInfo"></param>
        private void FlashClickCallback(object modelInfo)
        {
            // The row's IP address selects the credentials. Username and password are null when
            // the address is not in the configuration, and they are passed to Flashing as they
            // are.
            string ipAddress = (modelInfo as CalibrationListFirstInfo).Name.IpAddress.Value;
            string username = GetUsername(ipAddress);
            string password = GetPassword(ipAddress);

            _commonFlashModel.Flashing(ipAddress, username, password);
        }

        /// <summary>
        /// DataGridのSignalボタンクリック処理を実施するCall Back用の変数
        /// </summary>
        /// <param name="modelInfo"></param>
        private void SignalClickCallback(object modelInfo)
        {
            CalibrationListFirstInfo calibrationFirstInfo = modelInfo as CalibrationListFirstInfo;
            // The row's signal button stops taking clicks before the request. The callback given
            // to TestSignal waits one second and then makes the button clickable again.
            calibrationFirstInfo.IsHitTestVisibleSignal.Value = false;

            string ipAddress = calibrationFirstInfo.Name.IpAddress.Value;
            string username = GetUsername(ipAddress);
            string password = GetPassword(ipAddress);

            // The row's current TestSignal value is sent as the on/off flag.
            bool onOffFlag = calibrationFirstInfo.TestSignal.Value;

            // テスト信号処理
            _calibrationFirstSignalModel.TestSignal(ipAddress, username, password, onOffFlag, () =>
            {
                // The one-second Thread.Sleep blocks whichever thread TestSignal calls this
                // callback on.
                Thread.Sleep(1000);
                calibrationFirstInfo.IsHitTestVisibleSignal.Value = true;
            });
        }

        /// <summary>
        /// JSONからユーザ名を取得
        /// </summary>
        /// <param name="ipAddress"></param>
        /// <returns></returns>
        private string GetUsername(string ipAddress)
        {
            // JsonファイルからIPアドレスを検索
            AsJsonInfoSearch search = GetSearchInfo(ipAddress);
            if (search is null)
            {
                return null;
            }

            string username;

            // SameAsAdminがTrueの場合はデフォルト値の「admin」を採用
            if (search.Username.IsDefault == true)
            {
                // When IsDefault is true the name comes from the password model instead of the
                // configuration entry.
                username = _commonCryptokeyModel.Username();
            }
            else
            {
                username = search.Username.Username;
            }

            return username;
        }

        /// <summary>
        /// JSONから暗号化したパスワードを取得し、復号した後のパスワードを取得
        /// </summary>
        /// <param name="ipAddress"></param>
        /// <returns></returns>
        private string GetPassword(string ipAddress)
        {
            // JsonファイルからIPアドレスを検索
            AsJsonInfoSearch search = GetSearchInfo(ipAddress);
            if (search is null)
            {
                return null;
            }

            string decodedCryptokey;

            // SameAsAdminがTrueの場合はデフォルト値の「admin」を採用
            if (search.Cryptokey.SameAsAdmin == true)
            {
                // With SameAsAdmin true, the value of Cryptokey() is returned as the password
                // itself, with no decryption.
                decodedCryptokey = _commonCryptokeyModel.Cryptokey();
            }
            else
            {
                // Otherwise the same Cryptokey() value is the input for deriving the salt and IV
                // that decrypt the entry's stored value.
                _commonCryptokeyModel.GenKeyFromPassword(_commonCryptokeyModel.Cryptokey(), out byte[] passwordSalt, out byte[] passwordIv);

                // 取得したパスワードを復号
                decodedCryptokey = _commonCryptokeyModel.Decrypt(search.Cryptokey.Cryptokey, passwordSalt, passwordIv);
            }

            return decodedCryptokey;
        }

        /// <summary>
        /// IPアドレスからJsonの情報を取得
        /// </summary>
        /// <param name="ipAddress"></param>
        /// <returns></returns>
        private AsJsonInfoSearch GetSearchInfo(string ipAddress)
        {
            // Jsonファイル内が空の場合はnullを返却
            if (_readJsonInfo is null)
            {
                return null;
            }

            // JsonファイルからIPアドレスを検索
            foreach (AsJsonInfoSearch search in _readJsonInfo.Search)
            {
                // Plain string equality on the address. The first matching entry wins, and null is
                // returned when none matches.
                if (ipAddress == search.IpAddress)
                {
                    return search;
                }
            }

            return null;
        }
    }

    /// <summary>
    /// AsCalTopBlockFirstViewModelのDetach処理クラス
    /// </summary>
    public class CalTopBlockFirstDetachModelInfo : CommonDetachModelInfo
    {
        /// <inheritdoc />
        public override void DetachProc(object target)
        {
            // Target holds the instance stored in the constructor, so the cast is to this view
            // model type. The bound properties and commands are set to null here, but
            // CalibrationListFirstData and the callbacks are left in place.
            AsCalTopBlockFirstViewModel self = (AsCalTopBlockFirstViewModel)target;
            self.IsAllSelected = null;
            self.IsEnableCalButton = null;
            self.IsEnableSelectAll = null;
            self.Loaded = null;
            self.ClickSelectAll = null;
            self.ClickSelectRow = null;
            self.AllSelectedIsFalse = null;
            self.AllSelectedIsNotFalse = null;
        }
    }
}
