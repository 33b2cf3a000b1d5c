/*
 * Rebuilds the shared audio settings list from the config file. GenList first selects every search
 * entry whose three path values equal the given ones. GenListMain then clears the list and adds
 * one row per selected entry, in config order. Each row starts disabled with a "D" signal and
 * fixed starting values until later inquiries fill it in.
 */
using System.Collections.Generic;

using Norvilia.Services;

namespace Norvilia.Models
{
    public class SettingAudioGenListModel
    {
        private readonly SettingListAudioModel _settingAudioModel;
        private readonly CommonJsonModel _jsonModel;

        public SettingAudioGenListModel(SettingListAudioModel settingAudioModel, CommonJsonModel jsonModel)
        {
            _settingAudioModel = settingAudioModel;
            _jsonModel = jsonModel;
        }

        /// <summary>
        /// Filtering runs before the list is touched. An unreadable config file or no matching
        /// entry still clears the list and leaves it empty.
        /// </summary>
        public void GenList(string pathOne, string pathTwo, string pathThree)
        {
            List<AsJsonInfoSearch> configList = GetListInConfigFile(pathOne, pathTwo, pathThree);

            GenListMain(configList);
        }

        public void ClearList()
        {
            _settingAudioModel.SettingListAudioData().Clear();
        }

        private List<AsJsonInfoSearch> GetListInConfigFile(string pathOne, string pathTwo, string pathThree)
        {
            AsJsonInfo readJsonInfo = _jsonModel.ReadConfigFile();
            // A null read is handled as no matches, not as an error.
            if (readJsonInfo == null) return new List<AsJsonInfoSearch>();

            List<AsJsonInfoSearch> ret = new List<AsJsonInfoSearch>();

            foreach (AsJsonInfoSearch elm in readJsonInfo.Search)
            {
                // Matching is exact string equality on all three paths; an entry that differs in
                // any one of them is skipped.
                if (pathOne == elm.PathOne &&
                    pathTwo == elm.PathTwo &&
                    pathThree == elm.PathThree)
                {
                    ret.Add(elm);
                }
            }

            return ret;
        }

        private void GenListMain(List<AsJsonInfoSearch> configList)
        {
            var settingAudioInfoList = _settingAudioModel.SettingListAudioData();
            // The list is cleared before refilling, so rows from an earlier path selection never
            // remain. Row order follows the order of the matching config entries.
            settingAudioInfoList.Clear();

            foreach (AsJsonInfoSearch elm in configList)
            {
                // Each row takes the entry's name and IP address. The other fields are fixed
                // starting values that polling overwrites once the device answers.
                var settingAudioInfo = new SettingListAudioInfo((d) =>
                {
                    d.Name.Signal.Value                   = "D";
                    d.Name.Name.Value                     = elm.Name;
                    d.Name.IpAddress.Value                = elm.IpAddress;
                    d.OutputLevel.Value                   = 0;
                    d.Limiter.Value                       = 0;
                    d.MicGain.Value                       = 0;
                    d.CaptureRangeIndex.Value             = 2;
                    d.NoiseReductionIndex.Value           = 2;
                    d.FeedbackReducerIndex.Value          = 2;
                    d.NoiseGateIndex.Value                = 3;
                    d.Equalizer60.Value                   = 0;
                    d.Equalizer250.Value                  = 0;
                    d.Equalizer1k.Value                   = 0;
                    d.Equalizer4k.Value                   = 0;
                    d.Equalizer12k.Value                  = 0;
                    d.Status.Value                        = "";
                    d.IsEnabled.Value                     = false;
                });
                settingAudioInfoList.Add(settingAudioInfo);
            }
        }
    }
}
