/*
 * Rebuilds the firmware row list from config-file entries whose three paths equal the given ones,
 * in config order. Each new row starts unselected and disabled, with signal "D" and empty version
 * and status; FirmwareCgiInqModel later fills them by querying the devices. ExceededSelection is
 * reset because every rebuilt row is unselected.
 */
using System;
using System.Collections.Generic;
using Reactive.Bindings;
using Norvilia.Services;

namespace Norvilia.Models
{
    public class FirmwareGenListModel
    {
        private readonly FirmwareModel _firmwareModel;
        private readonly CommonJsonModel _jsonModel;
        private readonly FirmwareButtonEnableModel _firmwareButtonEnableModel;

        public FirmwareGenListModel(FirmwareModel firmwareModel,
                                    CommonJsonModel jsonModel,
                                    FirmwareButtonEnableModel firmwareButtonEnableModel)
        {
            _firmwareModel              = firmwareModel;
            _jsonModel                  = jsonModel;
            _firmwareButtonEnableModel  = firmwareButtonEnableModel;
        }

        public void GenList(string pathOne, string pathTwo, string pathThree)
        {
            var configList = GetListInConfigFile(pathOne, pathTwo, pathThree);

            _firmwareButtonEnableModel.ExceededSelection.Value = false;

            GenListMain( configList );
        }

        public void ClearList()
        {
            _firmwareModel.FirmwareData().Clear();
        }

        private List<AsJsonInfoSearch> GetListInConfigFile(string pathOne, string pathTwo, string pathThree)
        {
            var readJsonInfo = _jsonModel.ReadConfigFile();
            // No config file yields an empty list, so GenListMain clears all rows.
            if ( readJsonInfo == null ) {
                return new List<AsJsonInfoSearch>();
            }

            var searchList = new List<AsJsonInfoSearch>();

            foreach ( var search in readJsonInfo.Search ) {
                if ( pathOne == search.PathOne && pathTwo == search.PathTwo && pathThree == search.PathThree) {
                    searchList.Add( search );
                }
            }

            return searchList;
        }

        private void GenListMain(List<AsJsonInfoSearch> configList)
        {
            var firmwareData = _firmwareModel.FirmwareData();
            // Existing rows are cleared first, so the list always mirrors the current matches and
            // row positions follow config order.
            firmwareData.Clear();

            foreach ( var src in configList ) {
                var firmwareInfo = new FirmwareInfo(info => {
                    info.IsSelected.Value = false;
                    info.Name.Signal.Value = "D";
                    info.Name.Name.Value = src.Name;
                    info.Name.IpAddress.Value = src.IpAddress;
                    info.ModelName.Value = src.ModelName;
                    info.Version.Value = "";
                    info.Status.Value = "";
                    info.IsEnabled.Value = false;
                });

                firmwareData.Add( firmwareInfo );
            }
        }
    }
}
