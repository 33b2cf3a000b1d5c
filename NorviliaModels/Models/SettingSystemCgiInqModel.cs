/*
 * Runs one full inquiry round against each config entry whose three paths all match the arguments,
 * filling the list rows, then saves names and hands off to polling. UpdateList reads the config
 * and sizes the inquiry slot array to the matching entries. It then resolves credentials and
 * starts inquiries for each entry, pairing the n-th matching entry with the n-th row. FinishRow
 * sets a row's signal and enabled state, then calls DecCountAll. FinishAll writes the current row
 * names back into the config, invokes the stored callback, and then starts the polling model on
 * the same paths.
 */
using Norvilia.Services;
using System;
using System.Collections.Generic;

namespace Norvilia.Models
{
    public class SettingSystemCgiInqModel : SettingSystemCgiInqComModel
    {
        /// <summary>
        /// Started by FinishAll with the paths from the last UpdateList, so periodic inquiries
        /// follow this full round.
        /// </summary>
        protected readonly SettingSystemPollingModel _settingSystemPollingModel;

        /// <summary>
        /// Paths and callback are kept from UpdateList because FinishAll and WriteConfigFile run
        /// later and need the same selection.
        /// </summary>
        private string _pathOne;
        private string _pathTwo;
        private string _pathThree;

        private Action _callbackFinish;

        /// <summary>
        /// Config as read by UpdateList; WriteConfigFile rebuilds its entries from this snapshot
        /// and passes it along with the rebuilt copy.
        /// </summary>
        private AsJsonInfo _readJsonInfo;

        public SettingSystemCgiInqModel (
            SettingListSystemModel settingSystemModel,
            CommonJsonModel jsonModel,
            CommonPasswordModel commonCryptokeyModel,
            SettingSystemPollingModel settingSystemPollingModel
        )
            : base(settingSystemModel, jsonModel, commonCryptokeyModel)
        {
            _settingSystemPollingModel = settingSystemPollingModel;
        }

        public override CgiInqType Type()
        {
            return CgiInqType.KCgiInq_Init;
        }

        /// <summary>
        /// An entry matches only when all three of its paths equal the arguments. Pairing by
        /// position holds when the rows were generated with the same filter in config order.
        /// </summary>
        public void UpdateList (
            string pathOne,
            string pathTwo,
            string pathThree,
            Action callbackFinish
        )
        {
            _pathOne        = pathOne;
            _pathTwo        = pathTwo;
            _pathThree      = pathThree;
            _callbackFinish = callbackFinish;

            // The rows are copied into an array so the indexing below works on a fixed set of row
            // references.
            var settingSystemData   = _settingSystemModel.SettingListSystemData();
            var settingSystemInfo   = new SettingListSystemInfo[settingSystemData.Count];
            settingSystemData.CopyTo(settingSystemInfo, 0);

            _readJsonInfo = _jsonModel.ReadConfigFile(null);
            if (_readJsonInfo == null) return;

            lock (_lockCountFinishAll)
            {
                _countFinishAll = settingSystemData.Count;
            }

            if (settingSystemData.Count == 0)
            {
                _callbackFinish?.Invoke();
                return;
            }

            var cgiCnt = 0;
            foreach (var searchData in _readJsonInfo.Search)
            {
                if (pathOne != searchData.PathOne)     continue;
                if (pathTwo != searchData.PathTwo)     continue;
                if (pathThree != searchData.PathThree) continue;
                cgiCnt++;
            }

            // One slot per matching entry, indexed by cgiIdx; InitInq is given that index for each
            // row.
            _cgiInq = new AsCgiManagerInq[cgiCnt];
            for (var i = 0; i < cgiCnt; i++)
            {
                _cgiInq[i] = null;
            }

            // Only rows paired with a matching entry are queried, so only they are counted.
            lock (_lockCountFinishAll)
            {
                _countFinishAll = cgiCnt;
            }
            if (cgiCnt == 0)
            {
                _callbackFinish?.Invoke();
                return;
            }

            var cgiIdx = 0;
            foreach (var searchData in _readJsonInfo.Search)
            {
                if (pathOne != searchData.PathOne)     continue;
                if (pathTwo != searchData.PathTwo)     continue;
                if (pathThree != searchData.PathThree) continue;

                // A default username means the admin username is used. A password marked
                // same-as-admin uses the admin key directly; otherwise the stored value is
                // decrypted with a key and IV derived from the admin key.
                var ipAddress       = searchData.IpAddress;
                var macAddress      = searchData.MacAddress;
                var username        = searchData.Username.IsDefault == true ?  _commonCryptokeyModel.Username() : searchData.Username.Username;
                var decryptPassword = string.Empty;
                if (searchData.Cryptokey.SameAsAdmin == true)
                {
                    decryptPassword = _commonCryptokeyModel.Cryptokey();
                }
                else
                {
                    byte[] _key = null;
                    byte[] _iv  = null;
                    _commonCryptokeyModel.GenKeyFromPassword(
                        _commonCryptokeyModel.Cryptokey(),
                        out _key,
                        out _iv
                    );
                    decryptPassword = _commonCryptokeyModel.Decrypt(
                        searchData.Cryptokey.Cryptokey,
                        _key,
                        _iv
                    );
                }

                // cgiIdx counts matching entries only, so it is both the inquiry slot and the row
                // position.
                GetListMain(
                    cgiIdx,
                    ipAddress,
                    username,
                    decryptPassword,
                    macAddress,
                    pathOne,
                    pathTwo,
                    pathThree,
                    settingSystemInfo[cgiIdx]
                );
                cgiIdx++;
            }
        }

