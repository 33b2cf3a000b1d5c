/*
 * Tracks which tree node the user has picked and which page is showing, and drives the per-page
 * list models from that pair. A selection is held in CurrentGroupInfo as up to three indices, and
 * GetPath turns them into three names by walking the tree read from the config file. SelectedTree
 * stops every polling model, then does one of two things: it clears all lists when nothing is
 * picked, or it builds and refreshes the list for CurrentPage only. ClearList, ClearTree and
 * Unselect each reset a smaller part of this state. CurrentPage must be set before SelectedTree or
 * ClearList, since both branch on it.
 */
using System;
using System.Linq;
using System.Reactive.Disposables;

using Reactive.Bindings;
using Reactive.Bindings.Extensions;

using Norvilia.Services;



namespace Norvilia.Models
{
    /// <summary>
    /// Owns only CurrentGroupInfo; every other model it holds is passed into the constructor and
    /// kept as given, and Dispose releases CurrentGroupInfo alone.
    /// </summary>
    public class GroupSelectModel : IDisposable
    {

        /// <summary>
        /// The monitor, two calibration, firmware and three setting pages each come as a GenList,
        /// CgiInq and Polling trio. SelectedTree uses the first two to load a page, and the Polling
        /// members are only ever told to FinishPolling here.
        /// </summary>
        private readonly MonitorGenListModel _monitorGenListModel;
        private readonly MonitorCgiInqModel _monitorCgiInqModel;
        private readonly MonitorPollingModel _monitorPollingModel;

        private readonly CalibrationFirstGenListModel _calibrationFirstGenListModel;
        private readonly CalibrationFirstCgiInqModel _calibrationFirstCgiInqModel;
        private readonly CalibrationFirstPollingModel _calibrationFirstPollingModel;

        private readonly CalibrationSecondGenListModel _calibrationSecondGenListModel;
        private readonly CalibrationSecondCgiInqModel _calibrationSecondCgiInqModel;
        private readonly CalibrationSecondPollingModel _calibrationSecondPollingModel;

        private readonly FirmwareGenListModel _firmwareGenListModel;
        private readonly FirmwareCgiInqModel _firmwareCgiInqModel;
        private readonly FirmwarePollingModel _firmwarePollingModel;

        private readonly SettingNameGenListModel _settingNameGenListModel;
        private readonly SettingNameCgiInqModel _settingNameCgiInqModel;
        private readonly SettingNamePollingModel _settingNamePollingModel;

        private readonly SettingSystemGenListModel _settingSystemGenListModel;
        private readonly SettingSystemCgiInqModel _settingSystemCgiInqModel;
        private readonly SettingSystemPollingModel _settingSystemPollingModel;

        private readonly SettingAudioGenListModel _settingAudioGenListModel;
        private readonly SettingAudioCgiInqModel _settingAudioCgiInqModel;
        private readonly SettingAudioPollingModel _settingAudioPollingModel;

        /// <summary>
        /// Network and Export have a list model but no CgiInq or Polling partner here, so they are
        /// filled by one GenList call and have no polling to stop.
        /// </summary>
        private readonly SettingNetworkGenListModel _settingNetworkGenListModel;
        private readonly ExportModel _exportModel;

        private readonly CommonJsonModel _jsonModel;
        private readonly GroupModel _groupModel;
        private readonly MainPageTreeModel _mainPageTreeModel;

        /// <summary>
        /// Not tied to any page list; it is stopped along with the page polling models whenever
        /// SelectedTree or ClearTree runs.
        /// </summary>
        private readonly SearchCgiPasswordPollingModel _searchCgiPasswordPollingModel;



        /// <summary>
        /// Page identifiers for CurrentPage; kNum_PageType comes after the last page and so equals
        /// 11, the number of pages listed.
        /// </summary>
        public enum PageType
        {
            KPage_Monitor = 0,
            KPage_SettingName = 1,
            KPage_SettingAudio = 2,
            KPage_SettingNetwork = 3,
            KPage_SettingSystem = 4,
            KPage_CalibrationFirst = 5,
            KPage_CalibrationSecond = 6,
            KPage_Firmware = 7,
            KPage_Search = 8,
            KPage_Import = 9,
            KPage_Export = 10,

