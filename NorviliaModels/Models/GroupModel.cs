/*
 * Owns the single group-tree collection created in its constructor; Root returns that same
 * instance each time, so every model holding this GroupModel reads and changes one shared tree.
 */
using Reactive.Bindings;

namespace Norvilia.Models
{
    public class GroupModel
    {
        #region メンバ変数
        private readonly ReactiveCollection<GroupInfo> _root; //!< ツリー（根）
        #endregion


        #region コンストラクタ
        /// <summary>
        /// コンストラクタ
        /// </summary>
        public GroupModel()
        {
            _root = new ReactiveCollection<GroupInfo>();
        }
        #endregion


        #region 公開メンバ関数
        /// <summary>
        /// 木の根
        /// </summary>
        /// <returns>木の根</returns>
        public ReactiveCollection<GroupInfo> Root()
        {
            return (_root);
        }
        #endregion
    }
}
