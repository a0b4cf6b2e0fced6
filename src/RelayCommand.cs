/*
 * Adapts plain delegates to ICommand for WPF bindings: Execute runs the stored action, and the
 * generic form first casts the command parameter to T.
 */
using System;
using System.Windows.Input;

namespace ObdaDor.Outlookaddin
{
    /// <summary>
    /// Command that runs an action; it can always execute.
    /// </summary>
    public class RelayCommand : ICommand
    {
        private readonly Action _execute;

        public RelayCommand(Action execute)
        {
            _execute = execute;
        }

        /// <summary>
        /// The accessors drop every handler, since CanExecute never changes and there is nothing to
        /// raise.
        /// </summary>
        public event EventHandler CanExecuteChanged { add { } remove { } }

        public bool CanExecute(object parameter)
        {
            return true;
        }

        public void Execute(object parameter)
        {
            _execute();
        }
    }

    public class RelayCommand<T> : ICommand
    {
        private readonly Action<T> _execute;

        public RelayCommand(Action<T> execute)
        {
            _execute = execute;
        }

        public event EventHandler CanExecuteChanged { add { } remove { } }

        public bool CanExecute(object parameter)
        {
            return true;
        }

        public void Execute(object parameter)
        {
            // The cast throws InvalidCastException when the parameter is not a T; a null parameter
            // throws NullReferenceException when T is a value type.
            _execute((T)parameter);
        }
    }
}