            kNum_PageType
        };
        private readonly CompositeDisposable _disposables = new CompositeDisposable();
        /// <summary>
        /// Explicit interface implementation, so Dispose is reachable only through an IDisposable
        /// reference; it releases CurrentGroupInfo, the one item added to _disposables.
        /// </summary>
        void IDisposable.Dispose() { _disposables.Dispose(); }

        /// <summary>
        /// Starts on Search, which SelectedTree answers by only running the callback and ClearList
        /// answers by doing nothing.
        /// </summary>
        public PageType CurrentPage { get; set; } = PageType.KPage_Search;


        public GroupSelectModel(MonitorGenListModel monitorGenListModel,
                                MonitorCgiInqModel monitorCgiInqModel,
                                MonitorPollingModel monitorPollingModel,

                                CalibrationFirstGenListModel calibrationFirstGenListModel,
                                CalibrationFirstCgiInqModel calibrationFirstCgiInqModel,
                                CalibrationFirstPollingModel calibrationFirstPollingModel,

                                CalibrationSecondGenListModel calibrationSecondGenListModel,
                                CalibrationSecondCgiInqModel calibrationSecondCgiInqModel,
                                CalibrationSecondPollingModel calibrationSecondPollingModel,

                                FirmwareGenListModel firmwareGenListModel,
                                FirmwareCgiInqModel firmwareCgiInqModel,
                                FirmwarePollingModel firmwarePollingModel,

                                SettingNameGenListModel settingNameGenListModel,
                                SettingNameCgiInqModel settingNameCgiInqModel,
                                SettingNamePollingModel settingNamePollingModel,

                                SettingSystemGenListModel settingSystemGenListModel,
                                SettingSystemCgiInqModel settingSystemCgiInqModel,
                                SettingSystemPollingModel settingSystemPollingModel,

                                SettingAudioGenListModel settingAudioGenListModel,
                                SettingAudioCgiInqModel settingAudioCgiInqModel,
                                SettingAudioPollingModel settingAudioPollingModel,

                                CommonJsonModel jsonModel,
                                GroupModel groupModel,
                                MainPageTreeModel mainPageTreeModel,
                                SearchCgiPasswordPollingModel searchCgiPasswordPollingModel,
                                SettingNetworkGenListModel settingNetworkGenListModel,
                                ExportModel exportModel)
        {
            _monitorGenListModel = monitorGenListModel;
            _monitorCgiInqModel = monitorCgiInqModel;
            _monitorPollingModel = monitorPollingModel;

            _calibrationFirstGenListModel = calibrationFirstGenListModel;
            _calibrationFirstCgiInqModel = calibrationFirstCgiInqModel;
            _calibrationFirstPollingModel = calibrationFirstPollingModel;

            _calibrationSecondGenListModel = calibrationSecondGenListModel;
            _calibrationSecondCgiInqModel = calibrationSecondCgiInqModel;
            _calibrationSecondPollingModel = calibrationSecondPollingModel;

            _firmwareGenListModel = firmwareGenListModel;
            _firmwareCgiInqModel = firmwareCgiInqModel;
            _firmwarePollingModel = firmwarePollingModel;

            _settingNameGenListModel = settingNameGenListModel;
            _settingNameCgiInqModel = settingNameCgiInqModel;
            _settingNamePollingModel = settingNamePollingModel;

            _settingSystemGenListModel = settingSystemGenListModel;
            _settingSystemCgiInqModel = settingSystemCgiInqModel;
            _settingSystemPollingModel = settingSystemPollingModel;

            _settingAudioGenListModel = settingAudioGenListModel;
            _settingAudioCgiInqModel = settingAudioCgiInqModel;
            _settingAudioPollingModel = settingAudioPollingModel;

            _jsonModel = jsonModel;
            _groupModel = groupModel;
            _mainPageTreeModel = mainPageTreeModel;
            _searchCgiPasswordPollingModel = searchCgiPasswordPollingModel;
            _settingNetworkGenListModel = settingNetworkGenListModel;
            _exportModel = exportModel;

            // Registered with _disposables so Dispose tears it down; the value starts as null, so
            // GetPath reports no selection until a tree node is assigned.
            CurrentGroupInfo = new ReactiveProperty<GroupInfo>().AddTo(_disposables);
            CurrentGroupInfo.Value = null;
        }

