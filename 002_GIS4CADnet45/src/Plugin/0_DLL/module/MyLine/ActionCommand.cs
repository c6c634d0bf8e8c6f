using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows.Input;
using GalaSoft.MvvmLight.Command;

namespace ViewModelCommands
{
    class ActionCommand : ICommand
    {
        readonly RelayCommand relayCommand;
        readonly Action completedAction;
        
        [MethodImplAttribute(MethodImplOptions.NoInlining)]
        public ActionCommand(Action a)
        {
            relayCommand = new RelayCommand(a, false);
        }
        
        [MethodImplAttribute(MethodImplOptions.NoInlining)]
        public ActionCommand(Action a, Action b): this(a)
        {
            completedAction = b;
        }
        
        [MethodImplAttribute(MethodImplOptions.NoInlining)]
        public bool CanExecute(object a)
        {
            return relayCommand.CanExecute(a);
        }
        
        EventHandler canExecuteChanged;
        public event EventHandler CanExecuteChanged {
            [MethodImplAttribute(MethodImplOptions.NoInlining)]
            add {
                EventHandler eventHandler = canExecuteChanged;
                EventHandler eventHandler2;
                do
                {
                    eventHandler2 = eventHandler;
                    EventHandler value2 = (EventHandler)Delegate.Combine(eventHandler2, value);
                    eventHandler = System.Threading.Interlocked.CompareExchange<EventHandler>(ref canExecuteChanged, value2, eventHandler2);
                }
                while (eventHandler != eventHandler2);
            }
            [MethodImplAttribute(MethodImplOptions.NoInlining)]
            remove {
                EventHandler eventHandler = canExecuteChanged;
                EventHandler eventHandler2;
                do
                {
                    eventHandler2 = eventHandler;
                    EventHandler value2 = (EventHandler)Delegate.Remove(eventHandler2, value);
                    eventHandler = System.Threading.Interlocked.CompareExchange<EventHandler>(ref canExecuteChanged, value2, eventHandler2);
                }
                while (eventHandler != eventHandler2);
            }
        }
        
        [MethodImplAttribute(MethodImplOptions.NoInlining)]
        public void Execute(object a)
        {
            ExecuteContext context = new ExecuteContext();
            context.owner = this;
            context.parameter = a;
            if(completedAction == null)
            {
                System.Threading.Tasks.Task.Factory.StartNew(context.RunCommand);
            } else
            {
                System.Threading.Tasks.Task.Factory.StartNew(context.RunCommandAsync).ContinueWith(context.InvokeExecuteAction, System.Threading.Tasks.TaskScheduler.FromCurrentSynchronizationContext());
            }
        }

        private sealed class ExecuteContext
        {
            public ActionCommand owner;
            public object parameter;

            [MethodImplAttribute(MethodImplOptions.NoInlining)]
            internal void RunCommand()
            {
                owner.relayCommand.Execute(parameter);
            }
            [MethodImplAttribute(MethodImplOptions.NoInlining)]
            internal void RunCommandAsync()
            {
                owner.relayCommand.Execute(parameter);
            }
            [MethodImplAttribute(MethodImplOptions.NoInlining)]
            internal void InvokeExecuteAction(Task tsk)
            {
                owner.completedAction();
            }
        }
    }
}
