/*
 * Backs a layer export dialog where the user picks an output format and a layer, and sets whether
 * closed layers are exported. When the dialog loads, OnLoaded fills the format list from a
 * filtered, cached set of file formats. It also fills the layer names from the working database,
 * adding an all-layers entry at the top, and reads the closed-layer flag from the saved settings.
 * OK writes that flag back to the settings and sets DialogResult to true; Cancel sets it to false.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using CadLayers;
using GalaSoft.MvvmLight.Command;
using GISSaaS.IO;
using GISSaaS.IO.Format;
using Host;
using SimpleMvvmToolkit;

namespace LayerExport
{
    internal class LayerExportViewModel : ViewModelBase<LayerExportViewModel>
    {
        private ObservableCollection<IFileFormat> outputFormats;

        private IFileFormat outputFormat;

        private ObservableCollection<string> layerNames;

        private string layerName;

        private ObservableCollection<IFileFormat> outputFormatOptions;

        private bool isExportClosedLayer;

        /// <summary>
        /// Not set anywhere in this class, so it stays false unless the view or a caller changes
        /// it.
        /// </summary>
        private bool isOnlyExportSelected;

        /// <summary>
        /// Null until OK or Cancel runs; it then becomes true or false and raises a change
        /// notification.
        /// </summary>
        private bool? dialogResult;

        public ObservableCollection<IFileFormat> OutputFormats
        {
            get
            {
                return this.outputFormats;
            }
            set
            {
                this.outputFormats = value;
                base.NotifyPropertyChanged(m => m.OutputFormats);
            }
        }

        public IFileFormat OutputFormat
        {
            get
            {
                return this.outputFormat;
            }
            set
            {
                this.outputFormat = value;
                base.NotifyPropertyChanged(m => m.OutputFormat);
            }
        }

        public ObservableCollection<string> LayerNames
        {
            get
            {
                return this.layerNames;
            }
            set
            {
                this.layerNames = value;
                base.NotifyPropertyChanged(m => m.LayerNames);
            }
        }

        public string LayerName
        {
            get
            {
                return this.layerName;
            }
            set
            {
                this.layerName = value;
                base.NotifyPropertyChanged(m => m.LayerName);
            }
        }

        /// <summary>
        /// Built once and then reused, so a second OnLoaded assigns the same collection instance to
        /// OutputFormats.
        /// </summary>
        private ObservableCollection<IFileFormat> OutputFormatOptions
        {
            get
            {
                if (this.outputFormatOptions == null)
                {
                    // Keeps only formats that can be written, are not raster, are not
                    // ImageFormatModel, and whose extension is not one of three looked up from
                    // string resources.
                    this.outputFormatOptions = new ObservableCollection<IFileFormat>(FileFormatModel.FileFormats.Where(m =>
                        m.IsOutputEnabled
                        && !m.IsRasterFile
                        && m.Extension != StringResources.StringResources.GetString(29798)
                        && m.Extension != StringResources.StringResources.GetString(29810)
                        && m.Extension != StringResources.StringResources.GetString(29822)
                        && !(m is ImageFormatModel)));
                }
                return this.outputFormatOptions;
            }
        }

        public bool IsExportClosedLayer
        {
            get
            {
                return this.isExportClosedLayer;
            }
            set
            {
                this.isExportClosedLayer = value;
                base.NotifyPropertyChanged(m => m.IsExportClosedLayer);
            }
        }

        public bool IsOnlyExportSelected
        {
            get
            {
                return this.isOnlyExportSelected;
            }
            set
            {
                this.isOnlyExportSelected = value;
                base.NotifyPropertyChanged(m => m.IsOnlyExportSelected);
            }
        }

        public bool? DialogResult
        {
            get
            {
                return this.dialogResult;
            }
            set
            {
                this.dialogResult = value;
                base.NotifyPropertyChanged(m => m.DialogResult);
            }
        }

        public ICommand LoadedCommand
        {
            get
            {
                // Each read of this property creates a new RelayCommand, so a binding and later
                // reads get different objects.
                return new RelayCommand(this.OnLoaded, false);
            }
        }

        public ICommand OKCommand
        {
            get
            {
                return new RelayCommand(this.OnOk, false);
            }
        }

        public ICommand CancelCommand
        {
            get
            {
                return new RelayCommand(this.OnCancel, false);
            }
        }

        public LayerExportViewModel()
        {
        }

        private void OnLoaded()
        {
            this.OutputFormats = this.OutputFormatOptions;
            // The two true flags are passed through as they are; their effect is decided inside
            // LayerCommands.GetLayerNames.
            this.LayerNames = new ObservableCollection<string>(LayerCommands.GetLayerNames(PluginSettings.GetWorkingDatabase(), true, true));
            // Inserted at index 0 so the all-layers entry comes before every database layer name.
            this.LayerNames.Insert(0, PluginSettings.AllLayersName);
            // The default selection is the all-layers entry, which is always present even when the
            // database returns no layers.
            this.LayerName = this.LayerNames[0];
            this.IsExportClosedLayer = GIS4CAD.Settings.Default.IsExportClosedLayer;
        }

        private void OnOk()
        {
            // Saves only when the checkbox differs from the stored value, so an OK with no change
            // does not write the settings.
            if (GIS4CAD.Settings.Default.IsExportClosedLayer != this.IsExportClosedLayer)
            {
                GIS4CAD.Settings.Default.IsExportClosedLayer = this.IsExportClosedLayer;
                GIS4CAD.Settings.Default.Save();
            }
            // Set after the settings save, so the OK result comes only once the save call has
            // returned.
            this.DialogResult = true;
        }

        private void OnCancel()
        {
            this.DialogResult = false;
        }
    }
}
