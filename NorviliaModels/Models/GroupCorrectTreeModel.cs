/*
 * Queries each device listed in the config file's search entries for its mic-information, then
 * writes the returned path names back into the config file. CorrectTreeTaskMain reads the config
 * and sets a shared countdown to the number of entries. It turns each entry into an address, user
 * name and password, and issues one inquiry per entry through its own AsCgiManagerInq. Every
 * response, successful or not, decrements the countdown; when it reaches zero, FinishAll writes
 * the results, invokes the completion callback and clears the busy flag. CorrectTree blocks the
 * caller until that flag clears, while CorrectTreeMain returns after issuing the inquiries and
 * reports completion only through the callback.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Net;
using Norvilia.Services;

namespace Norvilia.Models
{
    public class GroupCorrectTreeModel
    {
        #region メンバ定数
        /// <summary>
        /// Passed as the timeout to every AsCgiManagerInq this class creates; the value is in
        /// milliseconds.
        /// </summary>
        private const int KTimeout = 1000;  //!< 通信エラー判定用時間[ミリ秒]
        #endregion


        #region メンバ変数
        private readonly CommonJsonModel _jsonModel;                    //!< JSONモデルクラスインスタンス
        private readonly CommonPasswordModel _commonCryptokeyModel;     //!< パスワード管理モデルインスタンス

        private AsJsonInfo _readJsonInfo;       //!< 読取ったjsonファイル情報
        private AsCgiManagerInq[] _cgiInq;      //!< CGI通信クラスインスタンス配列
        /// <summary>
        /// Indexed like _readJsonInfo.Search; an entry stays null unless its device answered OK,
        /// and WriteConfigFile then leaves that entry's paths unchanged.
        /// </summary>
        private DstInfo[] _dstInfoAry;          //!< 取得データ配列
        /// <summary>
        /// Counts outstanding responses; it is set to the number of search entries before any
        /// inquiry is issued, and response callbacks decrement it under _lockCountFinishAll.
        /// </summary>
        private int _countFinishAll;            //!< 完了計測用
        private readonly object _lockCountFinishAll = new object();    //!< 完了計測用排他制御オブジェクト
        /// <summary>
        /// Set by CorrectTree and cleared on every completion path; LocalWait polls it to decide
        /// when the blocking call may return.
        /// </summary>
        private bool _doing;                         //!< 処理中フラグ
        private readonly object _lockDoing = new object();    //!< 処理中フラグ排他制御オブジェクト
        private System.Action _callbackFinish;  //!< 完了通知コールバック
        #endregion


        #region コンストラクタ
        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="jsonModel"     >[in    ] JSONモデルクラスインスタンス</param>
        /// <param name="commonCryptokeyModel">[in    ] パスワード管理モデルインスタンス</param>
        public GroupCorrectTreeModel(CommonJsonModel jsonModel, CommonPasswordModel commonCryptokeyModel)
        {
            _jsonModel = jsonModel;
            _commonCryptokeyModel = commonCryptokeyModel;
        }
        #endregion


        #region 公開メンバ関数
        /// <summary>
        /// ツリー矯正
        /// </summary>
        public void CorrectTree()
        {
            // The blocking path reports completion by the flag, not a callback, so any callback
            // left from an earlier CorrectTreeMain run is cleared first.
            _callbackFinish = null;

            lock (_lockDoing)
            {
                // Set before the task starts, so LocalWait cannot see a stale false and return
                // before any work is done.
                _doing = true;
            }
            // Wait blocks the caller until CorrectTreeTask returns, which happens only after
            // LocalWait sees the flag cleared by FinishAll or by an early exit.
            Task.Run(() => { CorrectTreeTask(); }).Wait();
        }


        /// <summary>
        /// ツリー矯正メイン
        /// </summary>
        /// <param name="callbackFinish"  >[in    ] 完了時コールバック</param>
        public void CorrectTreeMain(System.Action callbackFinish = null)
        {
            // Unlike CorrectTree, this neither sets the busy flag nor waits, so the method returns
            // once the inquiries are issued and completion arrives only through the callback,
            // which may be null.
            _callbackFinish = callbackFinish;

            CorrectTreeTaskMain();
        }
        #endregion


        #region 非公開メンバ関数
        /// <summary>
        /// Runs the shared main routine and then polls for completion, so the Wait in CorrectTree
        /// also covers the asynchronous responses.
        /// </summary>
        private void CorrectTreeTask()
        {
            CorrectTreeTaskMain();

            LocalWait();
        }


        /// <summary>
        /// ツリー矯正メイン
        /// </summary>
        public void CorrectTreeTaskMain()
        {
            // コンフィグファイル読み取り
            _readJsonInfo = _jsonModel.ReadConfigFile();
            // Without a config file there is nothing to query. Completion is still signalled, and
            // the flag is cleared.
            if (_readJsonInfo == null)
            {
                if (_callbackFinish != null)
                {
                    _callbackFinish();
                }
                lock (_lockDoing)
                {
                    _doing = false;
                }


                return;
            }


            lock (_lockCountFinishAll)
            {
                // Set before Exec issues any inquiry, so a response that arrives early still finds
                // the full count to decrement.
                _countFinishAll = _readJsonInfo.Search.Count;
            }


            // With no entries, no response will ever decrement the counter, so completion is
            // signalled here instead.
            if (_readJsonInfo.Search.Count == 0)
            {
                if (_callbackFinish != null)
                {
                    _callbackFinish();
                }


                lock (_lockDoing)
                {
                    _doing = false;
                }


                return;
            }


            // コンフィグファイルの内容をソースリストに詰め替える
            List<SrcInfo> srcInfoList = GetSrcInfoInConfigFile();


            // 実行処理
            Exec(srcInfoList);
        }


        /// <summary>
        /// コンフィグファイル内のソースを取得
        /// </summary>
        /// <returns>ソース</returns>
        private List<SrcInfo> GetSrcInfoInConfigFile()
        {
            if (_readJsonInfo == null)
            {
                return (new List<SrcInfo>());
            }

            List<SrcInfo> srcInfoList = new List<SrcInfo>();


            // Entries are added in Search order, so list index i corresponds to Search[i]; Exec
            // and WriteConfigFile rely on that alignment.
            foreach (AsJsonInfoSearch srcInfo in _readJsonInfo.Search)
            {
                string ipAddress = srcInfo.IpAddress;


                string username;
                // IsDefault selects the user name held by the password model instead of the
                // per-entry one.
                if (srcInfo.Username.IsDefault == true)
                {
                    username = _commonCryptokeyModel.Username();
                }
                else
                {
                    username = srcInfo.Username.Username;
                }


                byte[] key = null;
                byte[] iv = null;

                string password;
                // SameAsAdmin uses the password model's Cryptokey value directly as the password;
                // otherwise key and iv are derived from that value and used to decrypt the entry's
                // stored Cryptokey.
                if (srcInfo.Cryptokey.SameAsAdmin == true)
                {
                    password = _commonCryptokeyModel.Cryptokey();
                }
                else
                {
                    _commonCryptokeyModel.GenKeyFromPassword(_commonCryptokeyModel.Cryptokey(), out key, out iv);
                    password = _commonCryptokeyModel.Decrypt(srcInfo.Cryptokey.Cryptokey, key, iv);
                }


                SrcInfo tmp = new SrcInfo();
                tmp.ipAddress = ipAddress;
                tmp.username = username;
                tmp.password = password;
                srcInfoList.Add(tmp);
            }


            return (srcInfoList);
        }


        /// <summary>
        /// 実行処理
        /// </summary>
        /// <param name="srcInfoList">[in    ] ソース情報</param>
        private void Exec(List<SrcInfo> srcInfoList)
        {
            // Fresh arrays are made on each run, so InitInq always finds a null slot and builds a
            // new inquiry instance for the entry.
            _cgiInq = new AsCgiManagerInq[srcInfoList.Count];
            for (int i = 0; i < srcInfoList.Count; i++)
            {
                _cgiInq[i] = null;
            }


            _dstInfoAry = new DstInfo[srcInfoList.Count];


            int cgiIdx = 0;
            foreach (SrcInfo srcInfo in srcInfoList)
            {
                _dstInfoAry[cgiIdx] = null;
                // cgiIdx is the entry's position in the list and is carried into the response
                // callback, which ties each answer to its slot in _dstInfoAry.
                ExecMain(cgiIdx, srcInfo.ipAddress, srcInfo.username, srcInfo.password);
                cgiIdx++;
            }
        }


        /// <summary>
        /// 実行処理メイン
        /// </summary>
        /// <param name="cgiIdx">[in    ] CGIインスタンス格納インデックス</param>
        /// <param name="ipAddress">[in    ] ターゲットIP</param>
        /// <param name="user"       >[in    ] ユーザ名</param>
        /// <param name="pass"       >[in    ] パスワード</param>
        private void ExecMain(int cgiIdx, string ipAddress, string user, string pass)
        {
            InitInq(cgiIdx, ipAddress, user, pass);

            TryInq_MicInformation(cgiIdx);
        }


        /// <summary>
        /// 送受信クラスインスタンス初期化
        /// </summary>
        /// <param name="cgiIdx">[in    ] CGIインスタンス格納インデックス</param>
        /// <param name="ipAddress">[in    ] 固定機IPアドレス</param>
        /// <param name="user"       >[in    ] ユーザ名</param>
        /// <param name="pass"       >[in    ] パスワード</param>
        private void InitInq(int cgiIdx, string ipAddress, string user, string pass)
        {
            int uiTimeout = KTimeout;

            if (_cgiInq[cgiIdx] == null)
            {
                _cgiInq[cgiIdx] = new AsCgiManagerInq(ipAddress, uiTimeout, user, pass, false);
            }
        }


        /// <summary>
        /// 機器情報交信処理
        /// </summary>
        /// <param name="cgiIdx">[in    ] CGIインスタンス格納インデックス</param>
        private void TryInq_MicInformation(int cgiIdx)
        {
            string inqCommand = "mic-information";


            // The lambda captures cgiIdx, so whatever order the responses arrive in, each result
            // is stored at its own entry's index.
            _cgiInq[cgiIdx].Inq(inqCommand, (HttpStatusCode statusCode, Dictionary<string, string> dic) =>
            {
                ResponceInq_MicInformation(statusCode, dic, cgiIdx);
            });
        }


        /// <summary>
        /// 機器情報応答処理
        /// </summary>
        /// <param name="statusCode">[in    ] 通信結果コード</param>
        /// <param name="dic"       >[in    ] 応答内容</param>
        /// <param name="cgiIdx">[in    ] CGIインスタンス格納インデックス</param>
        private void ResponceInq_MicInformation(HttpStatusCode statusCode, Dictionary<string, string> dic, int cgiIdx)
        {
            // A non-OK result leaves the slot null but still counts toward completion, so one
            // device that fails does not stall the run.
            if (statusCode == HttpStatusCode.OK)
            {
                SetInq_MicInformation(dic, cgiIdx);
            }


            DecCountAll();
        }


        /// <summary>
        /// 機器情報応答内容セット
        /// </summary>
        /// <param name="dic">[in    ] 応答内容</param>
        /// <param name="cgiIdx">[in    ] CGIインスタンス格納インデックス</param>
        private void SetInq_MicInformation(Dictionary<string, string> dic, int cgiIdx)
        {
            _dstInfoAry[cgiIdx] = new DstInfo();


            // Paths start as empty strings, so a missing key is stored as empty rather than null.
            _dstInfoAry[cgiIdx].pathOne = "";
            _dstInfoAry[cgiIdx].pathTwo = "";
            _dstInfoAry[cgiIdx].pathThree = "";
            if (dic.ContainsKey("MicPath1"))
            {
                _dstInfoAry[cgiIdx].pathOne = dic["MicPath1"];
            }
            if (dic.ContainsKey("MicPath2"))
            {
                _dstInfoAry[cgiIdx].pathTwo = dic["MicPath2"];
            }
            // The third level is read only when the second is non-empty: a reply with MicPath1 "A"
            // and MicPath3 "C" but no MicPath2 yields "A", "", "".
            if (_dstInfoAry[cgiIdx].pathTwo != "")
            {
                if (dic.ContainsKey("MicPath3"))
                {
                    _dstInfoAry[cgiIdx].pathThree = dic["MicPath3"];
                }
            }
        }


        /// <summary>
        /// 完了計測用終了カウンタデクリメント
        /// </summary>
        private void DecCountAll()
        {
            int countFinishAll;


            lock (_lockCountFinishAll)
            {
                // The guard keeps the counter from going below zero.
                if (_countFinishAll > 0)
                {
                    _countFinishAll--;
                }

                // The value is copied inside the lock and tested outside it, so FinishAll, which
                // writes the file and runs the callback, is not called while the lock is held.
                countFinishAll = _countFinishAll;
            }


            if (countFinishAll == 0)
            {
                FinishAll();
            }
        }


        /// <summary>
        /// 終了処理
        /// </summary>
        private void FinishAll()
        {
            // コンフィグファイル詰め替え
            WriteConfigFile();


            // Results are written before the callback runs and before the flag clears, so a caller
            // resumed by either one sees the updated config file.
            if (_callbackFinish != null)
            {
                _callbackFinish();
            }


            lock (_lockDoing)
            {
                _doing = false;
            }
        }


        /// <summary>
        /// コンフィグファイルに結果を書き込む
        /// </summary>
        private void WriteConfigFile()
        {
            if (_readJsonInfo == null)
            {
                return;
            }


            if (_dstInfoAry.Length == 0)
            {
                return;
            }


            AsJsonInfo dstJsonInfo = new AsJsonInfo();
            dstJsonInfo.Search = new List<AsJsonInfoSearch>();


            int idx = 0;
            foreach (AsJsonInfoSearch srcSearch in _readJsonInfo.Search)
            {
                // Each entry is copied through the AsJsonInfoSearch constructor; only the three
                // path fields are replaced, and only for devices that answered OK.
                AsJsonInfoSearch dstSearch = new AsJsonInfoSearch(srcSearch);


                if (_dstInfoAry[idx] != null)
                {
                    dstSearch.PathOne = _dstInfoAry[idx].pathOne;
                    dstSearch.PathTwo = _dstInfoAry[idx].pathTwo;
                    dstSearch.PathThree = _dstInfoAry[idx].pathThree;
                }


                dstJsonInfo.Search.Add(dstSearch);
                idx++;
            }


            // Both the original information and the new information are passed to the JSON model,
            // which does the actual writing.
            _jsonModel.WriteConfigFile(_readJsonInfo, dstJsonInfo);
        }


        private void LocalWait()
        {
            // Polls the busy flag under its lock every 100 ms and leaves the loop only once the
            // flag is false.
            while (true)
            {
                bool doing;
                lock (_lockDoing)
                {
                    doing = _doing;
                }


                if (doing == false)
                {
                    break;
                }


                System.Threading.Thread.Sleep(100);
            }
        }


        /// <summary>
        /// ソース情報
        /// </summary>
        public class SrcInfo
        {
            #region メンバ変数
            /// <summary>
            /// Holds the plain-text password produced by GetSrcInfoInConfigFile, which InitInq
            /// passes to AsCgiManagerInq.
            /// </summary>
            public string ipAddress;   //!< IPアドレス
            public string username;    //!< ユーザ名
            public string password;    //!< パスワード
            #endregion
        }


        /// <summary>
        /// 結果情報
        /// </summary>
        public class DstInfo
        {
            #region メンバ変数
            /// <summary>
            /// SetInq_MicInformation stores empty strings, not null, for levels the device did not
            /// report.
            /// </summary>
            public string pathOne;      //!< パス１
            public string pathTwo;      //!< パス２
            public string pathThree;    //!< パス３
            #endregion
        }
        #endregion
    }
}
