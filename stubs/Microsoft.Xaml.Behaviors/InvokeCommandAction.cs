// A small stand-in for Microsoft.Xaml.Behaviors.Wpf, which NuGet does not serve here, holding only the members this program uses.
using System.Windows;
using System.Windows.Input;

namespace Microsoft.Xaml.Behaviors
{
    /// <summary>
    /// Executes <see cref="Command"/> (after CanExecute) with <see cref="CommandParameter"/> if it
    /// is set, else with the trigger's parameter (the event args) if
    /// <see cref="PassEventArgsToCommand"/>, else with null.
    /// </summary>
    public class InvokeCommandAction : TriggerAction<DependencyObject>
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

        public bool PassEventArgsToCommand { get; set; }

        protected override void Invoke(object parameter)
        {
            var command = Command;
            if (command == null) return;
            var argument = CommandParameter ?? (PassEventArgsToCommand ? parameter : null);
            if (command.CanExecute(argument)) command.Execute(argument);
        }
    }
}
