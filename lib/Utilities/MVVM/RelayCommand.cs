/*
 * Wraps a delegate and an optional predicate as a WPF ICommand; the command parameter reaches both
 * as T, or as T's default when it is not a T.
 */
using System;
using System.Windows.Input;

namespace Utilities.MVVM
{
    public class RelayCommand<T> : ICommand
    {
        private readonly Action<T> execute;
        private readonly Predicate<T> canExecute;

        public RelayCommand(Action<T> execute)
            : this(execute, null)
        {
        }

        public RelayCommand(Action<T> execute, Predicate<T> canExecute)
        {
            if (execute == null)
                throw new ArgumentNullException("execute");
            this.execute = execute;
            this.canExecute = canExecute;
        }

        // CanExecute reads state that raises no notification, so WPF re-queries it on its own schedule.
        public event EventHandler CanExecuteChanged
        {
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }

        public bool CanExecute(object parameter)
        {
            // With no predicate the command is always enabled; a parameter of another type, such
            // as null for a value type T, reaches the predicate as default(T).
            return canExecute == null || canExecute(Cast(parameter));
        }

        public void Execute(object parameter)
        {
            execute(Cast(parameter));
        }

        private static T Cast(object parameter)
        {
            // No conversion is tried: RelayCommand<int> given the string "5" passes 0, not 5.
            return parameter is T ? (T)parameter : default(T);
        }
    }

    public class ObjectRelayCommand : RelayCommand<object>
    {
        public ObjectRelayCommand(Action<object> execute)
            : base(execute)
        {
        }

        public ObjectRelayCommand(Action<object> execute, Predicate<object> canExecute)
            : base(execute, canExecute)
        {
        }
    }
}
