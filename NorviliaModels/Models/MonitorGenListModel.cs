/*
 * Builds the monitor row list from the configuration file. GenList reads the config and keeps the
 * search entries whose three path levels all equal the given ones. It then rebuilds the shared
 * list held by MonitorModel with one MonitorInfo per kept entry, in config order. Each new row
 * starts disabled with signal "D", zero levels and the LED off, so no row looks live until polling
 * fills it in. ClearList empties that same shared list without reading the config.
 */
using Norvilia.Services;

using System.Collections.Generic;

namespace Norvilia.Models
{
    /***************************************************************************************************/
    /// <summary>
    ///     モニターに割り当てるCGI情報リスト生成モデルクラス
    /// </summary>
    /***************************************************************************************************/
    public class MonitorGenListModel
    {
        /// <summary>
        /// Owner of the shared monitor list. ClearList and GenListMain both act on the list it
        /// returns, and MonitorPollingModel reads the same list.
        /// </summary>
        private readonly MonitorModel _monitorModel;
        private readonly CommonJsonModel _jsonModel;

        /***********************************************************************************************/
        /// <summary>
        ///     コンストラクタ
        /// </summary>
        /// <param name="monitorModel"> モニターモデルインスタンス   </param>
        /// <param name="jsonModel">　　 共通Jsonモデルインスタンス　 </param>
        /***********************************************************************************************/
        public MonitorGenListModel(MonitorModel monitorModel, CommonJsonModel jsonModel)
        {
            _monitorModel = monitorModel;
            _jsonModel = jsonModel;
        }

        /***********************************************************************************************/
        /// <summary>
        ///     リスト生成
        /// </summary>
        /// <param name="pathOne">      第1階層名      </param>
        /// <param name="pathTwo">      第2階層名      </param>
        /// <param name="pathThree">    第3階層名      </param>
        /***********************************************************************************************/
        public void GenList(string pathOne, string pathTwo, string pathThree)
        {
            // Filtering and rebuilding are separate steps. An unreadable config still reaches
            // GenListMain, as an empty list, and so ends in an emptied monitor list.
            List<AsJsonInfoSearch> configList = GetListInConfigFile(pathOne, pathTwo, pathThree);
            GenListMain(configList);
        }

        /***********************************************************************************************/
        /// <summary>
        ///     リストクリア処理
        /// </summary>
        /***********************************************************************************************/
        public void ClearList()
        {
            _monitorModel.MonitorData().Clear();
        }

        /***********************************************************************************************/
        /// <summary>
        ///     コンフィグファイル内のリストを取得
        /// </summary>
        /// <param name="pathOne">      第1階層名      </param>
        /// <param name="pathTwo">      第2階層名      </param>
        /// <param name="pathThree">    第3階層名      </param>
        /// <returns> コンフィグファイル内のリスト  </returns>
        /***********************************************************************************************/
        private List<AsJsonInfoSearch> GetListInConfigFile(string pathOne, string pathTwo, string pathThree)
        {
            // The config is read again on every call, and a null result means nothing could be
            // read.
            AsJsonInfo jsonInfo = _jsonModel.ReadConfigFile(null);     // Jsonファイル読み込み処理
            if (jsonInfo == null)
            {
                return new List<AsJsonInfoSearch>();
            }

            List<AsJsonInfoSearch> configList = new List<AsJsonInfoSearch>();   // 指定階層リスト
            foreach (AsJsonInfoSearch search in jsonInfo.Search)
            {
                // All three levels must match under ordinal, case-sensitive string equality. For
                // example, with ("A","B","C") an entry at ("A","B","D") or ("a","B","C") is
                // skipped.
                if (pathOne == search.PathOne && pathTwo == search.PathTwo && pathThree == search.PathThree)
                {
                    configList.Add(search);
                }
            }
            return configList;
        }

        /***********************************************************************************************/
        /// <summary>
        ///     リスト生成メイン処理
        /// </summary>
        /// <param name="configList">   コンフィグファイルからのリスト </param>
        /***********************************************************************************************/
        private void GenListMain(List<AsJsonInfoSearch> configList)
        {
            // The list is cleared before it is filled, so repeated GenList calls replace rows
            // rather than append to them.
            var monitorList = _monitorModel.MonitorData();  // モニタリストリスト

            // モニタリストをクリア
            monitorList.Clear();

            // モニタリスト生成
            foreach (var src in configList)
            {
                // Rows are added in config order. MonitorPollingModel.UpdateList pairs the n-th
                // row with the n-th matching entry, so this order must stay the same as its
                // filter.
                MonitorInfo monitorInfo = new MonitorInfo((d) =>
                {
                    d.Name.Signal.Value = "D";
                    d.Name.Name.Value = src.Name;
                    d.Name.IpAddress.Value = src.IpAddress;
                    d.Description.Value = src.Description;
                    // Zero levels and a disabled row are also what FinishRow in
                    // MonitorPollingModel writes when the MAC address or path check fails, so a
                    // fresh row and a failed one look the same.
                    d.OutputLevel.Value = 0;
                    d.Limiter.Value = 0;
                    d.MicGain.Value = 0;
                    d.Led.Value = false;
                    d.IsEnabled.Value = false;
                });
                monitorList.Add(monitorInfo);
            }
        }

    }
}
