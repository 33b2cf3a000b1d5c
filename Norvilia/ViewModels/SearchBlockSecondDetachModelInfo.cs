/*
 * Nulls the bindable members of an AsSearchBlockSecondViewModel: its six reactive properties and
 * five commands.
 */
using Reactive.Bindings;
using Norvilia.Models;

namespace Norvilia.ViewModels
{
    public class SearchBlockSecondDetachModelInfo : CommonDetachModelInfo
    {
        public override void DetachProc(object target)
        {
            // A target of any other type throws InvalidCastException.
            var t = (AsSearchBlockSecondViewModel)target;

            t.IsEnableSearchButtonSecond = null;
            t.IsSuccessCgiPassword = null;
            t.IsFinishCgiPassword = null;
            t.TypeSuccessCgiPassword = null;
            t.TypeFinishCgiPassword = null;
            t.IsVisibleProcessing = null;

            t.Loaded = null;

            t.CancelClick = null;
            t.NextClick = null;

            t.OnSuccessCgiPassword = null;
            t.OnFinishCgiPassword = null;
        }
    }
}
