/*
 * Builds the shared group tree from the Tree section of the config file, links each node to its
 * parent, marks a requested path as selected, and records the first selected node as the current
 * group. GenTree first runs the blocking correction in GroupCorrectTreeModel, which refreshes the
 * config file from the devices, and then builds the tree; CorrectTree only starts the correction
 * and builds nothing. GenTreeMain clears the collection returned by GroupModel.Root and refills
 * it, so every holder of that collection sees the new tree. The tree is at most three levels deep,
 * and each node stores its indices into the config tree for later name lookups.
 */
using Reactive.Bindings;
using Norvilia.Services;

namespace Norvilia.Models
{
    public class GroupGenTreeModel
    {
        #region メンバ変数
        private readonly CommonJsonModel _jsonModel;                            //!< JSONモデルクラスインスタンス

        private readonly GroupModel _groupModel;                                //!< グループ情報モデルインスタンス

        private readonly GroupCorrectTreeModel _groupCorrectTreeModel;          //!< ツリー矯正モデルインスタンス

        private readonly GroupSelectModel _groupSelectModel;                    //!< グループ情報選択記憶モデルインスタンス
        #endregion


        #region コンストラクタ
        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="jsonModel            ">[in    ] JSONモデルクラスインスタンス</param>
        /// <param name="groupModel           ">[in    ] グループ情報モデルインスタンス</param>
        /// <param name="groupCorrectTreeModel">[in    ] ツリー矯正モデルインスタンス</param>
        /// <param name="groupSelectModel     ">[in    ] グループ情報選択記憶モデルインスタンス</param>
        public GroupGenTreeModel(CommonJsonModel jsonModel, GroupModel groupModel, GroupCorrectTreeModel groupCorrectTreeModel, GroupSelectModel groupSelectModel)
        {
            _jsonModel = jsonModel;
            _groupModel = groupModel;
            _groupCorrectTreeModel = groupCorrectTreeModel;
            _groupSelectModel = groupSelectModel;
        }
        #endregion


        #region 構造体
        /// <summary>
        /// 選択パス情報
        /// </summary>
        public class SelectPathInfo
        {
            #region メンバ変数
            /// <summary>
            /// Empty strings mark levels that are not requested; SelectTree decides how deep to
            /// match by which fields are empty.
            /// </summary>
            public string pathOne   = "";      //!< パス１
            public string pathTwo   = "";      //!< パス２
            public string pathThree = "";      //!< パス３
            #endregion
        }
        #endregion


        #region 公開メンバ関数
        /// <summary>
        /// ツリー生成（TVから呼ぶ側）
        /// </summary>
        /// <param name="selectPathInfo  "  >[in    ] 選択するパス情報</param>
        public void GenTree(SelectPathInfo selectPathInfo = null)
        {
            // IPアドレスに対して通信して、機器情報をコンフィグファイルに書き込む
            _groupCorrectTreeModel.CorrectTree();


            // ノード作成
            GenTreeMain(selectPathInfo);
        }


        /// <summary>
        /// ツリー矯正処理（Mainから呼ぶ側）
        /// </summary>
        /// <param name="callbackFinish  "  >[in    ] 完了時コールバック（これを渡すとノード作成はスキップされ、ツリー矯正のみ行われる）</param>
        public void CorrectTree(System.Action callbackFinish = null)
        {
            // A callback passed here receives completion of the correction; this call builds no
            // nodes.
            _groupCorrectTreeModel.CorrectTreeMain(callbackFinish);
        }


        /// <summary>
        /// ツリー生成メイン
        /// </summary>
        /// <param name="selectPathInfo  "  >[in    ] 選択するパス情報</param>
        public void GenTreeMain(SelectPathInfo selectPathInfo = null)
        {
            // コンフィグファイル読み取り
            AsJsonInfo readJsonInfo = _jsonModel.ReadConfigFile();
            // Without a config file, the existing tree is left as it is, including the current
            // group.
            if (readJsonInfo == null)
            {
                return;
            }


            // ツリーの根を作成
            ReactiveCollection<GroupInfo> dstList = _groupModel.Root();
            // Root returns the shared collection, so clearing it empties the tree for every
            // binding before the nodes are added again.
            dstList.Clear();


            // グループ情報生成
            AsJsonInfoTree[] readTreeAry = readJsonInfo.Tree.ToArray();
            // Top-level node i stores IndexOne i, matching its position in readTreeAry.
            for (int idxOne = 0; idxOne < readTreeAry.Length; idxOne++)
            {
                GenTree_PathOne(readTreeAry, idxOne, dstList);
            }


            // 子ノードの親を矯正する
            foreach (GroupInfo info in dstList)
            {
                // Parents are linked only after the whole tree exists, because each node is
                // created after its own children.
                CorrectTree_PathOne(info);
            }


            // 選択モードにする項目を選定する
            SelectTree(readTreeAry, dstList, selectPathInfo);


            // 表示ノード全検索
            ChangeCurrentGroupInfo(dstList);
        }


