// Stand-in for Actipro's DelegateCommand<T> (not the maker's code), written from the callers in this repo.
using System;
using System.Windows.Input;

namespace ActiproSoftware.Windows.Input
{
    /// <summary>An <see cref="ICommand"/> that calls delegates. A parameter that is not a T reaches them as default(T).</summary>
    public class DelegateCommand<T> : ICommand
    {
        private readonly Action<T> execute;
        private readonly Func<T, bool>? canExecute;

        public DelegateCommand(Action<T> execute)
            : this(execute, null)
        {
        }

        public DelegateCommand(Action<T> execute, Func<T, bool>? canExecute)
        {
            this.execute = execute ?? throw new ArgumentNullException(nameof(execute));
            this.canExecute = canExecute;
        }

        public event EventHandler? CanExecuteChanged
        {
            add => CommandManager.RequerySuggested += value;
            remove => CommandManager.RequerySuggested -= value;
        }

        public bool CanExecute(object? parameter) => canExecute == null || canExecute(Convert(parameter));

        public void Execute(object? parameter) => execute(Convert(parameter));

        private static T Convert(object? parameter) => parameter is T value ? value : default!;
    }
}