        /// <summary>
        /// Null means nothing is selected. Otherwise IndexOne, IndexTwo and IndexThree locate the
        /// node level by level in the config tree, and each deeper index is read only when the one
        /// above it has a value.
        /// </summary>
        public ReactiveProperty<GroupInfo> CurrentGroupInfo { get; set; }

        public ReactiveCommand Loaded { get; }



        /// <summary>
        /// Stops every page's polling first, so no earlier poll keeps running or writes into a list
        /// after the selection changes. Loading then follows CurrentPage, so set CurrentPage before
        /// calling this. SettingNetwork and Export fill their lists from the config alone; Search and
        /// Import load nothing.
        /// </summary>
        public void SelectedTree(Action callbackFinish = null)
        {
            bool hasSelected;
            string pathOne, pathTwo, pathThree;
            // Resolved first so the branch below knows whether anything is selected; levels that
            // are not selected come back as empty strings.
            GetPath(out hasSelected, out pathOne, out pathTwo, out pathThree);

            _monitorPollingModel.FinishPolling();
            _calibrationFirstPollingModel.FinishPolling();
            _calibrationSecondPollingModel.FinishPolling();
            _firmwarePollingModel.FinishPolling();
            _settingNamePollingModel.FinishPolling();
            _settingSystemPollingModel.FinishPolling();
            _settingAudioPollingModel.FinishPolling();
            _searchCgiPasswordPollingModel.FinishPolling();

            if (false == hasSelected)
            {
                // With no selection the skip flag is reset and every list, Network and Export
                // included, is emptied; the callback then runs before SelectedTree returns.
                _mainPageTreeModel.SkipSelectedTree.Value = false;
                _monitorGenListModel.ClearList();
                _calibrationFirstGenListModel.ClearList();
                _calibrationSecondGenListModel.ClearList();
                _firmwareGenListModel.ClearList();
                _settingNameGenListModel.ClearList();
                _settingSystemGenListModel.ClearList();
                _settingAudioGenListModel.ClearList();
                _settingNetworkGenListModel.ClearList();
                _exportModel.ClearList();

                if(null != callbackFinish)
                {
                    callbackFinish();
                }
            }
            else
            {
                // hasSelected is true whenever IndexOne has a value, even if the config file could
                // not be read; in that case every call below receives three empty strings.
                switch (CurrentPage)
                {
                    case PageType.KPage_Monitor:
                        // GenList builds the rows from the three names, and UpdateList is then
                        // handed callbackFinish, so for these pages completion is signalled from
                        // UpdateList rather than from SelectedTree itself.
                        _monitorGenListModel.GenList(pathOne, pathTwo, pathThree);
                        _monitorCgiInqModel.UpdateList(pathOne, pathTwo, pathThree, callbackFinish);
                        break;
                    case PageType.KPage_CalibrationFirst:
                        _calibrationFirstGenListModel.GenList(pathOne, pathTwo, pathThree);
                        _calibrationFirstCgiInqModel.UpdateList(pathOne, pathTwo, pathThree, callbackFinish);
                        break;
                    case PageType.KPage_CalibrationSecond:
                        // The second calibration page builds its list without the path names; only
                        // its UpdateList call receives them.
                        _calibrationSecondGenListModel.SetCalibrationListSecondModel();
                        _calibrationSecondCgiInqModel.UpdateList(pathOne, pathTwo, pathThree, callbackFinish);
                        break;
                    case PageType.KPage_Firmware:
                        _firmwareGenListModel.GenList(pathOne, pathTwo, pathThree);
                        _firmwareCgiInqModel.UpdateList(pathOne, pathTwo, pathThree, callbackFinish);
                        break;
                    case PageType.KPage_SettingName:
                        _settingNameGenListModel.GenList(pathOne, pathTwo, pathThree);
                        _settingNameCgiInqModel.UpdateList(pathOne, pathTwo, pathThree, callbackFinish);
                        break;
                    case PageType.KPage_SettingSystem:
                        _settingSystemGenListModel.GenList(pathOne, pathTwo, pathThree);
                        _settingSystemCgiInqModel.UpdateList(pathOne, pathTwo, pathThree, callbackFinish);
                        break;
                    case PageType.KPage_SettingAudio:
                        _settingAudioGenListModel.GenList(pathOne, pathTwo, pathThree);
                        _settingAudioCgiInqModel.UpdateList(pathOne, pathTwo, pathThree, callbackFinish);
                        break;
                    case PageType.KPage_SettingNetwork:
                        _settingNetworkGenListModel.GenList(pathOne, pathTwo, pathThree);
                        // No request follows GenList for Network or Export, so the callback is
                        // invoked straight away.
                        if (null != callbackFinish) callbackFinish();
                        break;
                    case PageType.KPage_Export:
                        _exportModel.GenList(pathOne, pathTwo, pathThree);
                        if (null != callbackFinish) callbackFinish();
                        break;
                    default:
                        // Search and Import have no list from the tree; they open at once.
                        if (null != callbackFinish) callbackFinish();
                        break;
                }
            }

        }