        /// <summary>
        /// ツリー生成：PathOne
        /// </summary>
        /// <param name="readTreeAry">[in    ] readJsonInfoの木構造</param>
        /// <param name="indexPathOne">[in    ] 今回作成するグループ情報のreadTreeAry参照インデックス</param>
        /// <param name="dstList">[  out] 作成ツリー格納先リスト</param>
        private void GenTree_PathOne(AsJsonInfoTree[] readTreeAry, int indexPathOne, ReactiveCollection<GroupInfo> dstList)
        {
            ReactiveCollection<GroupInfo> dstSubList = null;


            // 子作成
            if (readTreeAry[indexPathOne].Child != null && readTreeAry[indexPathOne].Child.Count > 0)
            {
                // Only a non-empty child list gets a collection; a node with no children or zero
                // children keeps Child null, which later walks test before descending.
                AsJsonInfoTree[] readSubTreeAry = readTreeAry[indexPathOne].Child.ToArray();


                dstSubList = new ReactiveCollection<GroupInfo>();


                for (int i = 0; i < readSubTreeAry.Length; i++)
                {
                    // Second-level nodes also receive the top-level index, so each node carries
                    // its full path of indices.
                    GenTree_PathTwo(readSubTreeAry, indexPathOne, i, dstSubList);
                }
            }


            // 自分作成
            GroupInfo groupInfo = new GroupInfo(s =>
            {
                // The lambda runs inside the GroupInfo constructor after IsSelected and IsExpanded
                // are replaced, so the values set here are final.
                s.Name.Value = readTreeAry[indexPathOne].Name;
                s.Child = dstSubList;
                s.IndexOne.Value = indexPathOne;
                // Null lower indices mark this as a top-level node; GroupExpandModel.GetPath stops
                // at the first null index.
                s.IndexTwo.Value = null;
                s.IndexThree.Value = null;
            });


            // 結果格納
            dstList.Add(groupInfo);
        }


        /// <summary>
        /// ツリー生成：PathTwo
        /// </summary>
        /// <param name="readTreeAry">[in    ] readJsonInfoの木構造</param>
        /// <param name="indexPathOne">[in    ] 今回作成するグループ情報のreadTreeAryの添え字（１段）</param>
        /// <param name="indexPathTwo">[in    ] 今回作成するグループ情報のreadTreeAryの添え字（２段）</param>
        /// <param name="dstList">[  out] 作成ツリー格納先リスト</param>
        private void GenTree_PathTwo(AsJsonInfoTree[] readTreeAry, int indexPathOne, int indexPathTwo, ReactiveCollection<GroupInfo> dstList)
        {
            ReactiveCollection<GroupInfo> dstSubList = null;


            // 子作成
            if (readTreeAry[indexPathTwo].Child != null && readTreeAry[indexPathTwo].Child.Count > 0)
            {
                // readTreeAry here is the child array of the top-level entry, so indexPathTwo
                // indexes it and indexPathOne is only stored.
                AsJsonInfoTree[] readSubTreeAry = readTreeAry[indexPathTwo].Child.ToArray();


                dstSubList = new ReactiveCollection<GroupInfo>();


                for (int i = 0; i < readSubTreeAry.Length; i++)
                {
                    GenTree_PathThree(readSubTreeAry, indexPathOne, indexPathTwo, i, dstSubList);
                }
            }


            // 自分作成
            GroupInfo groupInfo = new GroupInfo(s =>
            {
                s.Name.Value = readTreeAry[indexPathTwo].Name;
                s.Child = dstSubList;
                s.IndexOne.Value = indexPathOne;
                s.IndexTwo.Value = indexPathTwo;
                s.IndexThree.Value = null;
            });


            // 結果格納
            dstList.Add(groupInfo);
        }


