// A small stand-in for Prism (Prism.Core, Prism.Wpf, Prism.Unity), which NuGet does not serve here, holding only the members this program uses.
using System;
using System.Threading;
using System.Windows.Input;

namespace Prism.Commands
{
    /// <summary>An ICommand that calls the given delegates, with a parameter of type T.</summary>
    public class DelegateCommand<T> : ICommand
    {
        private readonly Action<T> _executeMethod;
        private readonly Func<T, bool> _canExecuteMethod;
        private readonly SynchronizationContext _context = SynchronizationContext.Current;

        public DelegateCommand(Action<T> executeMethod) : this(executeMethod, _ => true) { }

        public DelegateCommand(Action<T> executeMethod, Func<T, bool> canExecuteMethod)
        {
            _executeMethod = executeMethod ?? throw new ArgumentNullException(nameof(executeMethod));
            _canExecuteMethod = canExecuteMethod ?? throw new ArgumentNullException(nameof(canExecuteMethod));
        }

        public event EventHandler CanExecuteChanged;

        public bool CanExecute(T parameter) => _canExecuteMethod(parameter);

        public void Execute(T parameter) => _executeMethod(parameter);

        bool ICommand.CanExecute(object parameter) => CanExecute(Cast(parameter));

        void ICommand.Execute(object parameter) => Execute(Cast(parameter));

        /// <summary>Raises CanExecuteChanged, on the thread that created the command.</summary>
        public void RaiseCanExecuteChanged()
        {
            var handler = CanExecuteChanged;
            if (handler == null) return;
            if (_context != null && _context != SynchronizationContext.Current)
                _context.Post(_ => handler(this, EventArgs.Empty), null);
            else
                handler(this, EventArgs.Empty);
        }

        private static T Cast(object parameter) => parameter is T value ? value : default;
    }
}
