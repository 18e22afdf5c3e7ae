/*
 * Wraps a parameterless action and an optional predicate as an ICommand; the command parameter is
 * ignored by both Execute and CanExecute.
 */
using System;
using System.Windows.Input;

namespace Resource.Utility
{
    public class RelayCommand : ICommand
    {
        private readonly Action execute;
        private readonly Func<bool> canExecute;

        public RelayCommand(Action execute) : this(execute, null)
        {
        }

        public RelayCommand(Action execute, Func<bool> canExecute)
        {
            this.execute = execute;
            this.canExecute = canExecute;
        }

        public event EventHandler CanExecuteChanged;

        public void RaiseCanExecuteChanged()
        {
            // Bound controls re-query CanExecute only when this is called, so callers must invoke
            // it after the predicate's inputs change.
            CanExecuteChanged?.Invoke(this, EventArgs.Empty);
        }

        public void Execute(object parameter)
        {
            execute?.Invoke();
        }

        public bool CanExecute(object parameter)
        {
            // A null predicate leaves the command always enabled.
            return canExecute == null || canExecute();
        }
    }
}
