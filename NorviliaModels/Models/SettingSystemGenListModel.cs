/*
 * Builds the list rows from the config entries whose three paths all match, one row per entry in
 * config order, or empties the list. Each new row starts with signal D and disabled, takes its
 * name, address and MAC from the entry, and has blank or zero values elsewhere until an inquiry
 * round fills it. The inquiry and polling models pair matching entries with rows by this same
 * position.
 */
using Norvilia.Services;
using System.Collections.Generic;

namespace Norvilia.Models
{
    public class SettingSystemGenListModel
    {
        private readonly SettingListSystemModel _settingSystemModel;
        private readonly CommonJsonModel        _jsonModel;

        public SettingSystemGenListModel
        (
            SettingListSystemModel settingSystemModel,
            CommonJsonModel        jsonModel
        )
        {
            _settingSystemModel   = settingSystemModel;
            _jsonModel            = jsonModel;
        }

        public void GenList(string pathOne, string pathTwo, string pathThree)
        {
            var configList = GetListInConfigFile(pathOne, pathTwo, pathThree);
            GenListMain(configList);
        }

        public void ClearList()
        {
            _settingSystemModel.SettingListSystemData().Clear();
        }

        private List<AsJsonInfoSearch> GetListInConfigFile(string pathOne, string pathTwo, string pathThree)
        {
            var JsonInfo = _jsonModel.ReadConfigFile(null);
            // An unreadable config gives an empty list, so GenList then leaves the rows cleared.
            if (JsonInfo == null) return new List<AsJsonInfoSearch>();

            var returnList = new List<AsJsonInfoSearch>();

            foreach (var searchData in JsonInfo.Search)
            {
                if (pathOne != searchData.PathOne)     continue;
                if (pathTwo != searchData.PathTwo)     continue;
                if (pathThree != searchData.PathThree) continue;
                returnList.Add(searchData);
            }

            return returnList;
        }

        private void GenListMain(List<AsJsonInfoSearch> configList)
        {
            var settingSystemData   = _settingSystemModel.SettingListSystemData();
            // Cleared first, so repeated calls replace the rows rather than append to them.
            settingSystemData.Clear();

            foreach (var data in configList)
            {
                var settingSystemInfo = new SettingListSystemInfo(
                    d =>
                    {
                        d.Name.Signal.Value       = "D";
                        d.Name.Name.Value         = data.Name;
                        d.Name.IpAddress.Value    = data.IpAddress;
                        d.AudioDevName.Value      = "";
                        d.MacAddress.Value        = data.MacAddress;
                        d.ApiControl.Value        = 0;
                        d.Schedule.Value          = 0;
                        d.Status.Value            = "";
                        d.IsEnabled.Value         = false;
                    }
                );
                settingSystemData.Add(settingSystemInfo);
            }
        }
    }
}
