// Stand-in for MvvmLight's RelayCommand and RelayCommand<T>: commands that run the action they are given.
using System;
using System.Windows.Input;

namespace GalaSoft.MvvmLight.Command
{
    public class RelayCommand : ICommand
    {
        private readonly Action execute;

        public RelayCommand(Action execute) : this(execute, false)
        {
        }

        // keepTargetAlive only concerns the lifetime of the action's target: the stand-in keeps it alive.
        public RelayCommand(Action execute, bool keepTargetAlive)
        {
            this.execute = execute;
        }

        // No CanExecute condition is ever given, so it never changes.
        public event EventHandler CanExecuteChanged { add { } remove { } }

        public bool CanExecute(object parameter)
        {
            return true;
        }

        public void Execute(object parameter)
        {
            execute();
        }
    }

    public class RelayCommand<T> : ICommand
    {
        private readonly Action<T> execute;

        public RelayCommand(Action<T> execute) : this(execute, false)
        {
        }

        public RelayCommand(Action<T> execute, bool keepTargetAlive)
        {
            this.execute = execute;
        }

        public event EventHandler CanExecuteChanged { add { } remove { } }

        public bool CanExecute(object parameter)
        {
            return true;
        }

        public void Execute(object parameter)
        {
            execute((T)parameter);
        }
    }
}
