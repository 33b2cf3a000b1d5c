/*
 * Detach handler for AsSettingBlockListAudioViewModel: DetachProc casts its target to that
 * ViewModel and sets IsAllSelected and Loaded to null.
 */
using Norvilia.Models;

namespace Norvilia.ViewModels
{
    /// <summary>
    /// SettingBlockListAudioDetachModelInfo
    /// </summary>
    public class SettingBlockListAudioDetachModelInfo : CommonDetachModelInfo
    {
        /// <summary>
        /// DetachProc
        /// </summary>
        /// <param name="target">target</param>
        /// <returns>なし</returns>
        public override void DetachProc(object target)
        {
            // A target of any other type throws InvalidCastException.
            var cast = (AsSettingBlockListAudioViewModel)target;
            cast.IsAllSelected = null;
            cast.Loaded = null;
        }
    }
}
