/*
 * Picks a default group in the shared tree by following the first node at each level, up to three
 * levels deep, and makes the deepest node found the current and selected group. Each stage returns
 * null for an empty list, and the stage above then keeps its own node, so a first node whose child
 * list exists but is empty is itself chosen.
 */
using Reactive.Bindings;

namespace Norvilia.Models
{
    public class GroupDefaultSelectModel
    {
        #region メンバ変数
        private readonly GroupModel _groupModel;   //!< グループ情報モデルインスタンス

        private readonly GroupSelectModel _groupSelectModel;    //!< グループ情報選択記憶モデルインスタンス
        #endregion


        #region コンストラクタ
        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="groupModel">[in    ] グループ情報モデルインスタンス</param>
        /// <param name="groupSelectModel">[in    ] グループ情報選択記憶モデルインスタンス</param>
        public GroupDefaultSelectModel(GroupModel groupModel, GroupSelectModel groupSelectModel)
        {
            _groupModel = groupModel;

            _groupSelectModel = groupSelectModel;
        }
        #endregion


        #region 公開メンバ関数
        /// <summary>
        /// 選択処理
        /// </summary>
        public void Select()
        {
            GroupInfo info = SelectPathOne();
            // A null result means the root had no nodes; the current group and all IsSelected
            // flags are then left as they were.
            if (info != null)
            {
                _groupSelectModel.CurrentGroupInfo.Value = info;
                info.IsSelected.Value = true;
            }
        }
        #endregion


        #region 非公開メンバ関数
        /// <summary>
        /// 指定処理１段階目
        /// </summary>
        private GroupInfo SelectPathOne()
        {
            // ツリー取得
            ReactiveCollection<GroupInfo> tree = _groupModel.Root();


            // リストが空であるかを判定
            if (tree.Count == 0)
            {
                return (null);
            }


            // ここに到達した場合、最低１件は選択対象が存在するものとする
            GroupInfo tmp = tree[0];


            // 子を持っていた場合
            if (tmp.Child != null)
            {
                // Example: if the root is [A], A's children are [B], and B's child list exists but
                // is empty, the third stage returns null, so B is returned and selected.
                GroupInfo info = SelectPathTwo(tmp.Child);
                if (info != null)
                {
                    tmp = info;
                }
            }


            return (tmp);
        }


        /// <summary>
        /// 指定処理２段階目
        /// </summary>
        /// <param name="groupList">[in    ] グループ情報リスト</param>
        private GroupInfo SelectPathTwo(ReactiveCollection<GroupInfo> groupList)
        {
            // リストが空であるかを判定
            if (groupList.Count == 0)
            {
                return (null);
            }


            // ここに到達した場合、最低１件は選択対象が存在するものとする
            GroupInfo tmp = groupList[0];


            // 子を持っていた場合
            if (tmp.Child != null)
            {
                GroupInfo info = SelectPathThree(tmp.Child);
                if (info != null)
                {
                    tmp = info;
                }
            }


            return (tmp);
        }


        /// <summary>
        /// 指定処理３段階目
        /// </summary>
        /// <param name="groupList">[in    ] グループ情報リスト</param>
        private GroupInfo SelectPathThree(ReactiveCollection<GroupInfo> groupList)
        {
            // リストが空であるかを判定
            if (groupList.Count == 0)
            {
                // Nodes at the third level are taken without looking at their children.
                return (null);
            }


            // ここに到達した場合、最低１件は選択対象が存在するものとする
            return (groupList[0]);
        }
        #endregion
    }
}
