/*
 * Backs the second calibration screen. It shows the device list from its list model, sends flash
 * requests and MIC gain changes for each row, and calls the group select model when the screen
 * loads. Each row action turns the row's IP address into a username and password from a
 * configuration snapshot read in the constructor. The password is decrypted unless the entry's
 * SameAsAdmin flag is true. MIC gain edits follow a fixed order: focus stores the current gain,
 * losing focus checks the range and puts back the stored value when the input is out of range, and
 * then the gain is sent. The up and down buttons send the current value directly.
 */
using System;
using System.Reactive.Disposables;
using Norvilia.Models;
using Norvilia.Services;
using Prism.Mvvm;
using Prism.Regions;
using Reactive.Bindings;
using Reactive.Bindings.Extensions;

/// <summary>
/// NorviliaのViewModel群
/// </summary>
#pragma warning disable 1587
namespace Norvilia.ViewModels
{
    /// <summary>
    /// CalTopBlock第二画面用ViewModel
    /// </summary>
    [RegionMemberLifetime(KeepAlive = false)]
    public class AsCalTopBlockSecondViewModel : BindableBase, IDisposable
    {
        /// <summary>
        /// 終了時にDisposeするリスト
        /// </summary>
        private readonly CompositeDisposable _disposables = new CompositeDisposable();

        /// <summary>
        /// [3-2]Calibrationの機器一覧Modelクラス
        /// </summary>
        private readonly CalibrationListSecondModel _calibrationListSecondModel;

        /// <summary>
        /// [3-2]Calibrationのグループツリー・グループ選択に関するModelクラス
        /// </summary>
        private readonly GroupSelectModel _groupSelectModel;

        /// <summary>
        /// [3-2]Calibrationのパスワード処理のModelクラス
        /// </summary>
        private readonly CommonPasswordModel _commonCryptokeyModel;

        /// <summary>
        /// [3-2]Calibrationのフラッシュ処理のModelクラス
        /// </summary>
        private readonly CommonFlashModel _commonFlashModel;

        /// <summary>
        /// [3-2]CalibrationのCommonJsonModelクラス
        /// </summary>
        private readonly CommonJsonModel _jsonModel;

        /// <summary>
        /// [3-2]Calibrationのゲイン調整Modelクラス
        /// </summary>
        private readonly CalibrationSecondGainModel _calibrationSecondGainModel;

        /// <summary>
        /// [3-2]CalibrationのreadJsonInfo情報を格納
        /// </summary>
        private AsJsonInfo _readJsonInfo;

        /// <summary>
        /// [3-2]Calibrationの各クラスのDetach処理
        /// </summary>
        private readonly CommonLayerZeroDetachModel _commonDetachModel;

        /// <summary>
        /// [3-2]機器一覧
        /// </summary>
        public ReactiveCollection<CalibrationListSecondInfo> CalibrationListSecondData { get; set; }

        /// <summary>
        /// [3-2]初期表示時の処理
        /// </summary>
        public ReactiveCommand Loaded { get; set; }

        /// <summary>
        /// [3-2]DataGridのFlashボタンクリック処理を実施するCall Back用の変数
        /// </summary>
        public Action<object> CallbackFlashClick => FlashClickCallback;

        /// <summary>
        /// [3-2]DataGridのMICゲインテキストボックスにフォーカスが当たった時に格納する処理を実施するCall Back用の変数
        /// </summary>
        public Action<object> CallbackMicGainGotFocus => MicGainGotFocusCallback;

        /// <summary>
        /// [3-2]DataGridのMICゲインテキストボックスのフォーカスが外れた時に格納する処理を実施するCall Back用の変数
        /// </summary>
        public Action<object, int?, int?> CallbackMicGainLostFocus => MicGainLostFocusCallback;

        /// <summary>
        /// [3-2]DataGridのMICゲインテキストボックスのDownボタンクリック時に処理を実施するCall Back用の変数
        /// </summary>
        public Action<object> CallbackMicGainDownButton => MicGainDownButtonCallback;

