/*
 * Wraps an Action<T> as a WPF ICommand and casts each command parameter to T before the action
 * runs.
 */
using System;
using System.Windows.Input;

namespace ASDA_Safe.ViewModels
{
    /// <summary>
    /// Command for EventCommandAction: hands the trigger's event argument to the handler.
    /// </summary>
    public class DelegateCommand<T> : ICommand
    {
        private readonly Action<T> execute;

        public DelegateCommand(Action<T> execute)
        {
            this.execute = execute;
        }

        public event EventHandler CanExecuteChanged
        {
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }

        public bool CanExecute(object parameter)
        {
            // Only a null delegate disables the command; the parameter is never inspected.
            return execute != null;
        }

        public void Execute(object parameter)
        {
            // A parameter that cannot be cast to T throws InvalidCastException here.
            execute((T)parameter);
        }
    }
}
