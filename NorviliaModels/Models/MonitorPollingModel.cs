/*
 * Polls the monitor rows built by MonitorGenListModel, with a 1000 ms interval given to
 * AsPollingManager. StartPolling first stops any running round and resets the CGI inquiry array.
 * It then stores the path levels and a config snapshot as a Param and starts the manager, whose
 * callback is Exec. Each round pairs the n-th monitor row with the n-th config entry that matches
 * the path levels, resolves credentials and runs five TryInq_ steps for that row. The FinishRow
 * override turns a row's results into signal, enable and level values. Two shared values
 * coordinate threads: _doPolling marks a round in progress until FinishAll clears it, and
 * _countFinishAll holds the count that ExecTask waits on until it reaches zero.
 */
using Norvilia.Services;

using System.Collections.Generic;
using System.Threading.Tasks;
using System.Threading;

namespace Norvilia.Models
{
    /***************************************************************************************************/
    /// <summary>
    ///     モニターポーリングモデルクラス
    /// </summary>
    /***************************************************************************************************/
    public class MonitorPollingModel : MonitorCgiInqComModel
    {
        /// <summary>
        /// Handed to AsPollingManager as its interval in the constructor.
        /// </summary>
        const int KInterval = 1000;           // ポーリング周期[ms]

        /***********************************************************************************************/
        public class Param
        {
            /// <summary>
            /// A Param is what SetParam hands to the polling manager and what Exec checks for.
            /// readJsonInfo is the config as read at StartPolling, so later config edits are not
            /// seen until polling is restarted.
            /// </summary>
            public string pathOne;
            public string pathTwo;
            public string pathThree;
            public AsJsonInfo readJsonInfo;
        }
        /***********************************************************************************************/

        private AsPollingManager _pollingManager;       // ポーリング管理インスタンス
        /// <summary>
        /// True from the moment Exec begins a round until FinishAll clears it. Wait spins on this
        /// flag.
        /// </summary>
        private bool _doPolling;                       // ポーリング実施フラグ
        /// <summary>
        /// Guards _doPolling, which is read and written from the polling callback and from callers
        /// of FinishPolling.
        /// </summary>
        private readonly object _lockDoPolling = new object();  // ポーリング実施フラグのロックオブジェクト

        /***********************************************************************************************/
        /// <summary>
        ///     コンストラクタ
        /// </summary>
        /// <param name="monitorModel">                 モニターモデルインスタンス              </param>
        /// <param name="jsonModel">                    共通Jsonモデルインスタンス              </param>
        /// <param name="commonCryptokeyModel">　　      共通暗号キーモデルインスタンス          </param>
       
        /***********************************************************************************************/
        public MonitorPollingModel(
            MonitorModel monitorModel,
            CommonJsonModel jsonModel,
            CommonPasswordModel commonCryptokeyModel)
            : base(
                  monitorModel,
                  jsonModel,
                  commonCryptokeyModel)
        {
            // ポーリング管理インスタンス生成
            int interval = KInterval;       // ポーリング周期[ms]
            // Exec is the per-tick callback. The object it receives is expected to be the Param
            // given to _pollingManager.SetParam, and Exec skips anything else.
            _pollingManager = new AsPollingManager(interval, (param) =>
            {
                Exec(param);
            }, null);
        }

        /***********************************************************************************************/
        /// <summary>
        ///     タイプ取得
        /// </summary>
        /// <returns>  モニタリングCGI照会通信モデルの方式種類  </returns>
        /***********************************************************************************************/
        public override CgiInqType Type()
        {
            // Marks this model's inquiry style as polling.
            return CgiInqType.KCgiInq_Polling;
        }

        /***********************************************************************************************/
        /// <summary>
        ///     ポーリング開始
        /// </summary>
        /// <param name="pathOne">                      第1階層名                               </param>
        /// <param name="pathTwo">                      第2階層名                               </param>
        /// <param name="pathThree">                    第3階層名                               </param>
        /***********************************************************************************************/
        public void StartPolling(string pathOne, string pathTwo, string pathThree)
        {
            // ポーリング待ち
            FinishPolling();

            // CGI照会
            _cgiInq = null;

            // パラメーター設定
            SetParam(pathOne, pathTwo, pathThree);

            // ポーリング開始
            _pollingManager.Start();
        }
        
        /***********************************************************************************************/
        /// <summary>
        ///     ポーリング終了
        /// </summary>
        /***********************************************************************************************/
        public void FinishPolling()
        {
            // Finish is asked to stop further ticks. Wait then blocks until a round already in
            // progress clears _doPolling, so StartPolling can reset _cgiInq without a round still
            // using it.
            _pollingManager.Finish();
            Wait();
        }