        /// <summary>
        /// Fills the names one level at a time and stops at the first index without a value.
        /// Example: IndexOne 1, IndexTwo 0 and IndexThree null give pathOne = Tree[1].Name, pathTwo
        /// = Tree[1].Child[0].Name and pathThree = "".
        /// </summary>
        public void GetPath(out bool selected, out string pathOne, out string pathTwo, out string pathThree)
        {
            // Every output is set up front so that each early return leaves them defined, with
            // three empty strings as the default.
            selected = false;
            pathOne = "";
            pathTwo = "";
            pathThree = "";

            // Only IndexOne decides whether anything is selected; IndexTwo and IndexThree are
            // checked later and only narrow the path.
            if (null == CurrentGroupInfo.Value ||
                false == CurrentGroupInfo.Value.IndexOne.Value.HasValue)
            {
                return;
            }
            // selected is set before the config read, so a failed read still reports a selection,
            // just with empty paths.
            selected = true;

            // The config file is read again on every call; a null result ends the method here with
            // pathOne still empty.
            AsJsonInfo jsonKind = _jsonModel.ReadConfigFile(null);
            if (null == jsonKind)
            {
                return;
            }

            // Indices are applied directly to these arrays, so each one must be in range for the
            // current config tree, or the indexing throws IndexOutOfRangeException.
            var jsonListOne = jsonKind.Tree.ToArray();
            int indexOne = CurrentGroupInfo.Value.IndexOne.Value.Value;
            pathOne = jsonListOne[indexOne].Name;

            if (false == CurrentGroupInfo.Value.IndexTwo.Value.HasValue)
            {
                return;
            }

            // Level two is the Child list of the level-one entry chosen above, so IndexTwo counts
            // within that entry only.
            var jsonListTwo = jsonListOne[indexOne].Child.ToArray();
            int indexTwo = CurrentGroupInfo.Value.IndexTwo.Value.Value;
            pathTwo = jsonListTwo[indexTwo].Name;

            if (false == CurrentGroupInfo.Value.IndexThree.Value.HasValue)
            {
                return;
            }

            // Likewise, IndexThree counts within the Child list of the chosen level-two entry.
            var jsonListThree = jsonListTwo[indexTwo].Child.ToArray();
            int indexThree = CurrentGroupInfo.Value.IndexThree.Value.Value;
            pathThree = jsonListThree[indexThree].Name;
        }