        private void GetListMain (
            int                      cgiIdx,
            string                   ipAddress,
            string                   user,
            string                   pass,
            string                   macAddress,
            string                   pathOne,
            string                   pathTwo,
            string                   pathThree,
            SettingListSystemInfo    settingSystemInfo
        )
        {
            lock (_lockCountFinishRow)
            {
                // Set to 7 because TryInq starts seven inquiries for this row; it is written under
                // the base's row lock.
                settingSystemInfo.CountFinishRow.Value = 7;
            }

            // InitInq runs first with the slot index and credentials; the inquiries in TryInq then
            // use the same index.
            InitInq(
                cgiIdx,
                ipAddress,
                user,
                pass
            );

            TryInq(
                cgiIdx,
                macAddress,
                pathOne,
                pathTwo,
                pathThree,
                settingSystemInfo
            );
        }

        /// <summary>
        /// Issues seven inquiries in a fixed order; adding or removing one means changing the 7 set
        /// in GetListMain to match.
        /// </summary>
        private void TryInq (
            int                      cgiIdx,
            string                   macAddress,
            string                   pathOne,
            string                   pathTwo,
            string                   pathThree,
            SettingListSystemInfo    settingSystemInfo
        )
        {
            TryInq_Network(
                cgiIdx,
                macAddress,
                settingSystemInfo
            );

            TryInq_System(
                cgiIdx,
                settingSystemInfo
            );

            TryInq_MicInformation(
                cgiIdx,
                pathOne,
                pathTwo,
                pathThree,
                settingSystemInfo
            );

            TryInq_MicSetting(
                cgiIdx,
                settingSystemInfo
            );

            TryInq_Ch1OutputSetting(
                cgiIdx,
                settingSystemInfo
            );

            TryInq_TextApi(
                cgiIdx,
                settingSystemInfo
            );

            TryInq_Main(
                cgiIdx,
                settingSystemInfo
            );
        }

        /// <summary>
        /// Chooses the signal by priority: a failed MAC or path check gives D and disables the row;
        /// otherwise inactive gives R, muted gives Y, and the rest G, all enabled. For example, MAC
        /// and path succeeded, active and muted gives Y, enabled. DecCountAll comes last so signal
        /// and state are set first.
        /// </summary>
        protected override void FinishRow (SettingListSystemInfo settingSystemInfo)
        {
            var isEnabled = true;
            if (!settingSystemInfo.SuccessMacAddress.Value || !settingSystemInfo.SuccessPath.Value)
            {
                settingSystemInfo.Name.Signal.Value = "D";
                isEnabled = false;
            }
            else if (!settingSystemInfo.IsActive.Value)
            {
                settingSystemInfo.Name.Signal.Value = "R";
            }
            else if (settingSystemInfo.MuteForCgi.Value)
            {
                settingSystemInfo.Name.Signal.Value = "Y";
            }
            else
            {
                settingSystemInfo.Name.Signal.Value = "G";
            }
            settingSystemInfo.IsEnabled.Value = isEnabled;

            DecCountAll();
        }

        /// <summary>
        /// Order: names are saved, then the caller is notified, then polling starts; StartPolling
        /// itself stops and waits out any polling already running.
        /// </summary>
        protected override void FinishAll()
        {
            WriteConfigFile();

            _callbackFinish?.Invoke();

            _settingSystemPollingModel.StartPolling(
                _pathOne,
                _pathTwo,
                _pathThree
            );
        }

        private void WriteConfigFile
        (
        )
        {
            // Nothing is written when UpdateList got no config or when the list is empty.
            if (_readJsonInfo == null) return;

            var settingSystemData   = _settingSystemModel.SettingListSystemData();
            if (settingSystemData.Count == 0) return;

            var settingSystemInfo   = new SettingListSystemInfo[settingSystemData.Count];
            settingSystemData.CopyTo(settingSystemInfo, 0);

            var writeJsonInfo = new AsJsonInfo();
            writeJsonInfo.Search = new List<AsJsonInfoSearch>();

            int j = 0;
            // Every config entry is carried over, and only entries matching the stored paths take
            // the current row name, in the same position order UpdateList used. For example, with
            // entries A (match), B (other) and C (match), A gets row 0's name, C gets row 1's, and
            // B keeps its own.
            foreach (var searchData in _readJsonInfo.Search)
            {
                var writeJsonInfoSearch = new AsJsonInfoSearch(searchData);

                if (
                    _pathOne == searchData.PathOne &&
                    _pathTwo == searchData.PathTwo &&
                    _pathThree == searchData.PathThree
                )
                {
                    writeJsonInfoSearch.Name = settingSystemInfo[j].Name.Name.Value;
                    j++;
                }

                writeJsonInfo.Search.Add(writeJsonInfoSearch);
            }

            // Both the config as read and the rebuilt one are passed.
            _jsonModel.WriteConfigFile(
                _readJsonInfo,
                writeJsonInfo
            );
        }
    }
}
