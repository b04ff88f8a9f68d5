using System;
using System.Windows.Input;

namespace VallaVex.WindowsPhone7Unleashed
{
    /// <summary>
    /// An ICommand that runs an action with the command parameter. Without a canExecute function
    /// it can always execute.
    /// </summary>
    public class DelegateCommand<T> : ICommand
    {
        private readonly Action<T> executeAction;
        private readonly Func<T, bool> canExecute;

        public DelegateCommand(Action<T> executeAction, Func<T, bool> canExecute)
        {
            this.executeAction = executeAction;
            this.canExecute = canExecute;
        }

        public DelegateCommand(Action<T> executeAction)
            : this(executeAction, null) { }

        public event EventHandler CanExecuteChanged { add { } remove { } }

        public bool CanExecute(object parameter)
        {
            return canExecute == null || canExecute((T)parameter);
        }

        public void Execute(object parameter)
        {
            executeAction((T)parameter);
        }
    }
}
