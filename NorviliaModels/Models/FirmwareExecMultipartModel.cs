/*
 * Uploads a firmware file to each selected device with a multipart POST and reports when all
 * uploads have answered. Exec marks the selected rows as uploading and sets a shared pending
 * count. For each matching config entry it resolves the credentials and starts one
 * AsCgiManagerMultipart post. Each reply records success or a failure status on its row and
 * decrements the count. At zero the finish callback runs and IsFinishExecMultipart becomes true.
 * The IsSuccessExecMultipart flag set here is what the set-update step later uses to pick its
 * rows.
 */
using Norvilia.Services;
using Reactive.Bindings;
using Reactive.Bindings.Extensions;
using System;
using System.Net;
using System.Reactive.Disposables;
using System.Threading;

namespace Norvilia.Models
{
    /// <summary>
    /// FirmwareExecMultipartModel（ファームファイル送付）
    /// </summary>
    public class FirmwareExecMultipartModel : IDisposable
    {
        #region メンバ変数
        /// <summary>
        /// normal firmware
        /// </summary>
        private readonly FirmwareModel _firmwareModel;

        /// <summary>
        /// json
        /// </summary>
        protected readonly CommonJsonModel _jsonModel;

        /// <summary>
        /// cryptky
        /// </summary>
        private readonly CommonPasswordModel _commonCryptokeyModel;

        /// <summary>
        /// Multipart
        /// </summary>
        private AsCgiManagerMultipart[] _cgiMultipart;

        /// <summary>
        /// 書き込み用タイムアウト
        /// </summary>
        private const int KTimeoutWriteBuf = 30000;

        /// <summary>
        /// 応答再開用タイムアウト
        /// </summary>
        private const int KTimeoutResponse = 150000;

        /// <summary>
        /// 終了完了数
        /// </summary>
        protected int _countFinishAll;

        /// <summary>
        /// disposables
        /// </summary>
        private readonly CompositeDisposable _disposables = new CompositeDisposable();

        /// <summary>
        /// 終了コールバック
        /// </summary>
        private Action _callbackFinish;

        /// <summary>
        /// lock:countFinishAll
        /// </summary>
        protected readonly object _lockCountFinishAll = new object();
        #endregion

        #region プロパティ
        /// <summary>終了通知：ReactiveProperty</summary>
        public ReactiveProperty<bool> IsFinishExecMultipart { get; set; }
        #endregion

        #region コンストラクタ
        /// <summary>constructor</summary>
        /// <param name="firmwareModel"></param>
        /// <param name="jsonModel"></param>
        /// <param name="commonCryptokeyModel"></param>
        public FirmwareExecMultipartModel(FirmwareModel firmwareModel, CommonJsonModel jsonModel, CommonPasswordModel commonCryptokeyModel)
        {
            _firmwareModel = firmwareModel;
            _jsonModel = jsonModel;
            _commonCryptokeyModel = commonCryptokeyModel;

            // The property is registered in _disposables so Dispose releases it; Dispose is an
            // explicit interface implementation, so it is only reachable through an IDisposable
            // reference.
            IsFinishExecMultipart = new ReactiveProperty<bool>(false).AddTo(_disposables);
            IsFinishExecMultipart.Value = false;
        }
        #endregion

        #region 解放処理用
        /// <summary>解放する</summary>
        void IDisposable.Dispose()
        {
            _disposables.Dispose();
        }
        #endregion

