/*
 * Backs a dialog that shows a list of field names with one selected name, both bound through
 * change-notifying properties. OK asks the user to confirm, warning that changing fields hampers
 * regenerating the changed objects. It sets DialogResult to true only when the user answers OK,
 * and Cancel sets it to false.
 */
using System.Collections.Generic;
using System.Windows.Input;
using GalaSoft.MvvmLight.Command;
using SimpleMvvmToolkit;
using System.Windows.Forms;
using Autodesk.AutoCAD.DatabaseServices;
using ViewModelCommands;

namespace FieldListDialogs
{
    class FieldListViewModel : ViewModelBase<FieldListViewModel>
    {
        #region Constructor
        public FieldListViewModel()
        {
        }
        #endregion

        #region Overrides
        #endregion

        #region Property
        /// <summary>
        /// Replacing the list raises a notification, but adding to or removing from the same List
        /// instance does not.
        /// </summary>
        List<string> _filedNames;
        public List<string> FieldNames
        {
            get { return _filedNames; }
            set
            {
                _filedNames = value;
                NotifyPropertyChanged(vm => vm.FieldNames);
            }
        }

        /// <summary>
        /// The currently chosen name; nothing here checks that it appears in FieldNames.
        /// </summary>
        string _filedName;
        public string FieldName
        {
            get { return _filedName; }
            set
            {
                _filedName = value;
                NotifyPropertyChanged(vm => vm.FieldName);
            }
        }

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

        public ICommand OKCommand 
        {
            get
            {
                return new RelayCommand(() =>
                {
                    // Answering Cancel in this message box leaves DialogResult as it was, so this
                    // click reports no result.
                    if (MessageBox.Show(@"警告：修改字段将不利于被修改对象的重生成！您确认要保存修改吗？", @"提示", MessageBoxButtons.OKCancel) == System.Windows.Forms.DialogResult.OK)
                    {
                        DialogResult = true;
                    }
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
