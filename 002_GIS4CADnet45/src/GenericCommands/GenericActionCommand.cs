/*
 * Wraps an MVVM Light RelayCommand<T> as an ICommand whose Execute runs the wrapped action on a
 * thread-pool task instead of the calling thread. CanExecute goes straight to the relay command.
 * Subscriptions to CanExecuteChanged are kept in a private field updated without locks. Execute
 * returns at once, so the caller gets no completion signal and sees no exception thrown by the
 * action.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows.Input;
using GalaSoft.MvvmLight.Command;

namespace GenericCommands
{
    class GenericActionCommand<T>:ICommand
    {

        readonly RelayCommand<T> relayCommand;

        
        public GenericActionCommand(Action<T> act)
        {
            // The false argument is MVVM Light's keepTargetAlive flag, so the relay command refers
            // to act's target only weakly.
            relayCommand = new RelayCommand<T>(act, false);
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
                // Lock-free add: build a new list from the last value read and swap it in only if
                // the field still holds that value. Otherwise retry with the value another thread
                // stored.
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
                // Same retry loop as add, removing the handler instead of combining it.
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
            GenericExecuteContext context = new GenericExecuteContext();
            context.owner = this;
            context.parameter = a;
            // The task is started and not awaited, so the action runs later on a pool thread.
            Task.Factory.StartNew(context.RunCommand);
        }

        /// <summary>
        /// Carries the owner and parameter of one Execute call into the task delegate, so each call
        /// gets its own copy.
        /// </summary>
        private sealed class GenericExecuteContext
        {
            public GenericActionCommand<T> owner;
            public object parameter;

            public void RunCommand()
            {
                owner.relayCommand.Execute(parameter);
            }
        }

    }
}