        #region Exec
        /// <summary>Exec</summary>
        /// <param name="pathOne"></param>
        /// <param name="pathTwo"></param>
        /// <param name="pathThree"></param>
        /// <param name="filePath"></param>
        /// <param name="callbackFinish"></param>
        public void Exec(string pathOne, string pathTwo, string pathThree, string filePath, Action callbackFinish)
        {
            // The callback is stored before any early return, so the latest caller's callback is
            // the one DecCountAll invokes.
            _callbackFinish = callbackFinish;

            // The array copy gives indexed access to the rows in list order, which the
            // config-entry loop below relies on.
            var firmwareInfoList = _firmwareModel.FirmwareData();
            var firmwareInfoArr = new FirmwareInfo[firmwareInfoList.Count];
            firmwareInfoList.CopyTo(firmwareInfoArr, 0);
            var readJsonInfo = _jsonModel.ReadConfigFile();
            // Without a readable config, Exec returns before resetting any row, so neither the
            // callback nor IsFinishExecMultipart fires.
            if (readJsonInfo == null)
            {
                return;
            }

            var countTarget = 0;

            foreach (var firmwareInfo in firmwareInfoList)
            {
                // Every row's success flag is cleared, selected or not, so only replies from this
                // run can set it again.
                firmwareInfo.IsSuccessExecMultipart.Value = false;

                // Only selected rows are counted and shown as "Uploading"; unselected rows keep
                // their previous Status text.
                if (firmwareInfo.IsSelected.Value)
                {
                    firmwareInfo.Status.Value = "Uploading";
                    countTarget++;
                }
            }

            IsFinishExecMultipart.Value = false;

            // The count is set under the lock before any post starts, so an early reply cannot
            // decrement a counter that has not yet been set.
            lock (_lockCountFinishAll)
            {
                _countFinishAll = countTarget;
            }

            // With nothing selected, Exec returns here; IsFinishExecMultipart stays false and the
            // callback is not invoked.
            if (countTarget == 0)
            {
                return;
            }

            // There is one post manager per selected row, and the slot indices 0..countTarget-1
            // are handed out by cntTarget below.
            _cgiMultipart = new AsCgiManagerMultipart[countTarget];

            // cnt advances on each config entry that matches the three paths, so the n-th matching
            // entry is taken to be the n-th firmware row, while cntTarget advances only for
            // selected rows. Example: with rows A (selected), B (not selected) and C (selected),
            // entry 1 uses row A and slot 0, entry 2 is skipped but moves cnt, and entry 3 uses
            // row C and slot 1.
            int cnt = 0;
            int cntTarget = 0;
            foreach (var search in readJsonInfo.Search)
            {

                // Entries for other path combinations are skipped without advancing cnt.
                if ((pathOne == search.PathOne) &&
                    (pathTwo == search.PathTwo) &&
                    (pathThree == search.PathThree))
                {

                    // 処理対象か検査
                    if (firmwareInfoArr[cnt].IsSelected.Value == true)
                    {
                        string ipAddress = search.IpAddress;
                        string mac = search.MacAddress;

                        string user;
                        // IsDefault means the device uses the shared username from the password
                        // model instead of its own.
                        if (search.Username.IsDefault == true)
                        {
                            user = _commonCryptokeyModel.Username();
                        }
                        else
                        {
                            user = search.Username.Username;
                        }

                        string pass;
                        // SameAsAdmin uses the shared cryptokey directly as the password;
                        // otherwise an IV and key are derived from that shared cryptokey and used
                        // to decrypt the value stored for this entry.
                        if (search.Cryptokey.SameAsAdmin == true)
                        {
                            pass = _commonCryptokeyModel.Cryptokey();
                        }
                        else
                        {
                            // パスワードを生成
                            _commonCryptokeyModel.GenKeyFromPassword(_commonCryptokeyModel.Cryptokey(), out byte[] tagIv, out byte[] tagKey);
                            pass = _commonCryptokeyModel.Decrypt(search.Cryptokey.Cryptokey, tagIv, tagKey);
                        }

                        // Completion is tracked through the counter and the reply callback, not
                        // through this call's return.
                        ExecMain(cntTarget, ipAddress, user, pass, firmwareInfoArr[cnt], filePath);

                        cntTarget++;
                    }

                    cnt++;
                }
            }
        }

