using System;
using System.Windows.Input;

namespace GalraNo.Api.Nexus.ServiceManager.Commands
{
    /// <summary>
    /// Runs a handler with the command parameter; canExecute, when given, decides whether it may
    /// run. RaiseCanExecuteChanged makes bound controls ask again.
    /// </summary>
    public class DelegateCommand : ICommand
    {
        private readonly CommandHandler _execute;
        private readonly Func<object, bool> _canExecute;

        public DelegateCommand(CommandHandler execute, Func<object, bool> canExecute = null)
        {
            _execute = execute ?? throw new ArgumentNullException(nameof(execute));
            _canExecute = canExecute;
        }

        public event EventHandler CanExecuteChanged;

        public bool CanExecute(object parameter)
        {
            return _canExecute == null || _canExecute(parameter);
        }

        public void Execute(object parameter)
        {
            _execute(parameter);
        }

        public void RaiseCanExecuteChanged()
        {
            CanExecuteChanged?.Invoke(this, EventArgs.Empty);
        }
    }
}