        /// <summary>
        /// Clears the selection in CurrentGroupInfo and the IsSelected flag on every node of the
        /// group model's three-level tree. Lists and polling are left alone, so a later
        /// SelectedTree would find nothing selected and clear all lists.
        /// </summary>
        public void Unselect()
        {
            CurrentGroupInfo.Value = null;
            var root = _groupModel.Root();
            // Nodes with a null Child end the walk there; UnselectPathTwo and UnselectPathThree
            // cover levels two and three.
            foreach (var item in root)
            {
                item.IsSelected.Value = false;
                if (null != item.Child)
                {
                    UnselectPathTwo(item.Child);
                }
            }
        }

        /// <summary>
        /// Affects only CurrentPage: its polling is stopped before its list is cleared, and other
        /// pages keep their lists and polling. Network and Export have no polling model here, so
        /// they are only cleared.
        /// </summary>
        public void ClearList()
        {
            // Pages with no list of their own, Search and Import, fall through and do nothing.
            switch (CurrentPage)
            {
                case PageType.KPage_Monitor:
                    _monitorPollingModel.FinishPolling();
                    _monitorGenListModel.ClearList();
                    break;
                case PageType.KPage_CalibrationFirst:
                    _calibrationFirstPollingModel.FinishPolling();
                    _calibrationFirstGenListModel.ClearList();
                    break;
                case PageType.KPage_CalibrationSecond:
                    _calibrationSecondPollingModel.FinishPolling();
                    _calibrationSecondGenListModel.ClearList();
                    break;
                case PageType.KPage_Firmware:
                    _firmwarePollingModel.FinishPolling();
                    _firmwareGenListModel.ClearList();
                    break;
                case PageType.KPage_SettingName:
                    _settingNamePollingModel.FinishPolling();
                    _settingNameGenListModel.ClearList();
                    break;
                case PageType.KPage_SettingSystem:
                    _settingSystemPollingModel.FinishPolling();
                    _settingSystemGenListModel.ClearList();
                    break;
                case PageType.KPage_SettingAudio:
                    _settingAudioPollingModel.FinishPolling();
                    _settingAudioGenListModel.ClearList();
                    break;
                case PageType.KPage_SettingNetwork:
                    _settingNetworkGenListModel.ClearList();
                    break;
                case PageType.KPage_Export:
                    _exportModel.ClearList();
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Works like the unselected branch of SelectedTree but unconditionally: it stops all eight
        /// polling models, resets SkipSelectedTree, clears seven lists and runs the callback. The
        /// Network and Export lists are not cleared here, and CurrentGroupInfo keeps its value.
        /// </summary>
        public void ClearTree(Action callbackFinish = null)
        {
            _monitorPollingModel.FinishPolling();
            _calibrationFirstPollingModel.FinishPolling();
            _calibrationSecondPollingModel.FinishPolling();
            _firmwarePollingModel.FinishPolling();
            _settingNamePollingModel.FinishPolling();
            _settingSystemPollingModel.FinishPolling();
            _settingAudioPollingModel.FinishPolling();
            _searchCgiPasswordPollingModel.FinishPolling();

            _mainPageTreeModel.SkipSelectedTree.Value = false;
            _monitorGenListModel.ClearList();
            _calibrationFirstGenListModel.ClearList();
            _calibrationSecondGenListModel.ClearList();
            _firmwareGenListModel.ClearList();
            _settingNameGenListModel.ClearList();
            _settingSystemGenListModel.ClearList();
            _settingAudioGenListModel.ClearList();

            if (null != callbackFinish)
            {
                callbackFinish();
            }

        }

        /// <summary>
        /// Goes one level deeper through each Child; the children of third-level nodes are not
        /// visited.
        /// </summary>
        private void UnselectPathTwo(ReactiveCollection<GroupInfo> groupList)
        {
            foreach (var item in groupList)
            {
                item.IsSelected.Value = false;
                if (null != item.Child)
                {
                    UnselectPathThree(item.Child);
                }
            }

        }

        /// <summary>
        /// Leaf level of the walk: only IsSelected is cleared, and Child is not followed.
        /// </summary>
        private void UnselectPathThree(ReactiveCollection<GroupInfo> groupList)
        {
            foreach (var item in groupList)
            {
                item.IsSelected.Value = false;
            }

        }

    }

}
