/*
 * Adapts a delegate to ICommand: Execute hands the parameter straight to it, and CanExecute
 * returns true for any parameter.
 */
using System;
using System.Windows.Input;

namespace Ixtelin.Synapse3.ViewModelCommon
{
    public class RelayCommand : ICommand
    {
        private readonly Action<object> execute;

        public RelayCommand(Action<object> execute)
        {
            this.execute = execute;
        }

        // CanExecute is always true, so it never changes.
        public event EventHandler CanExecuteChanged
        {
            // Handlers are discarded, not stored, so subscribing has no effect.
            add { }
            remove { }
        }

        public bool CanExecute(object parameter)
        {
            return true;
        }

        public void Execute(object parameter)
        {
            // No catch here, so an exception from the delegate reaches the caller unchanged.
            execute(parameter);
        }
    }
}