        /***********************************************************************************************/
        /// <summary>
        ///     パラメーター設定
        /// </summary>
        /// <param name="pathOne">                      第1階層名                               </param>
        /// <param name="pathTwo">                      第2階層名                               </param>
        /// <param name="pathThree">                    第3階層名                               </param>
        /***********************************************************************************************/
        private void SetParam(string pathOne, string pathTwo, string pathThree)
        {
            // configファイル読込
            AsJsonInfo readJsonInfo = _jsonModel.ReadConfigFile(null);     // Jsonファイル読み込み処理
            // If the config cannot be read, no new Param is handed to the manager, and
            // StartPolling still starts the manager afterwards.
            if (readJsonInfo == null)
            {
                return;
            }

            // パラメーター設定
            Param param = new Param();
            param.pathOne = pathOne;
            param.pathTwo = pathTwo;
            param.pathThree = pathThree;
            param.readJsonInfo = readJsonInfo;

            // The Param is kept only in the manager, not in a field of this class. Exec gets it
            // back as its argument and checks its type.
            _pollingManager.SetParam(param);
        }

        /***********************************************************************************************/
        /// <summary>
        ///     実行処理
        /// </summary>
        /// <param name="param">                        パラメーター                            </param>
        /***********************************************************************************************/
        private void Exec(object param)
        {
            // ポーリング待ち
            Wait();
            // Wait comes first, so a tick that arrives while the previous round is still marked
            // running waits for that round. An empty monitor list or a non-Param argument ends the
            // tick before _doPolling is set, so such a tick needs no FinishAll.
            if (_monitorModel.MonitorData().Count == 0) { return; }
            if (!(param is Param)) { return; }

            // Set before any request goes out, so FinishPolling and the next tick wait for this
            // round until FinishAll clears the flag.
            lock (_lockDoPolling) { _doPolling = true; }

            Param paramTemp = param as Param;
            ExecMain(paramTemp.pathOne, paramTemp.pathTwo, paramTemp.pathThree, paramTemp.readJsonInfo);
        }

        /***********************************************************************************************/
        /// <summary>
        ///     メイン処理
        /// </summary>
        /// <param name="pathOne">                      第1階層名                               </param>
        /// <param name="pathTwo">                      第2階層名                               </param>
        /// <param name="pathThree">                    第3階層名                               </param>
        /// <param name="readJsonInfo">                 Jsonファイル情報                        </param>
        /***********************************************************************************************/
        private void ExecMain(string pathOne, string pathTwo, string pathThree, AsJsonInfo readJsonInfo)
        {
            // The work runs on a pool task, but task.Wait blocks the polling callback until
            // ExecTask returns, so one tick lasts as long as the whole round.
            Task task = Task.Run(()  =>
            {
                ExecTask(pathOne, pathTwo, pathThree, readJsonInfo);
            });

            // 処理完了待ち
            task.Wait();
        }

        /***********************************************************************************************/
        /// <summary>
        ///     Task処理
        /// </summary>
        /// <param name="pathOne">                      第1階層名                               </param>
        /// <param name="pathTwo">                      第2階層名                               </param>
        /// <param name="pathThree">                    第3階層名                               </param>
        /// <param name="readJsonInfo">                 Jsonファイル情報                        </param>
        /***********************************************************************************************/
        private void ExecTask(string pathOne, string pathTwo, string pathThree, AsJsonInfo readJsonInfo)
        {
            // リスト一括取得処理
            UpdateList(pathOne, pathTwo, pathThree, readJsonInfo);

            // ExecTask returns only once _countFinishAll reads zero, checked every 100 ms.
            // FinishRow calls DecCountAll, and an empty round sets the count to zero in
            // UpdateList. For example, with 3 rows the count starts at 3 and the loop keeps
            // sleeping until it reads 0.
            while (true)
            {
                int countAll;
                lock (_lockCountFinishAll) { countAll = _countFinishAll; }      // 一括取得完了フラグ
                if (countAll == 0) { break; }
                Thread.Sleep(100);
            }
        }

