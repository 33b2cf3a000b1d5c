/*
 * DetachProc casts its target to AsSettingBlockAudioViewModel and sets all seven of its reactive
 * properties and commands to null, without disposing them.
 */
using Norvilia.Models;

namespace Norvilia.ViewModels
{
    public class SettingBlockAudioDetachModelInfo : CommonDetachModelInfo
    {
        #region メソッド
        public override void DetachProc(object target)
        {
            // Any other target type throws InvalidCastException here.
            AsSettingBlockAudioViewModel temp = (AsSettingBlockAudioViewModel)target;

            temp.IsFinishExecCgiSetFirst = null;
            temp.IsWaiting = null;
            temp.IsVisibleProcessing = null;

            temp.Loaded = null;
            temp.SaveClick = null;

            temp.OnFinishExecCgiSetFirst = null;
            temp.OnWaiting = null;
        }
        #endregion //メソッド
    }
}
