/*
 * Backs a yes/no confirmation dialog. The OK and Cancel commands set the nullable DialogResult to
 * true or false and raise a change notification for it, so a bound view can react. The result
 * stays null until one of them runs.
 */
using System.Windows.Input;
using GalaSoft.MvvmLight.Command;
using SimpleMvvmToolkit;
using ViewModelCommands;

namespace ConfirmationDialogs
{
    class ConfirmViewModel :  ViewModelBase<ConfirmViewModel>
    {
        #region Property
        private bool? _dialogResult;
        public bool? DialogResult
        {
            get { return _dialogResult; }
            set
            {
                _dialogResult = value;
                NotifyPropertyChanged(vm => vm.DialogResult);
            }
        }
        #endregion

        #region Command
        public ICommand LoadedCommand
        {
            get
            {
                return new ActionCommand(() =>
                {

                });
            }
        }

        /// <summary>
        /// Each read of this property builds a new command instance, and the same holds for
        /// CancelCommand.
        /// </summary>
        public ICommand OKCommand 
        {
            get
            {
                return new RelayCommand(() =>
                {
                    DialogResult = true;
                });
            }
        }

        public ICommand CancelCommand
        {
            get
            {
                return new RelayCommand(() =>
                {
                    DialogResult = false;
                });
            }
        }
        #endregion
    }
}