        /***********************************************************************************************/
        /// <summary>
        ///     リスト一括取得
        /// </summary>
        /// <param name="pathOne">                      第1階層名                               </param>
        /// <param name="pathTwo">                      第2階層名                               </param>
        /// <param name="pathThree">                    第3階層名                               </param>
        /// <param name="readJsonInfo">                 Jsonファイル情報                        </param>
        /***********************************************************************************************/
        private void UpdateList(string pathOne, string pathTwo, string pathThree, AsJsonInfo readJsonInfo)
        {
            // Rows are copied to an array, so the loop indexes a fixed snapshot even if the shared
            // list is rebuilt while requests are out.
            var monitorList = _monitorModel.MonitorData();  // モニタリストリスト

            // モニタリストをコピー
            MonitorInfo[] monitorArray = new MonitorInfo[monitorList.Count];
            monitorList.CopyTo(monitorArray, 0);

            // CGI照会インスタンス
            if (_cgiInq == null)
            {
                // _cgiInq is sized only when it is null, which is the first round after
                // StartPolling; later rounds reuse the array. Its length is the number of config
                // entries matching the three levels, so 4 matches give 4 slots, each starting as
                // null.
                int cgiNum = 0;
                foreach (var search in readJsonInfo.Search)
                {
                    if (pathOne == search.PathOne && pathTwo == search.PathTwo && pathThree == search.PathThree)
                    {
                        cgiNum++;
                    }
                }

                // CGI照会インスタンス生成
                _cgiInq = new AsCgiManagerInq[cgiNum];
                for (int i = 0; i < cgiNum; i++)
                {
                    _cgiInq[i] = null;
                }
            }

            // Only rows paired with a matching entry get requests, so only they are counted; the
            // count is set before any request goes out, and an empty round finishes here.
            int rowNum = System.Math.Min(monitorArray.Length, _cgiInq.Length);
            lock (_lockCountFinishAll) { _countFinishAll = rowNum; }
            if (rowNum == 0) { FinishAll(); return; }

            // cgiIdx counts matching entries only, so the n-th matching entry, the n-th row and
            // slot n of _cgiInq go together. This relies on the rows having been built from the
            // same filter in the same order.
            int cgiIdx = 0;       // リスト取得配列インデックス
            foreach (var search in readJsonInfo.Search)
            {
                if (pathOne == search.PathOne && pathTwo == search.PathTwo && pathThree == search.PathThree)
                {
                    string ipAddress = search.IpAddress;  // IPアドレス
                    string macAddress = search.MacAddress;// Macアドレス

                    // Username
                    string user;             // User名
                    // IsDefault selects the shared username from the password model instead of the
                    // entry's own.
                    if (search.Username.IsDefault == true) { user = _commonCryptokeyModel.Username(); }
                    else { user = search.Username.Username; }

                    // Cryptokey
                    string pass;             // Pass名（暗号化）
                    // With SameAsAdmin set, the shared Cryptokey value is passed on as it is.
                    // Otherwise a key and IV are derived from that shared value and used to
                    // decrypt the entry's own Cryptokey, so each entry's stored value depends on
                    // the shared one.
                    if (search.Cryptokey.SameAsAdmin == true) { pass = _commonCryptokeyModel.Cryptokey(); }
                    else
                    {
                        byte[] key = new byte[0];
                        byte[] iv = new byte[0];
                        _commonCryptokeyModel.GenKeyFromPassword(_commonCryptokeyModel.Cryptokey(), out key, out iv);
                        pass = _commonCryptokeyModel.Decrypt(search.Cryptokey.Cryptokey, key, iv);
                    }

                    // Stops once the matching entries outnumber the rows. For example, 4 matches
                    // and 3 rows handle indexes 0 to 2 only, in line with the count of 3 set
                    // above.
                    if (cgiIdx >= monitorArray.Length) { break; }

                    GetListMain(cgiIdx, ipAddress, user, pass, macAddress, pathOne, pathTwo, pathThree, monitorArray[cgiIdx]);
                    cgiIdx++;
                }
            }
        }

        /***********************************************************************************************/
        /// <summary>
        ///     リスト取得処理
        /// </summary> 
        /// <param name="cgiIdx">                       CGIインスタンス配列インデックス         </param>
        /// <param name="ipAddress">                    IPアドレス                              </param>
        /// <param name="user">                         User名                                  </param>
        /// <param name="pass">                         Password名                              </param>
        /// <param name="macAddress">                   Macアドレス                             </param>
        /// <param name="pathOne">                      第1階層名                               </param>
        /// <param name="pathTwo">                      第2階層名                               </param>
        /// <param name="pathThree">                    第3階層名                               </param>
        /***********************************************************************************************/
        private void GetListMain(int cgiIdx, string ipAddress, string user, string pass, string macAddress, string pathOne, string pathTwo, string pathThree, MonitorInfo monitorInfo)
        {
            // The value 5 equals the number of TryInq_ steps that TryInq runs for the row. It is
            // written under _lockCountFinishRow before any step starts.
            lock (_lockCountFinishRow) { monitorInfo.CountFinishRow.Value = 5; }

            // 初期化
            InitInq(cgiIdx, ipAddress, user, pass);

            // 行見出し毎に取得
            TryInq(cgiIdx, macAddress, pathOne, pathTwo, pathThree, monitorInfo);
        }


