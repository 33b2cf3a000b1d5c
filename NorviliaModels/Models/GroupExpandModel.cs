/*
 * Expands the first group in the shared tree whose three path names, read from the config file,
 * equal the given strings. Expand walks the roots depth-first, descending through ExpandPathTwo
 * and ExpandPathThree, and their true results stop the walk at the first match. Path names come
 * from GetPath, which rereads the config file for every node it checks and walks its Tree by the
 * node's stored indices. Levels a node lacks give empty strings, so a top-level group matches only
 * when pathTwo and pathThree are both empty.
 */
using Reactive.Bindings;
using Norvilia.Services;

namespace Norvilia.Models
{
    public class GroupExpandModel
    {
        #region メンバ変数
        private readonly CommonJsonModel _jsonModel;       //!< JSONモデルクラスインスタンス

        private readonly GroupModel _groupModel;   //!< グループ情報モデルインスタンス
        #endregion


        #region コンストラクタ
        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="jsonModel     ">[in    ] JSONモデルクラスインスタンス</param>
        /// <param name="groupModel    ">[in    ] グループ情報モデルインスタンス</param>
        public GroupExpandModel(CommonJsonModel jsonModel, GroupModel groupModel)
        {
            _jsonModel = jsonModel;

            _groupModel = groupModel;
        }
        #endregion


        #region 公開メンバ関数
        /// <summary>
        /// エクスパンド処理
        /// </summary>
        /// <param name="pathOne  "  >[in    ] パス一【段目】文字列</param>
        /// <param name="pathTwo  "  >[in    ] パス二【段目】文字列</param>
        /// <param name="pathThree"  >[in    ] パス三【段目】文字列</param>
        public void Expand(string pathOne, string pathTwo, string pathThree)
        {
            // ツリー取得
            ReactiveCollection<GroupInfo> groupInfoAry = _groupModel.Root();


            // ツリー検索
            foreach (GroupInfo info in groupInfoAry)
            {
                // １段目パス情報取得
                string one;
                string two;
                string three;
                // The config is reread on each iteration, so the names compared are those in the
                // file at the moment of the check.
                GetPath(info, out one, out two, out three);


                // All three strings must match; with pathOne "A", pathTwo "B" and pathThree "",
                // this test fails for top-level node A, and the search goes on into its children.
                if (pathOne == one && pathTwo == two && pathThree == three)
                {
                    // Only the matching node is marked; the IsExpanded values of its ancestors are
                    // not touched here.
                    info.IsExpanded.Value = true;
                    break;
                }


                if (info.Child != null)
                {
                    // A true result means a descendant matched, so the remaining roots are not
                    // searched.
                    if (ExpandPathTwo(info.Child, pathOne, pathTwo, pathThree) == true)
                    {
                        break;
                    }
                }
            }
        }
        #endregion


        #region 非公開メンバ関数
        /// <summary>
        /// パス情報取得
        /// </summary>
        /// <param name="groupInfo">[in    ] グループ情報</param>
        /// <param name="pathOne"  >[  out] パス一【段目】文字列</param>
        /// <param name="pathTwo"  >[  out] パス二【段目】文字列</param>
        /// <param name="pathThree">[  out] パス三【段目】文字列</param>
        private void GetPath(GroupInfo groupInfo, out string pathOne, out string pathTwo, out string pathThree)
        {
            // Starts from empty strings, so when the config file cannot be read all three names
            // are empty.
            pathOne = "";
            pathTwo = "";
            pathThree = "";


            // コンフィグファイル読み取り
            AsJsonInfo readJsonInfo = _jsonModel.ReadConfigFile();
            if (readJsonInfo == null)
            {
                return;
            }


            AsJsonInfoTree[] readTreeAry = readJsonInfo.Tree.ToArray();


            // 01 --------------------------------------------------
            int idxOne = groupInfo.IndexOne.Value.Value;
            // IndexOne is expected to hold a value here, as it does for every node
            // GroupGenTreeModel builds; it selects an entry of the top-level Tree.
            pathOne = readTreeAry[idxOne].Name;


            // A null IndexTwo marks a top-level node, so pathTwo and pathThree stay empty.
            if (!groupInfo.IndexTwo.Value.HasValue)
            {
                return;
            }
            // 01 --------------------------------------------------


            // 02 --------------------------------------------------
            readTreeAry = readTreeAry[idxOne].Child.ToArray();
            // IndexTwo indexes the child list of the top-level entry, not the top-level Tree.
            int idxTwo = groupInfo.IndexTwo.Value.Value;
            pathTwo = readTreeAry[idxTwo].Name;


            // A null IndexThree marks a second-level node, so pathThree stays empty.
            if (!groupInfo.IndexThree.Value.HasValue)
            {
                return;
            }
            // 02 --------------------------------------------------


            // 03 --------------------------------------------------
            readTreeAry = readTreeAry[idxTwo].Child.ToArray();
            int idxThree = groupInfo.IndexThree.Value.Value;
            pathThree = readTreeAry[idxThree].Name;
            // 03 --------------------------------------------------
        }


        /// <summary>
        /// エクスパンド処理２段目
        /// </summary>
        /// <param name="groupList">[in    ] グループ情報リスト</param>
        /// <param name="pathOne  "  >[in    ] パス一【段目】文字列</param>
        /// <param name="pathTwo  "  >[in    ] パス二【段目】文字列</param>
        /// <param name="pathThree"  >[in    ] パス三【段目】文字列</param>
        /// <returns>true:見つかった場合（後続の検索を終了される）  false:見つからなかった</returns>
        private bool ExpandPathTwo(ReactiveCollection<GroupInfo> groupList, string pathOne, string pathTwo, string pathThree)
        {
            bool ret = false;
            foreach (GroupInfo info in groupList)
            {
                // ２段目パス情報取得
                string one;
                string two;
                string three;
                GetPath(info, out one, out two, out three);


                if (pathOne == one && pathTwo == two && pathThree == three)
                {
                    info.IsExpanded.Value = true;
                    ret = true;
                    break;
                }


                // The children of a second-level node are third-level nodes, which never get
                // children in trees built by GroupGenTreeModel, so the search goes only one level
                // further.
                if (info.Child != null)
                {
                    if (ExpandPathThree(info.Child, pathOne, pathTwo, pathThree) == true)
                    {
                        ret = true;
                        break;
                    }
                }
            }


            return (ret);
        }


        /// <summary>
        /// エクスパンド処理３段目
        /// </summary>
        /// <param name="groupList">[in    ] グループ情報リスト</param>
        /// <param name="pathOne  "  >[in    ] パス一【段目】文字列</param>
        /// <param name="pathTwo  "  >[in    ] パス二【段目】文字列</param>
        /// <param name="pathThree"  >[in    ] パス三【段目】文字列</param>
        /// <returns>true:見つかった場合（後続の検索を終了される）  false:見つからなかった</returns>
        private bool ExpandPathThree(ReactiveCollection<GroupInfo> groupList, string pathOne, string pathTwo, string pathThree)
        {
            bool ret = false;
            foreach (GroupInfo info in groupList)
            {
                // ３段目パス情報取得
                string one;
                string two;
                string three;
                GetPath(info, out one, out two, out three);


                // Third-level nodes are only compared; the walk ends here.
                if (pathOne == one && pathTwo == two && pathThree == three)
                {
                    info.IsExpanded.Value = true;
                    ret = true;
                    break;
                }
            }


            return (ret);
        }
        #endregion
    }
}
