/*
 * Sends the update-on command to each selected device whose firmware upload succeeded and reports
 * when all have answered. Exec clears each row's IsSuccessExecSetUpdate and counts rows that are
 * selected and have IsSuccessExecMultipart. For each matching config entry it resolves the
 * credentials and sends one AsCgiManagerSet request setting "Update" to "on". Each reply sets the
 * success flag or an error status and decrements the shared count. At zero the finish callback
 * runs and IsFinishExecSetUpdate becomes true. The success flag set here decides which rows the
 * polling model polls.
 */
using Norvilia.Services;
using Reactive.Bindings;
using Reactive.Bindings.Extensions;
using System;
using System.Collections.Generic;
using System.Net;
using System.Reactive.Disposables;
using System.Threading;

namespace Norvilia.Models
{
    /// <summary>
    /// FirmwareExecSetUpdateModel（ファーム書換指示）
    /// </summary>
    public class FirmwareExecSetUpdateModel : IDisposable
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
        /// Set
        /// </summary>
        private AsCgiManagerSet[] _cgiSet;

        /// <summary>
        /// Timeout
        /// </summary>
        private const int KTimeout = 1000;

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
        public ReactiveProperty<bool> IsFinishExecSetUpdate { get; set; }
        #endregion

        #region コンストラクタ
        /// <summary>constructor</summary>
        /// <param name="firmwareModel"></param>
        /// <param name="jsonModel"></param>
        /// <param name="commonCryptokeyModel"></param>
        public FirmwareExecSetUpdateModel(FirmwareModel firmwareModel, CommonJsonModel jsonModel, CommonPasswordModel commonCryptokeyModel)
        {
            _firmwareModel = firmwareModel;
            _jsonModel = jsonModel;
            _commonCryptokeyModel = commonCryptokeyModel;

            // Registered in _disposables so the explicit IDisposable.Dispose releases it.
            IsFinishExecSetUpdate = new ReactiveProperty<bool>(false).AddTo(_disposables);
            IsFinishExecSetUpdate.Value = false;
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
        /// <param name="callbackFinish"></param>
        public void Exec(string pathOne, string pathTwo, string pathThree, Action callbackFinish)
        {
            // The callback is stored before any early return, so the latest caller's callback is
            // the one DecCountAll uses.
            _callbackFinish = callbackFinish;

            var firmwareInfoList = _firmwareModel.FirmwareData();
            var firmwareInfoArr = new FirmwareInfo[firmwareInfoList.Count];
            firmwareInfoList.CopyTo(firmwareInfoArr, 0);
            var readJsonInfo = _jsonModel.ReadConfigFile();
            // Without a readable config, Exec returns before touching any row; neither the
            // callback nor IsFinishExecSetUpdate fires.
            if (readJsonInfo == null)
            {
                return;
            }

            var countTarget = 0;

            foreach (var firmwareInfo in firmwareInfoList)
            {
                // Clearing every row's flag first means only rows that answer OK in this run are
                // polled afterwards.
                firmwareInfo.IsSuccessExecSetUpdate.Value = false;

                // Only rows whose upload succeeded are targeted; a selected row whose upload
                // failed is skipped and keeps its upload error status.
                if (firmwareInfo.IsSelected.Value && firmwareInfo.IsSuccessExecMultipart.Value)
                {
                    countTarget++;
                }
            }

            IsFinishExecSetUpdate.Value = false;

            // The count is set under the lock before any request is sent, so an early reply always
            // finds it in place.
            lock (_lockCountFinishAll)
            {
                _countFinishAll = countTarget;
            }

            // With no targets, Exec returns here, so the callback is not invoked and
            // IsFinishExecSetUpdate stays false.
            if (countTarget == 0)
            {
                return;
            }

            _cgiSet = new AsCgiManagerSet[countTarget];

            // Example: with rows A (selected, uploaded), B (selected, upload failed) and C
            // (selected, uploaded) and three matching entries, A uses slot 0, B is skipped but
            // still advances cnt, and C uses slot 1.
            int cnt = 0;
            int cntTarget = 0;
            foreach (var search in readJsonInfo.Search)
            {

                if ((pathOne == search.PathOne) &&
                    (pathTwo == search.PathTwo) &&
                    (pathThree == search.PathThree))
                {

                    // 処理対象か検査
                    if (firmwareInfoArr[cnt].IsSelected.Value == true && firmwareInfoArr[cnt].IsSuccessExecMultipart.Value == true)
                    {
                        string ipAddress = search.IpAddress;
                        string mac = search.MacAddress;

                        string user;
                        // The username and password are resolved exactly as in the upload step:
                        // either shared values or the entry's own, with its stored password
                        // decrypted using a key derived from the shared cryptokey.
                        if (search.Username.IsDefault == true)
                        {
                            user = _commonCryptokeyModel.Username();
                        }
                        else
                        {
                            user = search.Username.Username;
                        }

                        string pass;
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

                        // Completion is tracked only through the reply callback and the counter.
                        ExecMain(cntTarget, ipAddress, user, pass, firmwareInfoArr[cnt]);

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
        private void ExecMain(int cgiIdx, string ipAddress, string user, string pass, FirmwareInfo firmwareInfo)
        {
            InitSet(cgiIdx, ipAddress, user, pass);
            TrySet(cgiIdx, firmwareInfo);
        }

        /// <summary>SET初期化</summary>
        /// <param name="cgiIdx"></param>
        /// <param name="ipAddress"></param>
        /// <param name="user"></param>
        /// <param name="pass"></param>
        private void InitSet(int cgiIdx, string ipAddress, string user, string pass)
        {
            int timeout = KTimeout;
            // Each call replaces the slot's manager with one using the 1000 timeout, so nothing
            // carries over from an earlier Exec.
            _cgiSet[cgiIdx] = new AsCgiManagerSet(ipAddress, timeout, user, pass, false);
        }

        /// <summary>SET送信</summary>
        /// <param name="cgiIdx"></param>
        /// <param name="firmwareInfo"></param>
        private void TrySet(int cgiIdx, FirmwareInfo firmwareInfo)
        {
            string setType = "Update";
            // The request sets "Update" to "on"; the row is captured so the reply can be recorded
            // on it.
            _cgiSet[cgiIdx].Set(setType, "on", (statusCode) =>
            {
                ResponceSet(statusCode, firmwareInfo);
            });
        }

        /// <summary>SET応答受信</summary>
        /// <param name="statusCode"></param>
        /// <param name="firmwareInfo"></param>
        private void ResponceSet(HttpStatusCode statusCode, FirmwareInfo firmwareInfo)
        {
            // Only OK counts as success; a timeout, a 401 or any other status becomes "Other
            // error" with an Unknown internal state.
            if (statusCode == HttpStatusCode.OK)
            {
                // 成功
                firmwareInfo.IsSuccessExecSetUpdate.Value = true;
            }
            else
            {
                firmwareInfo.SrcIntStateType.Value = FirmwareInfo.StateTypeInternal.KIntState_Unknown;
                firmwareInfo.Status.Value = "Other error";
            }

            // Every reply path reaches the decrement, so each request counts once toward
            // completion.
            DecCountAll();
        }

        /// <summary>カウントデクリメント</summary>
        private void DecCountAll()
        {
            int countFinishAll;

            // The counter never goes below zero and is read under the lock; the completion work
            // runs outside it.
            lock (_lockCountFinishAll)
            {
                if (_countFinishAll > 0)
                {
                    _countFinishAll--;
                }

                countFinishAll = _countFinishAll;
            }

            // With 3 requests, the third reply brings the count to 0, calls the callback and then
            // sets IsFinishExecSetUpdate, so the callback runs before observers see true.
            if (countFinishAll == 0)
            {
                if (_callbackFinish != null)
                {
                    _callbackFinish();
                }

                IsFinishExecSetUpdate.Value = true;
            }
        }
        #endregion
    }
}
