using CadLayers;
using EntityDataAccess;
using GalaSoft.MvvmLight.Command;
using GISSaaS.IO.Format;
using Host;
using SimpleMvvmToolkit;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;

namespace LayerFieldPicker
{
    /// <summary>
    /// The label dialog's view model: a layer, one XData field of its entities, the text put before
    /// and after each value, and whether only picked entities are labelled.
    /// </summary>
    internal class LayerFieldViewModel : ViewModelBase<LayerFieldViewModel>
    {
        private ObservableCollection<string> layers;
        private string layer;
        private ObservableCollection<string> fields;
        private string field;
        private string preText;
        private string nextText;
        private bool isOnlyLabelSelected;
        private bool? dialogResult;

        /// <summary>
        /// 定義可見的Layers清單集合
        /// </summary>
        public ObservableCollection<string> Layers
        {
            get { return layers; }
            set
            {
                layers = value;
                NotifyPropertyChanged(m => m.Layers);
            }
        }


        /// <summary>
        /// 获取或设置选中選取圖層
        /// </summary>
        public string Layer
        {
            get { return layer; }
            set
            {
                layer = value;
                NotifyPropertyChanged(m => m.Layer);

                // Changing the layer rebuilds Fields by reading every entity on it; Field keeps
                // its old value even when the new list lacks it.
                Fields = new ObservableCollection<string>(GetFields(layer));
            }
        }

        /// <summary>
        /// 定義可見的欄位清單集合
        /// </summary>
        public ObservableCollection<string> Fields
        {
            get { return fields; }
            set
            {
                fields = value;
                NotifyPropertyChanged(m => m.Fields);
            }
        }

        /// <summary>
        /// 获取或设置选中選取欄位
        /// </summary>
        public string Field
        {
            get { return field; }
            set
            {
                field = value;
                NotifyPropertyChanged(m => m.Field);
            }
        }

        /// <summary>
        /// 获取或设置链接文字 PRE
        /// </summary>
        public string PreText
        {
            get { return preText; }
            set
            {
                preText = value;
                NotifyPropertyChanged(m => m.PreText);
            }
        }

        /// <summary>
        /// 获取或设置链接文字 NEXT
        /// </summary>
        public string NextText
        {
            get { return nextText; }
            set
            {
                nextText = value;
                NotifyPropertyChanged(m => m.NextText);
            }
        }

        /// <summary>
        /// 獲取或設定是否只有顯示標籤
        /// </summary>
        public bool IsOnlyLabelSelected
        {
            get { return isOnlyLabelSelected; }
            set
            {
                isOnlyLabelSelected = value;
                NotifyPropertyChanged(m => m.IsOnlyLabelSelected);
            }
        }

        /// <summary>
        /// 获取或设置DialogResult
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
                return new RelayCommand(() =>
                {
                    // Only layers load here; the field list fills once Layer is set.
                    IEnumerable<string> layers = LayerCommands.GetLayerNames(PluginSettings.GetWorkingDatabase(), true, true);
                    Layers = new ObservableCollection<string>(layers);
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

        #region private functions
        /// <summary>
        /// 取得欄位名稱
        /// </summary>
        /// <param name="ln"></param>
        /// <returns></returns>
        private List<string> GetFields(string ln)
        {
            // Field names are the XData application names found on the layer's entities, minus the
            // layer's key field, without duplicates and sorted with the culture-aware default
            // comparer. Empty when the layer has no entities.
            List<string> fs = new List<string>();
            var ids = LayerCommands.SelectEntitiesOnLayer(ln);
            if (ids == null || ids.Length == 0)
                return fs;
            // Reads only; leaving without Commit aborts the transaction and changes nothing.
            using (var tr = PluginSettings.GetWorkingDatabase().TransactionManager.StartTransaction())
            {
                List<Autodesk.AutoCAD.DatabaseServices.Entity> Ents = new List<Autodesk.AutoCAD.DatabaseServices.Entity>();
                foreach (var item in ids)
                {
                    Autodesk.AutoCAD.DatabaseServices.Entity enti = tr.GetObject(item, Autodesk.AutoCAD.DatabaseServices.OpenMode.ForRead) as Autodesk.AutoCAD.DatabaseServices.Entity;
                    Ents.Add(enti);
                }

                if (Ents.Count == 0)
                    return fs;
                // The key field is taken from the first entity's layer, as all ids were selected
                // by one layer name.
                object keyField = XDataExtensions.GetXDataValue(Ents[0].LayerId, PluginSettings.KeyFieldRegApp);
                foreach (var enti in Ents)
                {
                    var tmps = XDataExtensions.GetXDataAppNames(enti);
                    if (tmps != null)
                    {
                        foreach (string t in tmps)
                        {
                            // With no key field on the layer, every application name is offered.
                            if (keyField == null || t != keyField.ToString())
                            {
                                if (!fs.Contains(t))
                                    fs.Add(t);
                            }
                        }
                    }

                }
                fs.Sort();
                return fs;
            }
        }
        #endregion
    }
}
