/*
 * Polls every listed firmware row in rounds. A polling manager calls Exec on its interval, and
 * each round pairs matching config search entries with rows, sends six queries per row and waits
 * until the row count reaches zero. Rounds never overlap: _doPolling is set when a round starts
 * and cleared in FinishAll, and both Exec and FinishPolling spin in Wait until it is false.
 * _countFinishAll, set in UpdateList, is what ExecTask waits on. FinishRow turns each row's
 * results into its Signal letter, enabled state and Status text, then calls DecCountAll.
 * StartPolling must run first because it supplies the paths and config snapshot that every round
 * uses.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

using Norvilia.Services;

using Reactive.Bindings;

namespace Norvilia.Models
{
    // ポーリングモデル

    public class FirmwarePollingModel : FirmwareCgiInqComModel
    {

        // ポーリング間隔

        const Int32 KInterval = 1000;


        // ポーリング管理

        AsPollingManager _pollingManager;

        /// <summary>
        /// True from the point Exec commits to a round until FinishAll clears it. It is read and
        /// written only under _lockDoPolling, because Wait can run on a caller of FinishPolling
        /// while a round is in progress on another thread.
        /// </summary>
        Boolean _doPolling;
        readonly System.Object _lockDoPolling = new System.Object();


        // 初期化

        public FirmwarePollingModel(FirmwareModel firmwareModel, CommonJsonModel jsonModel, CommonPasswordModel commonCryptokeyModel, FirmwareButtonEnableModel firmwareButtonEnableModel) : base(firmwareModel, jsonModel, commonCryptokeyModel, firmwareButtonEnableModel)
        {
            // The delegate only forwards to Exec. The paths and config reach Exec later, as the
            // manager's param set through SetParam.
            _pollingManager = new AsPollingManager(KInterval, delegate (System.Object param) { Exec(param); }, null);
        }


        // 種類

        public override CgiInqType Type()
        {
            return CgiInqType.KCgiInq_Polling;
        }


        // ポーリング開始

        public void StartPolling(String pathOne, String pathTwo, String pathThree)
        {

            // 初期化

            FinishPolling();
            // Clearing _cgiInq makes the next UpdateList rebuild it, sized to the entries that
            // match the new paths. FinishPolling has already waited out any running round, so no
            // round sees the array swapped partway through.
            _cgiInq = null;

            SetParam(pathOne, pathTwo, pathThree);

            // Started after SetParam, so that when the config read succeeds, the new parameters
            // are in place before the first Exec.
            _pollingManager.Start();

        }


        // ポーリング終了

        public void FinishPolling()
        {
            // Stops further calls, then waits until any round already in progress clears
            // _doPolling. The method returns only after that.
            _pollingManager.Finish();
            Wait();
        }


        // パラメータ

        public class Param
        {
            public String pathOne;
            public String pathTwo;
            public String pathThree;
            public AsJsonInfo readJsonInfo;
        }

        void SetParam(String pathOne, String pathTwo, String pathThree)
        {
            // The config is read once here and stored in Param, so every round until the next
            // StartPolling works from this same snapshot. If the read fails, the manager's param
            // is not replaced.
            AsJsonInfo readJsonInfo = _jsonModel.ReadConfigFile(null);
            if (readJsonInfo == null)
            {
                return;
            }

            Param param = new Param();
            param.pathOne = pathOne;
            param.pathTwo = pathTwo;
            param.pathThree = pathThree;
            param.readJsonInfo = readJsonInfo;

            _pollingManager.SetParam(param);
        }


        // 実行

        void Exec(System.Object param)
        {
            // Blocks until the previous round has cleared _doPolling, which keeps two rounds from
            // running at once.
            Wait();

            // With no rows, the round is skipped without marking polling as started, so Wait never
            // blocks on it.
            if (_firmwareModel.FirmwareData().Count == 0)
            {
                return;
            }

            // Param is the object given to SetParam; a null here, from a failed config read on
            // first start, skips the round before _doPolling is set.
            Param convParam = param as Param;
            if (convParam == null)
            {
                return;
            }

            lock (_lockDoPolling)
            {
                _doPolling = true;
            }

            ExecMain(convParam.pathOne, convParam.pathTwo, convParam.pathThree, convParam.readJsonInfo);
        }

        void ExecMain(String pathOne, String pathTwo, String pathThree, AsJsonInfo readJsonInfo)
        {
            // The round runs on the thread pool, but Wait blocks here until it ends, so Exec
            // returns only after every queried row is done. An exception thrown inside ExecTask
            // surfaces here wrapped in an AggregateException.
            Task task = Task.Run(delegate { ExecTask(pathOne, pathTwo, pathThree, readJsonInfo); });
            task.Wait();
        }

        void ExecTask(String pathOne, String pathTwo, String pathThree, AsJsonInfo readJsonInfo)
        {

            // ポーリング

            UpdateList(pathOne, pathTwo, pathThree, readJsonInfo);


            // 待機

            while (true)
            {
                // Checks _countFinishAll every 100 ms and leaves once it reaches 0. The count set
                // in UpdateList has to be brought down once per queried row for the round to end.
                Int32 countFinishAll;

                lock (_lockCountFinishAll)
                {
                    countFinishAll = _countFinishAll;
                }

                if (countFinishAll == 0)
                {
                    break;
                }

                Thread.Sleep(100);
            }

        }

        void UpdateList(String pathOne, String pathTwo, String pathThree, AsJsonInfo readJsonInfo)
        {

            // コレクションコピー

            ReactiveCollection<FirmwareInfo> firmwareInfoCollection = _firmwareModel.FirmwareData();
            // Works on a copy so that rows added or removed during the round don't change which
            // FirmwareInfo objects are paired with config entries.
            FirmwareInfo[] firmwareArray = new FirmwareInfo[firmwareInfoCollection.Count];
            firmwareInfoCollection.CopyTo(firmwareArray, 0);


            // 初期化

            if (_cgiInq == null)
            {
                // Runs only on the first round after StartPolling, and later rounds reuse this
                // array. Example: if three search entries match the paths and two rows exist,
                // _cgiInq has length 3, rowNum is 2, and the third match stops at the break below.
                Int32 cnt = 0;
                foreach (AsJsonInfoSearch jsonSearch in readJsonInfo.Search)
                {
                    if (pathOne == jsonSearch.PathOne && pathTwo == jsonSearch.PathTwo && pathThree == jsonSearch.PathThree)
                    {
                        cnt++;
                    }
                }

                _cgiInq = new AsCgiManagerInq[cnt];

                for (Int32 i = 0; i < cnt; i++)
                {
                    _cgiInq[i] = null;
                }
            }


            // ポーリング

            // Only rows paired with a matching entry get requests, so only they are counted; the
            // count is set before any request goes out, and an empty round finishes here.
            int rowNum = Math.Min(firmwareArray.Length, _cgiInq.Length);
            lock (_lockCountFinishAll)
            {
                _countFinishAll = rowNum;
            }
            if (rowNum == 0)
            {
                FinishAll();
                return;
            }

            Int32 cgiIdx = 0;
            foreach (AsJsonInfoSearch jsonSearch in readJsonInfo.Search)
            {
                if (pathOne == jsonSearch.PathOne && pathTwo == jsonSearch.PathTwo && pathThree == jsonSearch.PathThree)
                {
                    String ipAddress = jsonSearch.IpAddress;
                    String macAddress = jsonSearch.MacAddress;

                    String user;
                    // A default username means the shared one from the password model.
                    if (jsonSearch.Username.IsDefault == true)
                    {
                        user = _commonCryptokeyModel.Username();
                    }
                    else
                    {
                        user = jsonSearch.Username.Username;
                    }

                    String password;
                    // With SameAsAdmin, the shared key is used as the password itself. Otherwise a
                    // key and IV are derived from that shared key and used to decrypt the entry's
                    // own stored value.
                    if (jsonSearch.Cryptokey.SameAsAdmin == true)
                    {
                        password = _commonCryptokeyModel.Cryptokey();
                    }
                    else
                    {
                        Byte[] saveKey = null, saveIv = null;
                        _commonCryptokeyModel.GenKeyFromPassword(_commonCryptokeyModel.Cryptokey(), out saveKey, out saveIv);
                        password = _commonCryptokeyModel.Decrypt(jsonSearch.Cryptokey.Cryptokey, saveKey, saveIv);
                    }

                    // Rows are paired with matching config entries by position: the nth match
                    // queries the nth row, and matches beyond the last row are left out.
                    if (cgiIdx >= firmwareArray.Length)
                    {
                        break;
                    }

                    GetListMain(cgiIdx,
                        ipAddress,
                        user,
                        password,
                        macAddress,
                        pathOne,
                        pathTwo,
                        pathThree,
                        firmwareArray[cgiIdx]);

                    cgiIdx++;

                }
            }

        }

        void GetListMain(Int32 cgiIdx,
            String ipAddress,
            String user,
            String pass,
            String macAddress,
            String pathOne,
            String pathTwo,
            String pathThree,
            FirmwareInfo firmwareInfo)
        {
            
            // 初期化

            lock (_lockCountFinishRow)
            {
                // Six is the number of queries TryInq sends for this row, set before any of them
                // goes out.
                firmwareInfo.CountFinishRow.Value = 6;
            }

            InitInq(cgiIdx, ipAddress, user, pass);


            // 問い合わせ

            TryInq(cgiIdx, macAddress, pathOne, pathTwo, pathThree, firmwareInfo);

        }

        void TryInq(Int32 cgiIdx, String macAddress, String pathOne, String pathTwo, String pathThree, FirmwareInfo firmwareInfo)
        {
            // Queries go out in this fixed order, each using the same _cgiInq slot and the same
            // row.
            TryInq_Network(cgiIdx, macAddress, firmwareInfo);
            TryInq_MicInformation(cgiIdx, pathOne, pathTwo, pathThree, firmwareInfo);
            TryInq_MicSetting(cgiIdx, firmwareInfo);
            TryInq_System(cgiIdx, firmwareInfo);
            TryInq_Ch1OutputSetting(cgiIdx, firmwareInfo);
            TryInq_Update(cgiIdx, firmwareInfo);
        }
        

        // 各行の問い合わせ終了

        protected override void FinishRow(FirmwareInfo firmwareInfo)
        {
            
            // 行が選択可能か

            Boolean active = true;


            // アクティブマーク

            if (firmwareInfo.SuccessMacAddress.Value == false || firmwareInfo.SuccessPath.Value == false)
            {
                // This check comes first, so a row that failed either check gets "D" whatever its
                // active or mute flags are. Both StateType-based status methods treat "D" as the
                // mark for a blank Status.
                firmwareInfo.Name.Signal.Value = "D";
                active = false;
            }
            else if (firmwareInfo.IsActive.Value == false)
            {
                firmwareInfo.Name.Signal.Value = "R";
            }
            else if (firmwareInfo.MuteForCgi.Value == true)
            {
                firmwareInfo.Name.Signal.Value = "Y";
            }
            else
            {
                firmwareInfo.Name.Signal.Value = "G";
            }


            // 選択チェックボックスの有効コントロール

            if (active == true)
            {
                // When the selection limit is exceeded, a row that passed its checks keeps its
                // current IsEnabled value instead of being enabled.
                if (_firmwareButtonEnableModel.ExceededSelection.Value == false)
                {
                    firmwareInfo.IsEnabled.Value = true;
                }
            }
            else
            {
                // A failed row is both disabled and deselected, and CorrectExceededSelection runs
                // after the deselection.
                firmwareInfo.IsEnabled.Value = false;
                firmwareInfo.IsSelected.Value = false;
                CorrectExceededSelection();
            }


            // ステータス

            if (firmwareInfo.SrcIntStateType.Value == FirmwareInfo.StateTypeInternal.KIntState_Empty)
            {
                // The Signal is set above before either status method runs, because both of them
                // read it.
                SetStatus_Empty(firmwareInfo);
            }
            else
            {
                SetStatus_OtherEmpty(firmwareInfo);
            }


            // 終了

            DecCountAll();

        }

        void SetStatus_Empty(FirmwareInfo firmwareInfo)
        {
            if (firmwareInfo.Name.Signal.Value == "D")
            {
                firmwareInfo.Status.Value = "";
                return;
            }

            switch (firmwareInfo.StateType.Value)
            {
                case FirmwareInfo.UpdateStateType.KState_Idle: firmwareInfo.Status.Value = KMessage_Idle; break;
                case FirmwareInfo.UpdateStateType.KState_Busy: firmwareInfo.Status.Value = KMessage_Busy; break;
                case FirmwareInfo.UpdateStateType.KState_Error: firmwareInfo.Status.Value = KMessage_Idle; break;
                default: firmwareInfo.Status.Value = KMessage_Unknown; break;
            }
        }

        void SetStatus_OtherEmpty(FirmwareInfo firmwareInfo)
        {
            switch (firmwareInfo.SrcIntStateType.Value)
            {
                // Timeout, Unauthorized and Unknown each get their own message, regardless of
                // StateType or Signal.
                case FirmwareInfo.StateTypeInternal.KIntState_Timeout: firmwareInfo.Status.Value = KMessage_Timeout; break;
                case FirmwareInfo.StateTypeInternal.KIntState_Unauthorized: firmwareInfo.Status.Value = KMessage_Unauthorized; break;
                case FirmwareInfo.StateTypeInternal.KIntState_Unknown: firmwareInfo.Status.Value = KMessage_Unknown; break;
                default:
                    {
                        // Success needs both views to agree: coarse Idle and internal DstIdle. For
                        // example, DstIdle with StateType Busy falls through to KMessage_Busy.
                        if (firmwareInfo.StateType.Value == FirmwareInfo.UpdateStateType.KState_Idle && firmwareInfo.SrcIntStateType.Value == FirmwareInfo.StateTypeInternal.KIntState_DstIdle)
                        {
                            firmwareInfo.Status.Value = KMessage_Success;
                        }
                        else
                        {
                            SetStatus_OtherEmptyMain(firmwareInfo);
                        }
                    }
                    break;
            }
        }

        void SetStatus_OtherEmptyMain(FirmwareInfo firmwareInfo)
        {
            if (firmwareInfo.Name.Signal.Value == "D")
            {
                firmwareInfo.Status.Value = "";
                return;
            }

            switch (firmwareInfo.StateType.Value)
            {
                case FirmwareInfo.UpdateStateType.KState_Idle: firmwareInfo.Status.Value = KMessage_Idle; break;
                case FirmwareInfo.UpdateStateType.KState_Busy: firmwareInfo.Status.Value = KMessage_Busy; break;
                case FirmwareInfo.UpdateStateType.KState_Error: firmwareInfo.Status.Value = KMessage_Error; break;
                default: firmwareInfo.Status.Value = KMessage_Unknown; break;
            }
        }


        // 全体の問い合わせ終了

        protected override void FinishAll()
        {
            lock (_lockDoPolling)
            {
                // Ends the round as Wait sees it, which lets the next Exec and any pending
                // FinishPolling continue.
                _doPolling = false;
            }
        }


        // 待機

        void Wait()
        {
            // Spins with 100 ms sleeps, reading the flag under the lock each time. There is no
            // timeout, so this returns only once a round has cleared the flag.
            while (true)
            {
                Boolean polling;

                lock (_lockDoPolling)
                {
                    polling = _doPolling;
                }

                if (polling == false)
                {
                    break;
                }

                Thread.Sleep(100);
            }
        }

    }

}
