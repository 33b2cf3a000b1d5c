// A small stand-in for ReactiveProperty.WPF, which NuGet does not serve here, holding only the members this program uses.
using System.Windows;
using System.Windows.Input;
using Microsoft.Xaml.Behaviors;

namespace Reactive.Bindings.Interactivity
{
    /// <summary>
    /// Placed in an <c>i:EventTrigger</c>, executes <see cref="Command"/> (e.g. a
    /// <c>ReactiveCommand&lt;RoutedEventArgs&gt;</c>) with the event's args, if it can execute.
    /// </summary>
    public class EventToReactiveCommand : TriggerAction<FrameworkElement>
    {
        public static readonly DependencyProperty CommandProperty = DependencyProperty.Register(
            nameof(Command), typeof(ICommand), typeof(EventToReactiveCommand), new PropertyMetadata(null));

        public ICommand Command
        {
            get => (ICommand)GetValue(CommandProperty);
            set => SetValue(CommandProperty, value);
        }

        protected override void Invoke(object parameter)
        {
            var command = Command;
            if (command != null && command.CanExecute(parameter)) command.Execute(parameter);
        }
    }
}
