/*
 * Builds the setting rows held in the shared SettingListNameModel from the config file. GenList
 * reads the config and keeps the search entries whose three path values all equal the given ones.
 * It then replaces the list's contents with one new row per kept entry, in config order. ClearList
 * empties the same list.
 */
using System.Collections.Generic;
using Norvilia.Services;

namespace Norvilia.Models
{
    public class SettingNameGenListModel
    {
        private readonly SettingListNameModel _settingNameModel;
        private readonly CommonJsonModel      _jsonModel;

        public SettingNameGenListModel(SettingListNameModel settingNameModel, CommonJsonModel jsonModel)
        {
            _settingNameModel = settingNameModel;
            _jsonModel        = jsonModel;
        }

        /// <summary>
        /// Reading and filtering happen first, so if the config can't be read the row list is still
        /// cleared and left empty.
        /// </summary>
        public void GenList(string pathOne, string pathTwo, string pathThree)
        {
            List<AsJsonInfoSearch> configList = GetListInConfigFile(pathOne, pathTwo, pathThree);
            GenListMain(configList);
        }

        public void ClearList()
        {
            _settingNameModel.SettingListNameData().Clear();
        }

        /// <summary>
        /// Returns an empty list when ReadConfigFile gives null. Matching is exact string equality
        /// on all three paths: entries (A,B,C) and (A,B,D) with arguments A,B,C keep only the
        /// first.
        /// </summary>
        private List<AsJsonInfoSearch> GetListInConfigFile(string pathOne, string pathTwo, string pathThree)
        {
            AsJsonInfo readJsonInfo = _jsonModel.ReadConfigFile();
            if (readJsonInfo == null)
            {
                return new List<AsJsonInfoSearch>();
            }

            List<AsJsonInfoSearch> configList = new List<AsJsonInfoSearch>();
            foreach (AsJsonInfoSearch info in readJsonInfo.Search)
            {
                if (pathOne   == info.PathOne && 
                    pathTwo   == info.PathTwo && 
                    pathThree == info.PathThree)
                {
                    configList.Add(info);
                }
            }
            return configList;
        }
        
        private void GenListMain(List<AsJsonInfoSearch> configList)
        {
            var list = _settingNameModel.SettingListNameData();
            // Clearing first makes each call replace the rows rather than append to them, so
            // calling GenList twice doesn't duplicate them.
            list.Clear();
            
            foreach (AsJsonInfoSearch configInfo in configList)
            {
                // Every new row starts with signal "D" and IsEnabled false, and the entry's name
                // is copied into both the displayed name and the input field.
                SettingListNameInfo newInfo = new SettingListNameInfo(d =>
                {
                    d.Name.Signal.Value      = "D";
                    d.Name.Name.Value        = configInfo.Name;
                    d.Name.IpAddress.Value   = configInfo.IpAddress;
                    d.NameInput.Value        = configInfo.Name;
                    d.Description.Value       = configInfo.Description;
                    d.PathOne.Value          = configInfo.PathOne;
                    d.PathTwo.Value          = configInfo.PathTwo;
                    d.PathThree.Value        = configInfo.PathThree;
                    d.IsEnabled.Value        = false;
                });
                list.Add(newInfo);
            }
        }
    }
}
