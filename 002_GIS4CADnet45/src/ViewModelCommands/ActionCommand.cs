/*
 * Adapts a parameterless MVVM Light RelayCommand to ICommand and runs the action on a thread-pool
 * task when executed. The two-argument constructor adds a completion action that runs after the
 * first one finishes. It is scheduled on the synchronization context current at the Execute call,
 * which is the UI thread when called from there. Each Execute builds its own ExecuteContext to
 * carry the owner and parameter into the task. CanExecute goes to the relay command, and
 * CanExecuteChanged stores subscriptions with lock-free updates.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows.Input;
using GalaSoft.MvvmLight.Command;

namespace ViewModelCommands
{
    class ActionCommand : ICommand
    {
        readonly RelayCommand relayCommand;
        /// <summary>
        /// Null when built with the one-argument constructor. Execute checks it to decide whether
        /// to chain a continuation.
        /// </summary>
        readonly Action completedAction;
        
        public ActionCommand(Action a)
        {
            relayCommand = new RelayCommand(a, false);
        }
        
        /// <summary>
        /// Chains to the one-argument constructor so the relay command exists before the completion
        /// action is stored.
        /// </summary>
        public ActionCommand(Action a, Action b): this(a)
        {
            completedAction = b;
        }
        
        public bool CanExecute(object a)
        {
            return relayCommand.CanExecute(a);
        }
        
        EventHandler canExecuteChanged;
        public event EventHandler CanExecuteChanged {
            add {
                EventHandler eventHandler = canExecuteChanged;
                EventHandler eventHandler2;
                // Lock-free add: retry until the swap succeeds against an unchanged field value.
                do
                {
                    eventHandler2 = eventHandler;
                    EventHandler value2 = (EventHandler)Delegate.Combine(eventHandler2, value);
                    eventHandler = System.Threading.Interlocked.CompareExchange<EventHandler>(ref canExecuteChanged, value2, eventHandler2);
                }
                while (eventHandler != eventHandler2);
            }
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
        
        public void Execute(object a)
        {
            ExecuteContext context = new ExecuteContext();
            context.owner = this;
            context.parameter = a;
            // With no completion action the task is fire-and-forget.
            if(completedAction == null)
            {
                System.Threading.Tasks.Task.Factory.StartNew(context.RunCommand);
            } else
            {
                // FromCurrentSynchronizationContext throws if the calling thread has no
                // synchronization context, so this branch needs a caller such as a UI thread. With
                // default options the continuation also runs when the action faults.
                System.Threading.Tasks.Task.Factory.StartNew(context.RunCommandAsync).ContinueWith(context.InvokeExecuteAction, System.Threading.Tasks.TaskScheduler.FromCurrentSynchronizationContext());
            }
        }

        private sealed class ExecuteContext
        {
            public ActionCommand owner;
            public object parameter;

            internal void RunCommand()
            {
                owner.relayCommand.Execute(parameter);
            }
            internal void RunCommandAsync()
            {
                owner.relayCommand.Execute(parameter);
            }
            /// <summary>
            /// The finished task is not inspected, so the completion action runs whatever the
            /// outcome.
            /// </summary>
            internal void InvokeExecuteAction(Task tsk)
            {
                owner.completedAction();
            }
        }
    }
}