        /// <summary>
        /// [3-2]DataGridのMICゲインテキストボックスのUpボタンクリック時に処理を実施するCall Back用の変数
        /// </summary>
        public Action<object> CallbackMicGainUpButton => MicGainUpButtonCallback;

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="calibrationListSecondModel"></param>
        /// <param name="groupSelectModel"></param>
        /// <param name="commonCryptokeyModel"></param>
        /// <param name="commonFlashModel"></param>
        /// <param name="jsonModel"></param>
        /// <param name="calibrationSecondGainModel"></param>
        /// <param name="commonDetachModel"></param>
        public AsCalTopBlockSecondViewModel(CalibrationListSecondModel calibrationListSecondModel, GroupSelectModel groupSelectModel, CommonPasswordModel commonCryptokeyModel, CommonFlashModel commonFlashModel, CommonJsonModel jsonModel, CalibrationSecondGainModel calibrationSecondGainModel, CommonLayerZeroDetachModel commonDetachModel)
        {
            // メモリに無駄に確保されている領域を解放し、メモリの使用量を削減する
            GC.Collect();
            GC.WaitForPendingFinalizers();
            // WaitForPendingFinalizers lets pending finalizers run, so this second collection can
            // reclaim the objects they released.
            GC.Collect();

            _groupSelectModel = groupSelectModel;
            _commonCryptokeyModel = commonCryptokeyModel;
            _commonFlashModel = commonFlashModel;
            _jsonModel = jsonModel;
            _calibrationSecondGainModel = calibrationSecondGainModel;

            // Read only here. Every credential lookup searches this snapshot, and a null result
            // makes them all return null.
            _readJsonInfo = _jsonModel.ReadConfigFile(null);

            _calibrationListSecondModel = calibrationListSecondModel;

            // 機器一覧のQueryからViewへの表示
            ConstructCalibrationListSecondModel();

            // 初期表示時の処理
            Loaded = new ReactiveCommand().AddTo(_disposables);
            Loaded.Subscribe(() =>
            {
                // Each execution of Loaded calls SelectedTree with null on the shared group select
                // model.
                _groupSelectModel.SelectedTree(null);
            });

            _commonDetachModel = commonDetachModel;

            // 0番レイヤのDetachクラスのリストに自画面のDetachクラスを追加
            CalTopBlockSecondDetachModelInfo targetDetachInfo = new CalTopBlockSecondDetachModelInfo()
            {
                Target = this
            };
            // The shared detach model holds this instance as Target, and
            // CalTopBlockSecondDetachModelInfo casts it back when its DetachProc runs.
            _commonDetachModel.DetachList.Add(targetDetachInfo);
        }

        /// <summary>
        /// Dispose処理
        /// </summary>
        void IDisposable.Dispose()
        {
            // Only the Loaded command is registered with _disposables, so that is all this
            // disposes.
            _disposables.Dispose();
        }

        /// <summary>
        /// 機器一覧のQueryからViewへの表示
        /// </summary>
        private void ConstructCalibrationListSecondModel()
        {
            // Rows are used as the list model returns them. The gain and flash callbacks receive
            // these row objects from the grid.
            CalibrationListSecondData = _calibrationListSecondModel.CalibrationListSecondData();
        }

