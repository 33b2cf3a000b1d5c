/*
 * Rebuilds the calibration list from the config entries whose three paths match the selection.
 * GenList resets the select-all flag to false, enables select-all only when at least one entry
 * matches, then replaces every row with a fresh one per entry in config order. Rows start
 * deselected and disabled, with signal "D" and zero output level and limiter.
 * CalibrationFirstCgiInqModel.UpdateList later pairs these rows with the same entries by position.
 */
using System.Collections.Generic;
using Norvilia.Services;
using Reactive.Bindings;

namespace Norvilia.Models
{
    public class CalibrationFirstGenListModel
    {
        protected readonly CalibrationListFirstModel _calibrationFirstModel;
        private readonly CommonJsonModel _jsonModel;
        private readonly CalibrationControlFirstEnableModel _calControlEnableModel;

        public CalibrationFirstGenListModel(CalibrationListFirstModel calibrationFirstModel,
                                            CommonJsonModel jsonModel,
                                            CalibrationControlFirstEnableModel calControlEnableModel)
        {
            _calibrationFirstModel = calibrationFirstModel;
            _jsonModel = jsonModel;
            _calControlEnableModel = calControlEnableModel;
        }

        public void GenList(string pathOne, string pathTwo, string pathThree)
        {
            var configList = GetListInConfigFile(pathOne, pathTwo, pathThree);

            _calControlEnableModel.IsAllSelected.Value = false;
            if (configList.Count > 0)
            {
                _calControlEnableModel.IsEnableSelectAll.Value = true;
            }
            else
            {
                _calControlEnableModel.IsEnableSelectAll.Value = false;
            }

            GenListMain(configList);
        }

        public void ClearList()
        {
            var calibrationList = _calibrationFirstModel.CalibrationListFirstData();
            calibrationList.Clear();
        }

        private List<AsJsonInfoSearch> GetListInConfigFile(string pathOne, string pathTwo, string pathThree)
        {
            var jsonInfo = _jsonModel.ReadConfigFile(null);

            // A config that cannot be read gives an empty list, which leaves select-all disabled
            // and the list empty.
            if (jsonInfo == null)
            {
                return new List<AsJsonInfoSearch>();
            }

            List<AsJsonInfoSearch> retList = new List<AsJsonInfoSearch>();

            foreach (AsJsonInfoSearch search in jsonInfo.Search)
            {
                if (pathOne == search.PathOne && pathTwo == search.PathTwo && pathThree == search.PathThree)
                {
                    retList.Add(search);
                }
            }

            return retList;
        }

        private void GenListMain(List<AsJsonInfoSearch> configList)
        {
            var calibrationList = _calibrationFirstModel.CalibrationListFirstData();

            // The list is cleared even when no entry matches.
            calibrationList.Clear();

            foreach (AsJsonInfoSearch src in configList)
            {
                // The initializer closure captures src, the entry of the current iteration, and
                // copies its name, IP address and description into the new row.
                CalibrationListFirstInfo dst = new CalibrationListFirstInfo((d) =>
                {
                    d.IsSelected.Value = false;
                    d.Name.Signal.Value = "D";
                    d.Name.Name.Value = src.Name;
                    d.Name.IpAddress.Value = src.IpAddress;
                    d.Description.Value = src.Description;
                    d.OutputLevel.Value = 0;
                    d.Limiter.Value = 0;
                    d.IsEnabled.Value = false;
                });
                calibrationList.Add(dst);
            }
        }
    }
}