        /// <summary>
        /// ツリー生成：PathThree
        /// </summary>
        /// <param name="readTreeAry">[in    ] readJsonInfoの木構造</param>
        /// <param name="indexPathOne">[in    ] 今回作成するグループ情報のreadTreeAryの添え字（１段）</param>
        /// <param name="indexPathTwo">[in    ] 今回作成するグループ情報のreadTreeAryの添え字（２段）</param>
        /// <param name="indexPathThree">[in    ] 今回作成するグループ情報のreadTreeAryの添え字（３段）</param>
        /// <param name="dstList">[  out] 作成ツリー格納先リスト</param>
        private void GenTree_PathThree(AsJsonInfoTree[] readTreeAry, int indexPathOne, int indexPathTwo, int indexPathThree, ReactiveCollection<GroupInfo> dstList)
        {
            // 自分作成
            GroupInfo groupInfo = new GroupInfo(s =>
            {
                s.Name.Value = readTreeAry[indexPathThree].Name;
                // Third-level nodes never get children, which caps the tree at three levels.
                s.Child = null;
                s.IndexOne.Value = indexPathOne;
                s.IndexTwo.Value = indexPathTwo;
                s.IndexThree.Value = indexPathThree;
            });


            // 結果格納
            dstList.Add(groupInfo);
        }


        /// <summary>
        /// ツリー矯正
        /// </summary>
        /// <param name="dstInfo">[in    ] 処理情報</param>
        private void CorrectTree_PathOne(GroupInfo dstInfo)
        {
            // Top-level nodes get no parent.
            dstInfo.Parent = null;


            if (dstInfo.Child != null && dstInfo.Child.Count > 0)
            {
                foreach (GroupInfo info in dstInfo.Child)
                {
                    CorrectTree_PathTwo(info, dstInfo);
                }
            }
        }


        /// <summary>
        /// ツリー矯正
        /// </summary>
        /// <param name="dstInfo">[in    ] 処理情報</param>
        /// <param name="parentInfo">[in    ] 親情報</param>
        private void CorrectTree_PathTwo(GroupInfo dstInfo, GroupInfo parentInfo)
        {
            // Parent is set through its Value, so existing subscribers to the property are
            // notified.
            dstInfo.Parent.Value = parentInfo;


            if (dstInfo.Child != null && dstInfo.Child.Count > 0)
            {
                foreach (GroupInfo info in dstInfo.Child)
                {
                    // Third-level nodes are linked here directly rather than through another
                    // recursive step.
                    info.Parent.Value = dstInfo;
                }
            }
        }


        /// <summary>
        /// ツリーの選択
        /// </summary>
        /// <param name="readTreeAry">[in    ] readJsonInfoの木構造</param>
        /// <param name="dstList">[in    ] 判定対象格納先リスト</param>
        /// <param name="selectPathInfo  "  >[in    ] 選択するパス情報</param>
        private void SelectTree(AsJsonInfoTree[] readTreeAry, ReactiveCollection<GroupInfo> dstList, SelectPathInfo selectPathInfo)
        {
            if (selectPathInfo == null)
            {
                return;
            }


            // The first empty field sets the depth: {"A","",""} matches A at the top, {"A","B",""}
            // matches B under A, and {"A","B","C"} matches C under B under A. A pathThree given
            // with an empty pathTwo is ignored.
            if (selectPathInfo.pathTwo == "")
            {
                // pathOne のみ比較
                SelectTree_PathOne(readTreeAry, dstList, selectPathInfo);
            }
            else if (selectPathInfo.pathThree == "")
            {
                // pathOne から比較
                SelectTree_PathTwo(readTreeAry, dstList, selectPathInfo);
            }
            else
            {
                // pathThree まで比較
                SelectTree_PathThree(readTreeAry, dstList, selectPathInfo);
            }
        }