        /// <summary>Exec メイン</summary>
        /// <param name="cgiIdx"></param>
        /// <param name="ipAddress"></param>
        /// <param name="user"></param>
        /// <param name="pass"></param>
        /// <param name="firmwareInfo"></param>
        /// <param name="filePath"></param>
        private void ExecMain(int cgiIdx, string ipAddress, string user, string pass, FirmwareInfo firmwareInfo, string filePath)
        {
            // InitPost must run first because TryPost reads the slot that InitPost fills.
            InitPost(cgiIdx, ipAddress, user, pass);
            TryPost(cgiIdx, firmwareInfo, filePath);
        }

        /// <summary>POST初期化</summary>
        /// <param name="cgiIdx"></param>
        /// <param name="ipAddress"></param>
        /// <param name="user"></param>
        /// <param name="pass"></param>
        private void InitPost(int cgiIdx, string ipAddress, string user, string pass)
        {
            int timeoutWriteBuf = KTimeoutWriteBuf;
            int timeoutResponse = KTimeoutResponse;
            // A new manager replaces whatever the slot held; the write-buffer timeout 30000 and
            // the response timeout 150000 are passed as given.
            _cgiMultipart[cgiIdx] = new AsCgiManagerMultipart(ipAddress, timeoutWriteBuf, timeoutResponse, user, pass);
        }

        /// <summary>POST送信</summary>
        /// <param name="cgiIdx"></param>
        /// <param name="firmwareInfo"></param>
        /// <param name="filePath"></param>
        private void TryPost(int cgiIdx, FirmwareInfo firmwareInfo, string filePath)
        {
            string postType = "versionup";
            // The "versionup" post sends the file at filePath; the callback receives only the
            // status code, so the row is captured here.
            _cgiMultipart[cgiIdx].Post(postType, filePath, (statusCode) =>
            {
                ResponcePost(statusCode, firmwareInfo);
            });
        }

        /// <summary>POST応答受信</summary>
        /// <param name="statusCode"></param>
        /// <param name="firmwareInfo"></param>
        private void ResponcePost(HttpStatusCode statusCode, FirmwareInfo firmwareInfo)
        {
            // UPしたファームファイルのチェックサムを計算するのでタイムアウトしても最後まで実行すること
            if (statusCode == HttpStatusCode.OK)
            {
                // 成功
                firmwareInfo.IsSuccessExecMultipart.Value = true;

            }
            else if (statusCode == HttpStatusCode.RequestTimeout)
            {
                // タイムアウト
                firmwareInfo.SrcIntStateType.Value = FirmwareInfo.StateTypeInternal.KIntState_Timeout;
                // Both the internal state and the Status text record the timeout;
                // IsSuccessExecMultipart stays false from the reset in Exec.
                firmwareInfo.Status.Value = "Timeout";
            }
            else
            {
                // Any other status, 401 included, is reported as an unknown error.
                firmwareInfo.SrcIntStateType.Value = FirmwareInfo.StateTypeInternal.KIntState_Unknown;
                firmwareInfo.Status.Value = "Other error";
            }

            // Every reply path reaches the decrement, so each started post counts exactly once
            // toward completion.
            DecCountAll();
        }

        /// <summary>カウントデクリメント</summary>
        private void DecCountAll()
        {
            int countFinishAll;

            // The counter never goes below zero and is read under the lock; the callback and the
            // property update run outside it.
            lock (_lockCountFinishAll)
            {
                if (_countFinishAll > 0)
                {
                    _countFinishAll--;
                }

                countFinishAll = _countFinishAll;
            }

            // With 2 uploads, the first reply leaves 1 and does nothing; the second leaves 0,
            // calls the callback and then sets IsFinishExecMultipart, so the callback runs before
            // observers see true.
            if (countFinishAll == 0)
            {
                if (_callbackFinish != null)
                {
                    _callbackFinish();
                }

                IsFinishExecMultipart.Value = true;
            }
        }
        #endregion
    }
}
