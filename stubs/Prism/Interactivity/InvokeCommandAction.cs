// A small stand-in for Prism (Prism.Core, Prism.Wpf, Prism.Unity), which NuGet does not serve here, holding only the members this program uses.
namespace Prism.Interactivity
{
    /// <summary>
    /// Placed in an <c>i:EventTrigger</c>, executes <c>Command</c> (after CanExecute) with
    /// <c>CommandParameter</c> if it is set, else with the event's args.
    /// </summary>
    public class InvokeCommandAction : Microsoft.Xaml.Behaviors.InvokeCommandAction
    {
        public InvokeCommandAction()
        {
            PassEventArgsToCommand = true;
        }
    }
}