        /// <summary>
        /// 指定選択処理１段階目
        /// </summary>
        /// <param name="readTreeAry">[in    ] readJsonInfoの木構造</param>
        /// <param name="dstList">[in    ] 判定対象格納先リスト</param>
        /// <param name="selectPathInfo  "  >[in    ] 選択するパス情報</param>
        private void SelectTree_PathOne(AsJsonInfoTree[] readTreeAry, ReactiveCollection<GroupInfo> dstList, SelectPathInfo selectPathInfo)
        {
            foreach (GroupInfo dstInfo in dstList)
            {
                // Names are read from the config tree through the stored index, not from the
                // node's Name property, and only the first matching node is selected.
                int indexOne = dstInfo.IndexOne.Value.Value;


                if (readTreeAry[indexOne].Name == selectPathInfo.pathOne)
                {
                    dstInfo.IsSelected.Value = true;
                    break;
                }
            }
        }


        /// <summary>
        /// ツリーの選択
        /// </summary>
        /// <param name="readTreeAry">[in    ] readJsonInfoの木構造</param>
        /// <param name="dstList">[in    ] 判定対象格納先リスト</param>
        /// <param name="selectPathInfo  "  >[in    ] 選択するパス情報</param>
        private void SelectTree_PathTwo(AsJsonInfoTree[] readTreeAry, ReactiveCollection<GroupInfo> dstList, SelectPathInfo selectPathInfo)
        {
            foreach (GroupInfo dstInfo in dstList)
            {
                // 子を持っているかを判定
                if (dstInfo.Child != null && dstInfo.Child.Count > 0)
                {
                    // Top-level nodes without children are skipped, because a second-level match
                    // needs a child list; only the first top-level node with children and a
                    // matching name is searched further.
                    int indexOne = dstInfo.IndexOne.Value.Value;


                    if (readTreeAry[indexOne].Name == selectPathInfo.pathOne)
                    {
                        AsJsonInfoTree[] subReadTreeAry = readTreeAry[indexOne].Child.ToArray();
                        SelectTreeSub_PathTwo(subReadTreeAry, dstInfo.Child, selectPathInfo);
                        break;
                    }
                }
            }
        }


        /// <summary>
        /// 指定選択処理２段階目
        /// </summary>
        /// <param name="readTreeAry">[in    ] readJsonInfoの木構造</param>
        /// <param name="dstList">[in    ] 判定対象格納先リスト</param>
        /// <param name="selectPathInfo  "  >[in    ] 選択するパス情報</param>
        private void SelectTreeSub_PathTwo(AsJsonInfoTree[] readTreeAry, ReactiveCollection<GroupInfo> dstList, SelectPathInfo selectPathInfo)
        {
            foreach (GroupInfo dstInfo in dstList)
            {
                // Here readTreeAry is the child array of the matched top-level entry, so IndexTwo
                // indexes it.
                int indexTwo = dstInfo.IndexTwo.Value.Value;


                if (readTreeAry[indexTwo].Name == selectPathInfo.pathTwo)
                {
                    dstInfo.IsSelected.Value = true;
                    break;
                }
            }
        }


        /// <summary>
        /// ツリーの選択
        /// </summary>
        /// <param name="readTreeAry">[in    ] readJsonInfoの木構造</param>
        /// <param name="dstList">[in    ] 判定対象格納先リスト</param>
        /// <param name="selectPathInfo  "  >[in    ] 選択するパス情報</param>
        private void SelectTree_PathThree(AsJsonInfoTree[] readTreeAry, ReactiveCollection<GroupInfo> dstList, SelectPathInfo selectPathInfo)
        {
            foreach (GroupInfo dstInfo in dstList)
            {
                // 子を持っているかを判定
                if (dstInfo.Child != null && dstInfo.Child.Count > 0)
                {
                    int indexOne = dstInfo.IndexOne.Value.Value;


                    if (readTreeAry[indexOne].Name == selectPathInfo.pathOne)
                    {
                        AsJsonInfoTree[] subReadTreeAry = readTreeAry[indexOne].Child.ToArray();
                        SelectTreeSub_PathThree(subReadTreeAry, dstInfo.Child, selectPathInfo);
                        break;
                    }
                }
            }
        }


