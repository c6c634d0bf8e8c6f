/*
 * View model for a dialog that picks one input file format. On load it fills InputFormats from the
 * shared FileFormatModel list. InputFormat holds the chosen entry. OK or Cancel set DialogResult
 * to true or false. Every setter raises a change notification so bound views see the new value.
 */
using GalaSoft.MvvmLight.Command;
using GISSaaS.IO;
using GISSaaS.IO.Format;
using SimpleMvvmToolkit;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;

namespace InputFormatPicker
{
    /// <summary>
    /// 輸入檔輸出格式交換資料模型
    /// </summary>
    internal class InputFormatViewModel : ViewModelBase<InputFormatViewModel>
    {
        private ObservableCollection<IFileFormat> inputFormats;
        /// <summary>
        /// Stays null until something sets it, so a true DialogResult does not by itself mean a
        /// format was chosen.
        /// </summary>
        private IFileFormat inputFormat;
        /// <summary>
        /// Null until OK or Cancel runs; null therefore means neither command has run yet.
        /// </summary>
        private bool? dialogResult;

        /// <summary>
        /// 可用於輸入的輸出檔格式
        /// </summary>
        public ObservableCollection<IFileFormat> InputFormats
        {
            get { return inputFormats; }
            set
            {
                inputFormats = value;
                NotifyPropertyChanged(m => m.InputFormats);
            }
        }
        /// <summary>
        /// 所選取的輸入檔格式
        /// </summary>
        public IFileFormat InputFormat
        {
            get { return inputFormat; }
            set
            {
                inputFormat = value;
                NotifyPropertyChanged(m => m.InputFormat);
            }
        }
        /// <summary>
        /// DialogResult 結果是否成功
        /// </summary>
        public bool? DialogResult
        {
            get { return dialogResult; }
            set
            {
                dialogResult = value;
                NotifyPropertyChanged(m => m.DialogResult);
            }
        }



        /// <summary>
        /// 視窗初始化時，指定作業
        /// </summary>
        public ICommand LoadedCommand
        {
            get
            {
                // Each read of the property builds a new RelayCommand.
                return new RelayCommand(() =>
                {
                    // Keeps only formats with IsInputEnabled set and drops every
                    // DatabaseFormatModel. The new collection goes through the setter so its
                    // notification fires.
                    InputFormats = new ObservableCollection<IFileFormat>(FileFormatModel.FileFormats.Where(m => m.IsInputEnabled && !(m is DatabaseFormatModel)));
                });
            }
        }

        /// <summary>
        /// OK指令
        /// </summary>
        public ICommand OKCommand
        {
            get { return new RelayCommand(() => { DialogResult = true; }); }
        }

        /// <summary>
        /// Cancel 指令
        /// </summary>
        public ICommand CancelCommand
        {
            get { return new RelayCommand(() => { DialogResult = false; }); }
        }
    }
}
