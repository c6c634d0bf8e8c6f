/*
 * Holds the state of a dialog for defining a field: its name, a value type chosen from
 * extended-data DXF codes, and a flag for applying it to layer entities. LoadedCommand fills the
 * type choices and preselects one. OKCommand checks the name in several steps and sets
 * DialogResult to true only if every check passes, while CancelCommand sets it to false. Each
 * property setter raises a change notification so that bound controls update.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using GalaSoft.MvvmLight.Command;
using SimpleMvvmToolkit;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.ApplicationServices;
using System.Windows.Forms;
using Autodesk.AutoCAD.EditorInput;
using System.Text.RegularExpressions;
using GalaSoft.MvvmLight.Messaging;
using ViewModelCommands;

namespace FieldEditing
{
    class FieldEditorViewModel : ViewModelBase<FieldEditorViewModel>
    {
        #region Constructor
        public FieldEditorViewModel()
        {
            // Writes the backing field directly, so no change notification is raised. The
            // apply-to-layer option starts enabled, while IsApplyLayerEnties itself starts false.
            _isApplyLayerEntiesEnabled = true;
        }
        #endregion

        #region Overrides
        #endregion

        #region Property
        private string _filedName;
        public string FieldName 
        {
            get { return _filedName; }
            set
            {
                _filedName = value;
                NotifyPropertyChanged(vm => vm.FieldName);
            }
        }

        private bool _isApplyLayerEnties;
        public bool IsApplyLayerEnties 
        {
            get { return _isApplyLayerEnties; }
            set
            {
                _isApplyLayerEnties = value;
                NotifyPropertyChanged(vm => vm.IsApplyLayerEnties);
            }
        }

        private bool _isApplyLayerEntiesEnabled;
        public bool IsApplyLayerEntiesEnabled 
        {
            get { return _isApplyLayerEntiesEnabled; }
            set
            {
                _isApplyLayerEntiesEnabled = value;
                NotifyPropertyChanged(vm => vm.IsApplyLayerEntiesEnabled);
            }
        }

        /// <summary>
        /// Maps each offered XData type code to an image path, and stays null until LoadFieldTypes
        /// runs.
        /// </summary>
        private Dictionary<DxfCode, string> _fieldTypes;
        public Dictionary<DxfCode, string> FieldTypes
        {
            get { return _fieldTypes; }
            set
            {
                _fieldTypes = value;
                NotifyPropertyChanged(vm => vm.FieldTypes);
            }
        }

        /// <summary>
        /// The selected entry of FieldTypes. Being a struct it is never null, so before loading it
        /// holds a default pair.
        /// </summary>
        private KeyValuePair<DxfCode, string> _fieldType;
        public KeyValuePair<DxfCode, string> FieldType
        {
            get { return _fieldType; }
            set
            {
                _fieldType = value;
                NotifyPropertyChanged(vm => vm.FieldType);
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
                return new ActionCommand(LoadFieldTypes);
            }
        }

        public ICommand OKCommand 
        {
            get
            {
                return new RelayCommand(() =>
                {
                    // This check runs first because the regex check below would throw on a null
                    // name. Null, empty and whitespace-only names all stop here with a message and
                    // leave DialogResult unchanged.
                    if (string.IsNullOrWhiteSpace(FieldName))
                    {
                        MessageBox.Show("字段名不能为空！", "验证");
                        return;
                    }

                    // A name must start with an ASCII letter followed only by letters or digits.
                    // For example, 'a' and 'road2' pass, while '2road', 'road_id' and names with
                    // non-ASCII letters fail.
                    var regex = new Regex("^([a-zA-Z][A-Za-z0-9]+|[a-zA-Z]+)$");
                    if (!regex.IsMatch(FieldName))
                    {
                        MessageBox.Show("字段名必须为英文！", "验证");
                        return;
                    }

                    // IsKeyword lowercases the name again and compares it against the
                    // comma-separated entries of its fixed string.
                    if (IsKeyword(FieldName.ToLower()))
                    {
                        MessageBox.Show("字段名是关键字，不允许使用！", "验证");
                        return;
                    }

                    DialogResult = true;
                });
            }
        }

        bool IsKeyword(string name)
        {
            return "setはhaveKeyword".Split(',').Contains(name.ToLowerInvariant());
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

        #region Methods
        /// <summary>
        /// Every offered type uses the same icon path, and FirstOrDefault picks the first
        /// enumerated pair as the initial selection.
        /// </summary>
        void LoadFieldTypes()
        {
            var dict = new Dictionary<DxfCode, string>()
            {
                {DxfCode.ExtendedDataAsciiString, @"Resources/Add_16x.png"},
                {DxfCode.ExtendedDataInteger32, @"Resources/Add_16x.png"},
                {DxfCode.ExtendedDataReal, @"Resources/Add_16x.png"},
            };

            FieldTypes = dict;
            FieldType = dict.FirstOrDefault();
        }
        #endregion
    }
}
