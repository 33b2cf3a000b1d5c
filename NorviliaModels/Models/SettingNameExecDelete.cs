/*
 * Removes from the config the search entries whose three paths equal the arguments and whose
 * paired row has its Delete flag set, then writes the result back. Rows are paired with matching
 * entries by position. Entries that do not match are copied unchanged, and the original order is
 * kept.
 */
using Norvilia.Services;
using System;
using System.Collections.Generic;

namespace Norvilia.Models
{
    public class SettingNameExecDelete
    {
        #region フィールド
        private readonly SettingListNameModel _settingListNameModel;
        private readonly CommonJsonModel _jsonModel;
        #endregion

        #region コンストラクタ
        public SettingNameExecDelete(SettingListNameModel settingListNameModel, CommonJsonModel jsonModel)
        {
            _settingListNameModel = settingListNameModel;
            _jsonModel = jsonModel;
        }
        #endregion

        #region メソッド
        public void DeleteMic(string pathOne, string pathTwo, string pathThree)
        {
            var settingNameDataList = _settingListNameModel.SettingListNameData();
            SettingListNameInfo[] settingNameData = new SettingListNameInfo[settingNameDataList.Count];
            settingNameDataList.CopyTo(settingNameData, 0);

            var json = _jsonModel.ReadConfigFile();
            // Without a config nothing is written.
            if (json == null)
            {
                return;
            }
            AsJsonInfo newJson = new AsJsonInfo();
            newJson.Search = new List<AsJsonInfoSearch>();

            // count advances only on matching entries, so the third matching entry is checked
            // against row 2.
            int count = 0;
            foreach (var settingNameInfo in json.Search)
            {
                AsJsonInfoSearch searchInfo = new AsJsonInfoSearch(settingNameInfo);
                if ((pathOne != settingNameInfo.PathOne) ||
                    (pathTwo != settingNameInfo.PathTwo) ||
                    (pathThree != settingNameInfo.PathThree))
                {
                    newJson.Search.Add(searchInfo);
                    continue;
                }
                if (settingNameData[count].Delete.Value == false)
                {
                    newJson.Search.Add(searchInfo);
                }
                count++;
            }
            // Both the config that was read and the rebuilt one are handed to WriteConfigFile.
            _jsonModel.WriteConfigFile(json, newJson);
        }
        #endregion
    }
}