        /***********************************************************************************************/
        /// <summary>
        ///     CGI照会
        /// </summary>
        /// <param name="cgiIdx">                       CGIインスタンス配列インデックス         </param>
        /// <param name="macAddress">                   Macアドレス                             </param>
        /// <param name="pathOne">                      第1階層名                               </param>
        /// <param name="pathTwo">                      第2階層名                               </param>
        /// <param name="pathThree">                    第3階層名                               </param>
        /***********************************************************************************************/
        private void TryInq(int cgiIdx, string macAddress, string pathOne, string pathTwo, string pathThree, MonitorInfo monitorInfo)
        {
            // The steps run in this fixed order for one row, and all of them use the slot cgiIdx
            // that InitInq prepared just before.
            TryInq_Network(cgiIdx, macAddress, monitorInfo);
            TryInq_MicInformation(cgiIdx, pathOne, pathTwo, pathThree, monitorInfo);
            TryInq_MicSetting(cgiIdx, monitorInfo);
            TryInq_Ch1DspSetting(cgiIdx, monitorInfo);
            TryInq_Ch1OutputSetting(cgiIdx, monitorInfo);
        }

        /***********************************************************************************************/
        /// <summary>
        ///     照会処理 - Ch1出力設定
        /// </summary>
        /// <param name="dic">                          ディクショナリ                          </param>
        /***********************************************************************************************/
        protected override void SetData_Ch1OutputSetting(Dictionary<string, string> dic, MonitorInfo monitorInfo)
        {
            // A missing Ch1MicMute key and any value other than exactly "on" both count as not
            // muted.
            string mute = null;                     // Mute
            if (dic.ContainsKey("Ch1MicMute")) { mute = dic["Ch1MicMute"]; }
            if (mute == "on") { monitorInfo.MuteForCgi.Value = true; }
            else { monitorInfo.MuteForCgi.Value = false; }
        }

        /***********************************************************************************************/
        /// <summary>
        ///     行毎に終了する処理
        /// </summary>
        /***********************************************************************************************/
        protected override void FinishRow(MonitorInfo monitorInfo)
        {
            // Enabledフラグ生成
            bool enabled = true;
            // The signal is chosen in priority order. A failed MAC address or path check gives "D"
            // and disables the row; otherwise an inactive row gives "R", a muted row gives "Y" and
            // any other row gives "G". For example, an active, muted row that passed both checks
            // gets "Y" and stays enabled.
            if (monitorInfo.SuccessMacAddress.Value == false || monitorInfo.SuccessPath.Value == false)
            {
                monitorInfo.Name.Signal.Value = "D";
                enabled = false;
            }
            else if (monitorInfo.IsActive.Value == false) { monitorInfo.Name.Signal.Value = "R"; }
            else if (monitorInfo.MuteForCgi.Value == true) { monitorInfo.Name.Signal.Value = "Y"; }
            else { monitorInfo.Name.Signal.Value = "G"; }
            monitorInfo.IsEnabled.Value = enabled;

            // Only an enabled row shows the levels read from the device. A disabled row is reset
            // to 0, the same values GenListMain starts with.
            if (monitorInfo.IsEnabled.Value == true)
            {
                monitorInfo.OutputLevel.Value = monitorInfo.OutputLevelForCgi.Value;
                monitorInfo.Limiter.Value = monitorInfo.LimiterForCgi.Value;
            }
            else
            {
                monitorInfo.OutputLevel.Value = 0;
                monitorInfo.Limiter.Value = 0;
            }

            // リスト一括取得完了終了フラグを下げる（最後に行う必要あり）
            DecCountAll();
        }

        /***********************************************************************************************/
        /// <summary>
        ///     一括取得終了時処理
        /// </summary>
        /***********************************************************************************************/
        protected override void FinishAll()
        {
            // リスト一括取得処理（ポーリング）終了
            lock (_lockDoPolling) { _doPolling = false; }
        }

        /***********************************************************************************************/
        /// <summary>
        ///     ポーリング待ち
        /// </summary>
        /***********************************************************************************************/
        private void Wait()
        {
            // Waits in 100 ms steps, reading the flag under its lock each time, and returns at
            // once when no round is marked running.
            while (true)
            {
                bool doPolling;
                lock (_lockDoPolling) { doPolling = _doPolling; }
                if (doPolling == false) { break; }
                Thread.Sleep(100);
            }
        }
    }
}
