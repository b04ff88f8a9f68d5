/*
 * Fixes the generic command's parameter type to object and forwards the execute and optional
 * can-execute delegates to the generic base.
 */
using System;

namespace VallaVex.WindowsPhone7Unleashed
{
    public class DelegateCommand : DelegateCommand<object>
    {
        public DelegateCommand(Action<object> executeAction, Func<object, bool> canExecute)
            : base(executeAction, canExecute) { }

        public DelegateCommand(Action<object> executeAction)
            : base(executeAction) { }
    }
}
