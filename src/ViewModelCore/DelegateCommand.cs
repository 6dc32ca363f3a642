using System;
using System.Windows.Input;

namespace TouchDesigner.ViewModelCore
{
    /// <summary>
    /// ICommand adapter that converts the untyped command parameter to T before calling the
    /// delegates.
    /// </summary>
    public class DelegateCommand<T> : ICommand
    {
        private readonly Predicate<T> _canExecute;
        private readonly Action<T> _execute;

        public event EventHandler CanExecuteChanged;

        public DelegateCommand(Action<T> execute) : this(execute, null)
        {
        }

        public DelegateCommand(Action<T> execute, Predicate<T> canExecute)
        {
            _execute = execute;
            _canExecute = canExecute;
        }

        public bool CanExecute(object parameter)
        {
            // With no predicate the command can always execute. A null parameter becomes
            // default(T). A value that already is a T is passed as it is. Any other value goes
            // through Convert.ChangeType, which throws if it cannot convert, such as the string
            // "abc" to int.
            return _canExecute == null || _canExecute(ConvertParameter(parameter));
        }

        public void Execute(object parameter)
        {
            _execute(ConvertParameter(parameter));
        }

        private static T ConvertParameter(object parameter)
        {
            if (parameter == null)
                return default(T);
            if (parameter is T)
                return (T)parameter;
            return (T)Convert.ChangeType(parameter, Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T));
        }

        /// <summary>
        /// Bound controls query CanExecute again when this event fires.
        /// </summary>
        public void RaiseCanExecuteChanged()
        {
            CanExecuteChanged?.Invoke(this, EventArgs.Empty);
        }
    }
}
