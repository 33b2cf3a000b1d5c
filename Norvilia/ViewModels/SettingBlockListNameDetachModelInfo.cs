/*
 * Detach handler for AsSettingBlockListNameViewModel: DetachProc casts its target to that
 * ViewModel and sets IsAllSelected, IsEnableDeleteButton and Loaded to null.
 */
using Norvilia.Models;

namespace Norvilia.ViewModels
{
    /// <summary>
    /// SettingBlockListNameDetachModelInfo
    /// </summary>
    public class SettingBlockListNameDetachModelInfo : CommonDetachModelInfo
    {
        /// <summary>
        /// DetachProc
        /// </summary>
        /// <param name="target">target</param>
        /// <returns>なし</returns>
        public override void DetachProc(object target)
        {
            // A target of any other type throws InvalidCastException.
            var cast = (AsSettingBlockListNameViewModel)target;
            cast.IsAllSelected = null;
            cast.IsEnableDeleteButton = null;
            cast.Loaded = null;
        }
    }
}