        /// <summary>
        /// DataGridのFlashボタンクリック処理を実施するCall Back用の変数
        /// </summary>
        /// <param name="modelInfo"></param>
        private void FlashClickCallback(object modelInfo)
        {
            // Passwordの処理部分
            string ipAddress = (modelInfo as CalibrationListSecondInfo).Name.IpAddress.Value;
            // Both values are null when the address is not in the configuration, and they are
            // passed to Flashing as they are.
            string username = GetUsername(ipAddress);
            string password = GetPassword(ipAddress);

            _commonFlashModel.Flashing(ipAddress, username, password);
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
                // Otherwise Cryptokey() is the input for deriving the salt and IV that decrypt the
                // entry's stored value.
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

        /// <summary>
        /// DataGridのMICゲインテキストボックスにフォーカスが当たった時に格納する処理を実施するCall Back用の変数
        /// </summary>
        /// <param name="modelInfo"></param>
        private void MicGainGotFocusCallback(object modelInfo)
        {
            CalibrationListSecondInfo info = modelInfo as CalibrationListSecondInfo;
            // The value stored on focus is the fallback that ValidationMicGain restores when the
            // typed value is out of range.
            info.MicGainStored.Value = info.GainSetting.Value;
        }

        /// <summary>
        /// DataGridのMICゲインテキストボックスのフォーカスが外れた時に格納する処理を実施するCall Back用の変数
        /// </summary>
        /// <param name="modelInfo"></param>
        /// <param name="min"></param>
        /// <param name="max"></param>
        private void MicGainLostFocusCallback(object modelInfo, int? min, int? max)
        {
            // Validation runs before MicGainCallbackMain so that an out-of-range value is replaced
            // before it is sent. Example: with min 0, max 20 and a stored 10, typing 25 sets
            // GainSetting back to 10, and SetGain then sends 10.
            ValidationMicGain(modelInfo, min, max);

            MicGainCallbackMain(modelInfo);
        }

        /// <summary>
        /// DataGridのMICゲインテキストボックスのDownボタンクリック時に処理を実施するCall Back用の変数
        /// </summary>
        /// <param name="modelInfo"></param>
        private void MicGainDownButtonCallback(object modelInfo)
        {
            // The up and down buttons send GainSetting without the min/max check that the
            // focus-loss path applies.
            MicGainCallbackMain(modelInfo);
        }

        /// <summary>
        /// DataGridのMICゲインテキストボックスのUpボタンクリック時に処理を実施するCall Back用の変数
        /// </summary>
        /// <param name="modelInfo"></param>
        private void MicGainUpButtonCallback(object modelInfo)
        {
            MicGainCallbackMain(modelInfo);
        }

        /// <summary>
        /// DataGridのMICゲインテキストボックスにフォーカスが外れる・Downボタン・Upボタン共通の処理を実施するCall Back用の変数
        /// </summary>
        /// <param name="modelInfo"></param>
        private void MicGainCallbackMain(object modelInfo)
        {
            // Passwordの処理部分
            CalibrationListSecondInfo info = modelInfo as CalibrationListSecondInfo;

            string ipAddress = info.Name.IpAddress.Value;
            string username = GetUsername(ipAddress);
            string password = GetPassword(ipAddress);

            // DataGridから入力したGain値を取得
            int micGain = info.GainSetting.Value;

            // The gain is sent whether or not it changed. The credentials may be null when the
            // address is not in the configuration.
            _calibrationSecondGainModel.SetGain(ipAddress, username, password, micGain);
        }

        /// <summary>
        /// [3-2]DataGridのMICゲインテキストボックスのフォーカスが外れた時に最小値・最大値のチェックを実施する処理
        /// </summary>
        /// <param name="modelInfo"></param>
        /// <param name="min"></param>
        /// <param name="max"></param>
        private void ValidationMicGain(object modelInfo, int? min, int? max)
        {
            // If either bound is missing, no check is made, and the typed value is kept and then
            // sent.
            if (!min.HasValue || !max.HasValue)
            {
                return;
            }

            int iMin = min.Value;
            int iMax = max.Value;

            CalibrationListSecondInfo calibrationSecondInfo = modelInfo as CalibrationListSecondInfo;
            int gain = calibrationSecondInfo.GainSetting.Value;

            // Both bounds are inclusive. With min 0 and max 20, the values 0 and 20 pass, while -1
            // and 21 are put back to the stored value.
            if ((iMin > gain) || (gain > iMax))
            {
                calibrationSecondInfo.GainSetting.Value = calibrationSecondInfo.MicGainStored.Value;
            }
        }
    }

    /// <summary>
    /// AsCalTopBlockSecondViewModelのDetach処理クラス
    /// </summary>
    public class CalTopBlockSecondDetachModelInfo : CommonDetachModelInfo
    {
        /// <inheritdoc />
        public override void DetachProc(object target)
        {
            AsCalTopBlockSecondViewModel self = (AsCalTopBlockSecondViewModel)target;
            // Only Loaded is cleared here; the device list and the callbacks stay on the instance.
            self.Loaded = null;
        }
    }
}
