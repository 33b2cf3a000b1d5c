/*
 * Polls the devices behind the current setting rows on a timer and updates each row's status.
 * StartPolling reads the config once and hands the three paths plus that config to the polling
 * manager, whose callback Exec runs one round. A round waits for the previous one to end, marks
 * itself running, and blocks on a task that sends four requests per row and then spins until the
 * shared finish-all counter is zero. FinishRow sets a row's signal and enabled flag and then calls
 * DecCountAll. FinishAll clears the running flag that Wait, Exec and FinishPolling poll. Request
 * managers in _cgiInq stay in place across rounds until StartPolling resets them.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Norvilia.Services;

namespace Norvilia.Models
{
    public class SettingNamePollingModel : SettingNameCgiInqComModel
    {
        /// <summary>
        /// Arguments for one round, passed through the polling manager as an object and unpacked by
        /// Exec. readJsonInfo is the config read when polling started, so edits to the config file
        /// are only seen after StartPolling is called again.
        /// </summary>
        public class Param
        {
            public string       pathOne;
            public string       pathTwo;
            public string       pathThree;
            public AsJsonInfo   readJsonInfo;
        }
        
        /// <summary>
        /// Interval handed to AsPollingManager together with Exec as its callback.
        /// </summary>
        private const int KInterval = 1000;
        private       AsPollingManager  _pollingManager;

        /// <summary>
        /// True from the point Exec starts a round until FinishAll runs; read and written only
        /// under _lockDoPolling, and Wait spins on it.
        /// </summary>
        private bool _doPolling;
        private readonly object _lockDoPolling = new object();

        public SettingNamePollingModel(SettingListNameModel settingNameModel, CommonJsonModel jsonModel, CommonPasswordModel commonCryptokeyModel) : base(settingNameModel, jsonModel, commonCryptokeyModel)
        {
            _pollingManager = new AsPollingManager(KInterval, (param) => Exec(param));
        }
        
        public override CgiInqType Type()
        {
            return CgiInqType.KCgiInq_Polling;
        }

        /// <summary>
        /// First stops the manager and waits out any running round. It then drops the request
        /// managers so the next round rebuilds them, sized for the new paths' matching entries.
        /// Finally it stores the parameters and restarts the manager.
        /// </summary>
        public void StartPolling(string pathOne, string pathTwo, string pathThree)
        {
            FinishPolling();
            
            _cgiInq = null;
            
            SetParam(pathOne, pathTwo, pathThree);
            _pollingManager.Start();
        }

        /// <summary>
        /// Stops the manager, then blocks until a round already under way has finished, that is
        /// until FinishAll has cleared _doPolling.
        /// </summary>
        public void FinishPolling()
        {
            _pollingManager.Finish();
            Wait();
        }

        /// <summary>
        /// If the config file can't be read, returns without calling SetParam, so the manager's
        /// param is left as it was.
        /// </summary>
        private void SetParam(string pathOne, string pathTwo, string pathThree)
        {
            AsJsonInfo readJsonInfo = _jsonModel.ReadConfigFile();
            if (readJsonInfo == null)
            {
                return;
            }
            
            Param param = new Param();
            param.pathOne       = pathOne;
            param.pathTwo       = pathTwo;
            param.pathThree     = pathThree;
            param.readJsonInfo  = readJsonInfo;
            
            _pollingManager.SetParam(param);
        }

        /// <summary>
        /// Waiting first means a new round never starts while the previous one is running. A round
        /// is skipped while the row list is empty or the param is not a Param, and in both cases
        /// _doPolling stays false.
        /// </summary>
        private void Exec(object param)
        {
            Wait();

            if (_settingNameModel.SettingListNameData().Count == 0)
            {
                return;
            }
            if (!(param is Param))
            {
                return;
            }

            // Set before any request goes out, so Wait and FinishPolling treat the round as
            // running until FinishAll clears it.
            lock(_lockDoPolling)
            {
                _doPolling = true;
            }

            Param myParam = param as Param;
            ExecMain(myParam.pathOne, myParam.pathTwo, myParam.pathThree, myParam.readJsonInfo);
        }

        private void ExecMain(string pathOne, string pathTwo, string pathThree, AsJsonInfo readJsonInfo)
        {
            // Runs the round on the thread pool but blocks the calling thread until ExecTask
            // returns, i.e. until every row has finished.
            Task.Run(() => ExecTask(pathOne, pathTwo, pathThree, readJsonInfo)).Wait();
        }

        private void ExecTask(string pathOne, string pathTwo, string pathThree, AsJsonInfo readJsonInfo)
        {
            UpdateList(pathOne, pathTwo, pathThree, readJsonInfo);

            // Checks every 100 ms until the finish-all counter, set by UpdateList and lowered once
            // per finished row, reaches zero.
            while(true)
            {
                int num;
                lock(_lockCountFinishAll)
                {
                    num = _countFinishAll;
                }

                if (num == 0)
                {
                    break;
                }
                    
                Thread.Sleep(100);
            }
        }
        
        private void UpdateList(string pathOne, string pathTwo, string pathThree, AsJsonInfo readJsonInfo)
        {
            var list = _settingNameModel.SettingListNameData();
            
            // Works on a copy of the rows taken now. Rows are paired with matching entries by
            // position: the first matching entry goes to row 0, the second to row 1, and so on.
            SettingListNameInfo[] array = new SettingListNameInfo[list.Count];
            list.CopyTo(array, 0);


            // Built once per StartPolling and sized to the number of config entries matching the
            // three paths; e.g. 3 matches give slots 0 to 2, all null at first.
            if (_cgiInq == null)
            {
                int num = 0;
                foreach (AsJsonInfoSearch info in readJsonInfo.Search)
                {
                    if (pathOne   == info.PathOne && 
                        pathTwo   == info.PathTwo && 
                        pathThree == info.PathThree)
                    {
                        num++;
                    }
                }
                
                _cgiInq = new AsCgiManagerInq[num];
                for (int i = 0; i < num; i++)
                {
                    _cgiInq[i] = null;
                }
            }


            // Only rows paired with a matching entry get requests, so only they are counted; the
            // count is set before any request goes out, and an empty round finishes here.
            int rowNum = Math.Min(array.Length, _cgiInq.Length);
            lock (_lockCountFinishAll)
            {
                _countFinishAll = rowNum;
            }
            if (rowNum == 0)
            {
                FinishAll();
                return;
            }

            // key and iv are filled only when an entry's password has to be decrypted, and are
            // derived again from the admin cryptokey each time.
            int cgiIdx = 0;
            byte[] key = null;
            byte[] iv = null;
            foreach (AsJsonInfoSearch info in readJsonInfo.Search)
            {
                if (pathOne   == info.PathOne && 
                    pathTwo   == info.PathTwo && 
                    pathThree == info.PathThree)
                {
                    string ipAddress = info.IpAddress;
                    string user;
                    string pass;
                    string macAddress = info.MacAddress;
                    // A default username means the common one is used. SameAsAdmin means the admin
                    // cryptokey itself is the password. Otherwise the stored value is decrypted
                    // with a key and IV derived from the admin cryptokey.
                    if (info.Username.IsDefault == true)
                    {
                        user = _commonCryptokeyModel.Username();
                    }
                    else
                    {
                        user = info.Username.Username;
                    }
                    if (info.Cryptokey.SameAsAdmin == true)
                    {
                        pass = _commonCryptokeyModel.Cryptokey();
                    }
                    else
                    {
                        _commonCryptokeyModel.GenKeyFromPassword(_commonCryptokeyModel.Cryptokey(), out key, out iv);
                        pass = _commonCryptokeyModel.Decrypt(info.Cryptokey.Cryptokey, key, iv);
                    }

                    // Stops once every row has been paired, so matching entries beyond the row
                    // count get no requests; this is why rowNum takes the smaller count.
                    if (cgiIdx >= array.Length)
                    {
                        break;
                    }

                    GetListMain(cgiIdx, ipAddress, user, pass, macAddress, pathOne, pathTwo, pathThree, array[cgiIdx]);
                    
                    cgiIdx++;
                }
            }
        }
        
        private void GetListMain(int cgiIdx, string ipAddress, string user, string pass, string macAddress, string pathOne, string pathTwo, string pathThree, SettingListNameInfo settingNameInfo)
        {
            // The row counter starts at 4, one per request that TryInq sends, and is set under the
            // row lock before any request goes out.
            lock(_lockCountFinishRow)
            {
                settingNameInfo.CountFinishRow.Value = 4;
            }

            InitInq(cgiIdx, ipAddress, user, pass);

            TryInq(cgiIdx, macAddress, pathOne, pathTwo, pathThree, settingNameInfo);
        }

        /// <summary>
        /// Sends four requests in this order: network, mic information, mic setting, ch1 output
        /// setting. The count of 4 set in GetListMain must change along with this list.
        /// </summary>
        private void TryInq(int cgiIdx, string macAddress, string pathOne, string pathTwo, string pathThree, SettingListNameInfo settingNameInfo)
        {            
            TryInq_Network(       cgiIdx, macAddress,               settingNameInfo);
            TryInq_MicInformation(cgiIdx, pathOne, pathTwo, pathThree, settingNameInfo);
            TryInq_MicSetting(    cgiIdx,                           settingNameInfo);
            TryInq_Ch1OutputSetting(cgiIdx,                         settingNameInfo);
        }
        
        /// <summary>
        /// When the device reports no second path, only paths one and two are compared, and pathTwo
        /// must then be empty: device (A, "", X) matches config (A, "", anything). Otherwise all
        /// three paths must match. A missing key counts as an empty string.
        /// </summary>
        protected override void SetData_MicInformation(Dictionary<string, string> dic, string pathOne, string pathTwo, string pathThree, SettingListNameInfo settingNameInfo)
        {
            string micPath1 = "";
            if (dic.ContainsKey("MicPath1"))
            {
                micPath1 = dic["MicPath1"];
            }
            string micPath2 = "";
            if (dic.ContainsKey("MicPath2"))
            {
                micPath2 = dic["MicPath2"];
            }
            string micPath3 = "";
            if (dic.ContainsKey("MicPath3"))
            {
                micPath3 = dic["MicPath3"];
            }

            if (micPath2 == "")
            {
                if( pathOne == micPath1 && 
                    pathTwo == micPath2)
                {
                    settingNameInfo.SuccessPath.Value = true;
                }
                else
                {
                    settingNameInfo.SuccessPath.Value = false;
                }
            }
            else
            {
                if( pathOne   == micPath1 && 
                    pathTwo   == micPath2 && 
                    pathThree == micPath3)
                {
                    settingNameInfo.SuccessPath.Value = true;
                }
                else
                {
                    settingNameInfo.SuccessPath.Value = false;
                }
            }
        }

        /// <summary>
        /// The row gets "D" and is disabled when either the MAC or the path check failed. Otherwise
        /// the row is enabled and gets "R" if inactive, "Y" if active and muted, and "G" if active
        /// and not muted.
        /// </summary>
        protected override void FinishRow(SettingListNameInfo settingNameInfo)
        {
            var isEnabled = true;
            if (!settingNameInfo.SuccessMacAddress.Value || 
                !settingNameInfo.SuccessPath.Value)
            {
                settingNameInfo.Name.Signal.Value = "D";
                isEnabled = false;
            }
            else
            {
                if (!settingNameInfo.IsActive.Value)
                {
                    settingNameInfo.Name.Signal.Value = "R";
                }
                else
                {
                    if (settingNameInfo.MuteForCgi.Value)
                    {
                        settingNameInfo.Name.Signal.Value = "Y";
                    }
                    else
                    {
                        settingNameInfo.Name.Signal.Value = "G";
                    }
                }
            }
            settingNameInfo.IsEnabled.Value = isEnabled;

            // Lowering the finish-all counter here is what lets ExecTask's wait loop end once
            // every row has finished.
            DecCountAll();
        }

        /// <summary>
        /// Ends the round by clearing the flag Wait polls, which lets FinishPolling and the next
        /// Exec go on.
        /// </summary>
        protected override void FinishAll()
        {
            lock(_lockDoPolling)
            {
                _doPolling = false;
            }
        }

        /// <summary>
        /// Blocks the calling thread, checking every 100 ms, until no round is running; returns at
        /// once when none is.
        /// </summary>
        private void Wait()
        {
            while(true)
            {
                bool doPolling;
                lock(_lockDoPolling)
                {
                    doPolling = _doPolling;
                }

                if (doPolling == false)
                {
                    break;
                }
                    
                Thread.Sleep(100);
            }
        }
    }
}
