/*
 * Adapts a vmAction delegate to WPF's ICommand. The view model given at construction is stored and
 * handed back to the action on every Execute, together with the command parameter cast to a
 * string.
 */
using System;
using System.Windows.Input;

namespace AiryRemocon.ViewModels
{
    public class DelegateCommand : ICommand
    {
        private ViewBase vm;

        public delegate void vmAction(ViewBase vm, String obj);

        private readonly vmAction execute;
        private readonly Func<bool> canExecute;

        public event EventHandler CanExecuteChanged;


        public DelegateCommand(ViewBase vm, vmAction execute, Func<bool> canExecute = null)
        {
            this.vm = vm;
            this.execute = execute;
            this.canExecute = canExecute;
        }

        //------------------------
        // ICommand 
        //------------------------
        public void Execute(object parameter)
        {
            // A parameter that is not a string fails this cast with InvalidCastException, while a
            // null parameter passes through as null.
            execute(vm, (String)parameter);
        }

        public bool CanExecute(object parameter)
        {
            // With no predicate supplied, the command is always enabled.
            if (canExecute == null)
                return true;
            else
                return canExecute();
        }
    }
}
