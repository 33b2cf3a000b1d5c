// A small stand-in for Prism (Prism.Core, Prism.Wpf, Prism.Unity), which NuGet does not serve here, holding only the members this program uses.
using System.Windows;
using System.Windows.Input;
using Microsoft.Xaml.Behaviors;

namespace Prism.Interactivity
{
    /// <summary>
    /// Placed in an <c>i:EventTrigger</c>, executes <see cref="Command"/> (after CanExecute) with
    /// <see cref="CommandParameter"/> if it is set, else with the event's args.
    /// </summary>
    public class InvokeCommandAction : TriggerAction<UIElement>
    {
        public static readonly DependencyProperty CommandProperty = DependencyProperty.Register(
            nameof(Command), typeof(ICommand), typeof(InvokeCommandAction), new PropertyMetadata(null));

        public static readonly DependencyProperty CommandParameterProperty = DependencyProperty.Register(
            nameof(CommandParameter), typeof(object), typeof(InvokeCommandAction), new PropertyMetadata(null));

        public ICommand Command
        {
            get => (ICommand)GetValue(CommandProperty);
            set => SetValue(CommandProperty, value);
        }

        public object CommandParameter
        {
            get => GetValue(CommandParameterProperty);
            set => SetValue(CommandParameterProperty, value);
        }

        protected override void Invoke(object parameter)
        {
            var command = Command;
            if (command == null) return;
            var argument = CommandParameter ?? parameter;
            if (command.CanExecute(argument)) command.Execute(argument);
        }
    }
}