        /// <summary>
        /// 指定選択処理２段階目
        /// </summary>
        /// <param name="readTreeAry">[in    ] readJsonInfoの木構造</param>
        /// <param name="dstList">[in    ] 判定対象格納先リスト</param>
        /// <param name="selectPathInfo  "  >[in    ] 選択するパス情報</param>
        private void SelectTreeSub_PathThree(AsJsonInfoTree[] readTreeAry, ReactiveCollection<GroupInfo> dstList, SelectPathInfo selectPathInfo)
        {
            foreach (GroupInfo dstInfo in dstList)
            {
                // 子を持っているかを判定
                if (dstInfo.Child != null && dstInfo.Child.Count > 0)
                {
                    // Second-level nodes without children are skipped, so a third-level path under
                    // a childless node selects nothing.
                    int indexTwo = dstInfo.IndexTwo.Value.Value;


                    if (readTreeAry[indexTwo].Name == selectPathInfo.pathTwo)
                    {
                        AsJsonInfoTree[] subReadTreeAry = readTreeAry[indexTwo].Child.ToArray();
                        SelectTreeSubSub_PathThree(subReadTreeAry, dstInfo.Child, selectPathInfo);
                        break;
                    }
                }
            }
        }


        /// <summary>
        /// 指定選択処理３段階目
        /// </summary>
        /// <param name="readTreeAry">[in    ] readJsonInfoの木構造</param>
        /// <param name="dstList">[in    ] 判定対象格納先リスト</param>
        /// <param name="selectPathInfo  "  >[in    ] 選択するパス情報</param>
        private void SelectTreeSubSub_PathThree(AsJsonInfoTree[] readTreeAry, ReactiveCollection<GroupInfo> dstList, SelectPathInfo selectPathInfo)
        {
            foreach (GroupInfo dstInfo in dstList)
            {
                // readTreeAry here is the child array of the matched second-level entry.
                int indexThree = dstInfo.IndexThree.Value.Value;


                if (readTreeAry[indexThree].Name == selectPathInfo.pathThree)
                {
                    dstInfo.IsSelected.Value = true;
                    break;
                }
            }
        }


        /// <summary>
        /// 表示ノード全検索
        /// </summary>
        /// <param name="dstList">[in    ] RadられるリストRoot</param>
        private void ChangeCurrentGroupInfo(ReactiveCollection<GroupInfo> dstList)
        {
            // Cleared first, so when no node is selected the current group ends up null rather
            // than pointing at a node from the previous tree.
            _groupSelectModel.CurrentGroupInfo.Value = null;


            foreach (GroupInfo dstInfo in dstList)
            {
                // Nodes are visited in pre-order, so a selected parent wins over any selected
                // descendant, and earlier roots win over later ones.
                if (ChangeCurrentGroupInfo_PathOne(dstInfo) == true)
                {
                    break;
                }
            }
        }


        /// <summary>
        /// 表示ノード全検索
        /// </summary>
        /// <param name="dstInfo">[in    ] 判定対象</param>
        private bool ChangeCurrentGroupInfo_PathOne(GroupInfo dstInfo)
        {
            if (dstInfo.IsSelected.Value == true)
            {
                _groupSelectModel.CurrentGroupInfo.Value = dstInfo;
                return (true);
            }


            if (dstInfo.Child != null && dstInfo.Child.Count > 0)
            {
                foreach (GroupInfo info in dstInfo.Child)
                {
                    if (ChangeCurrentGroupInfo_PathTwo(info) == true)
                    {
                        return (true);
                    }
                }
            }


            return (false);
        }


        /// <summary>
        /// 表示ノード全検索
        /// </summary>
        /// <param name="dstInfo">[in    ] 判定対象</param>
        private bool ChangeCurrentGroupInfo_PathTwo(GroupInfo dstInfo)
        {
            if (dstInfo.IsSelected.Value == true)
            {
                _groupSelectModel.CurrentGroupInfo.Value = dstInfo;
                return (true);
            }


            if (dstInfo.Child != null && dstInfo.Child.Count > 0)
            {
                foreach (GroupInfo info in dstInfo.Child)
                {
                    if (ChangeCurrentGroupInfo_PathThree(info) == true)
                    {
                        return (true);
                    }
                }
            }


            return (false);
        }


        /// <summary>
        /// 表示ノード全検索
        /// </summary>
        /// <param name="dstInfo">[in    ] 判定対象</param>
        private bool ChangeCurrentGroupInfo_PathThree(GroupInfo dstInfo)
        {
            // Third-level nodes have no children, so only their own flag is checked.
            if (dstInfo.IsSelected.Value == true)
            {
                _groupSelectModel.CurrentGroupInfo.Value = dstInfo;
                return (true);
            }


            return (false);
        }
        #endregion
    }
}
