#pragma warning disable CS0168
#pragma warning disable CS0219
#pragma warning disable CS8600
#pragma warning disable CS8601
#pragma warning disable CS8602
#pragma warning disable CS8603
#pragma warning disable CS8604
#pragma warning disable CS8605
#pragma warning disable CS8607
#pragma warning disable CS8618

using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using GISSaaS.Coord;
using NetTopologySuite.Features;
using NetTopologySuite.IO;
using GISSaaS.IO;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.ApplicationServices;
using System.Windows.Forms;
using Microsoft.WindowsAPICodePack.Dialogs;
using Autodesk.AutoCAD.Runtime;
using GISSaaS.IO.Format;
using Host;
using GisClientUtilities;
using NoticeViews;
using DatabaseConnection;
using ServerLogin;
using CadLayers;
using CadTools;
using CadGeometryConversion;
using EntityDataAccess;
using SimpleDialogs;
using LayerExport;

namespace AutoCadGisExport
{
    /// <summary>
    /// Reads CAD entities from layers into feature layers and writes them through the chosen file
    /// or database format.
    /// </summary>
    class LayerExporter
    {
        /// <summary>
        /// The lowest decimal count given to decimal-typed fields. Smaller counts taken from sample
        /// values are raised to this.
        /// </summary>
        private const int DecimalsMin = 3;

        /// <summary>
        /// Runs the export dialog, an optional selection, then a database, single-file or folder
        /// write. It returns silently on cancel, on no format, or on a format that is not a
        /// FileFormatModel.
        /// </summary>
        public static void RunExport(List<string> layers)
        {
            StatusWindow w = new StatusWindow();
            LayerExportViewModel vm = new LayerExportViewModel();
            vm.LoadedCommand.Execute(null);
            if (layers.Count == 1)
            {
                vm.LayerName = layers[0];
            }
            w.DataContext = vm;
            Autodesk.AutoCAD.ApplicationServices.Core.Application.ShowModalWindow(w);
            // A null DialogResult, as when the window is closed, counts as cancel.
            if (!vm.DialogResult.HasValue || !vm.DialogResult.Value)
            {
                return;
            }
            if (vm.OutputFormat == null)
            {
                return;
            }
            var format = vm.OutputFormat as FileFormatModel;
            if (format == null)
            {
                return;
            }
            // Choosing a specific layer in the dialog replaces the passed list. Only the
            // all-layers entry keeps it.
            if (vm.LayerName != PluginSettings.AllLayersName)
            {
                layers = new List<string> { vm.LayerName };
            }
            Dictionary<string, List<ObjectId>> objectIds = null;
            // The selection is grouped by layer. ReadFeatureLayers later uses these keys in place
            // of the layer list.
            if (vm.IsOnlyExportSelected)
            {
                PromptSelectionResult pr;
                // With a single named layer, the selection is filtered to that layer by its DXF
                // layer-name code.
                if (vm.LayerName != PluginSettings.AllLayersName && layers.Count == 1)
                {
                    var filters = new SelectionFilter(new TypedValue[] {
                        new TypedValue((int)DxfCode.LayerName,layers[0]),
                    });
                    pr = PluginSettings.GetActiveEditor().GetSelection(filters);
                }
                else
                {
                    pr = PluginSettings.GetActiveEditor().GetSelection();
                }
                if (pr.Status == PromptStatus.OK)
                {
                    using (Transaction transaction = HostApplicationServices.WorkingDatabase.TransactionManager.StartTransaction())
                    {
                        objectIds = new Dictionary<string, List<ObjectId>>();
                        foreach (var item in pr.Value)
                        {
                            if (item != null)
                            {
                                // Erased objects are opened too (openErased is true).
                                var ent = transaction.GetObject(item.ObjectId, OpenMode.ForRead, true) as Entity;
                                if (!objectIds.ContainsKey(ent.Layer))
                                {
                                    objectIds.Add(ent.Layer, new List<ObjectId>());
                                }
                                objectIds[ent.Layer].Add(item.ObjectId);
                            }
                        }
                    }
                }
                else
                {
                    // A cancelled or failed selection ends the export.
                    return;
                }
            }

            if (format is DatabaseFormatModel)
            {
                // A database model that is none of the three listed types is treated as SQL
                // Server.
                DatabaseType dbType = DatabaseType.SQLServer;
                if (format is SqlServerFormatModel)
                {
                    dbType = DatabaseType.SQLServer;
                }
                else if (format is MySqlFormatModel)
                {
                    dbType = DatabaseType.MySql;
                }
                else if (format is PostgreSqlFormatModel)
                {
                    dbType = DatabaseType.PostgreSql;
                }

                ConnectionViewModel connectionVm = new ConnectionViewModel(dbType, false);
                connectionVm.LoadedCommand.Execute(null);
                Autodesk.AutoCAD.ApplicationServices.Core.Application.ShowModalWindow(new LoginWindow() { DataContext = connectionVm });
                // Nothing is written unless the login dialog is confirmed and its connection test
                // succeeded.
                if (connectionVm.DialogResult.HasValue)
                {
                    if (connectionVm.DialogResult.Value && connectionVm.connectionSucceeded)
                    {
                        // The connection string takes the place of a path as the Write target.
                        var id = connectionVm.BuildConnectionString();
                        if (format is PostgreSqlFormatModel)
                        {
                            (format as PostgreSqlFormatModel).WriterSchemaName = connectionVm.SchemaName;
                        }
                        var convertService = new LayerExporter();
                        var featureLayers = convertService.ReadFeatureLayers(layers, objectIds);
                        #region 校验要素个数
                        // The feature limit is checked only after all layers are read. Without an
                        // active VIP, any count above PendingCount writes nothing.
                        if (!ClientHelpers.HasActiveVip() && featureLayers.FeatureCount > PluginSettings.PendingCount)
                        {
                            MessageBox.Show(string.Format("导出的要素总数为{0}个，超过{1}个，当前您没有足够的权限，请向管理员申请", featureLayers.FeatureCount, PluginSettings.PendingCount), "权限提升");
                            Autodesk.AutoCAD.ApplicationServices.Core.Application.ShowModalWindow(new NoticeWindow());
                            return;
                        }
                        #endregion
                        PluginSettings.ProgressMeter = new ProgressMeter();
                        PluginSettings.ProgressMeter.Start("导出到数据库中");
                        PluginSettings.ProgressMeter.SetLimit(featureLayers.FeatureCount);
                        // Each progress event advances the meter and pumps the message loop, so
                        // the UI stays responsive during the synchronous write.
                        format.WriteProgress += (sender, e) =>
                        {
                            PluginSettings.ProgressMeter.MeterProgress();
                            System.Windows.Forms.Application.DoEvents();
                        };
                        format.Write(id, featureLayers);
                        PluginSettings.ProgressMeter.Stop();
                        PluginSettings.GetActiveEditor().WriteMessage("已导出到数据");
                    }
                }
            }
            else if (format.IsSingleFile)
            {
                SaveFileDialog fileDialog = new SaveFileDialog();
                fileDialog.Filter = FileFormatModel.GetFilterString(format);
                // The default file name is the layer name for a single layer, otherwise the
                // drawing name without its extension.
                if (layers.Count == 1)
                {
                    fileDialog.FileName = layers[0];
                }
                else
                {
                    fileDialog.FileName = Path.GetFileNameWithoutExtension(PluginSettings.GetActiveDocument().Name);
                }
                if (fileDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    var filePath = fileDialog.FileName;
                    WriteFile(layers,format, filePath, objectIds);
                    PluginSettings.GetActiveEditor().WriteMessage("导出成功");
                }
            }
            else
            {
                CommonOpenFileDialog fileDialog = new CommonOpenFileDialog();
                fileDialog.IsFolderPicker = true;
                fileDialog.Title = "请选择导出目录";
                if (fileDialog.ShowDialog() == CommonFileDialogResult.Ok)
                {
                    var dirPath = fileDialog.FileName;
                    if (Directory.Exists(dirPath))
                    {
                        // A non-empty folder needs confirmation first. Answering No aborts the
                        // export.
                        if (Directory.GetFileSystemEntries(dirPath).Length != 0)
                        {
                            if (MessageBox.Show("当前目录存在文件，是否继续导出", "", System.Windows.Forms.MessageBoxButtons.YesNo) == System.Windows.Forms.DialogResult.No)
                            {
                                return;
                            }
                        }
                        WriteFile(layers, format, dirPath, objectIds);
                        PluginSettings.GetActiveEditor().WriteMessage("导出成功");
                    }
                }
            }
        }
        /// <summary>
        /// Reads, applies the feature limit, then writes to filePath. A null objectIds means every
        /// entity on each layer is exported.
        /// </summary>
        public static void WriteFile(List<string> layers, FileFormatModel format, string filePath, Dictionary<string, List<ObjectId>> objectIds = null)
        {
            var convertService = new LayerExporter();
            var featureLayers = convertService.ReadFeatureLayers(layers, objectIds);
            #region 校验要素个数
            if (!ClientHelpers.HasActiveVip() && featureLayers.FeatureCount > PluginSettings.PendingCount)
            {
                MessageBox.Show(string.Format("导出的要素总数为{0}个，超过{1}个，当前您没有足够的权限，请向管理员申请", featureLayers.FeatureCount, PluginSettings.PendingCount), "权限提升");
                Autodesk.AutoCAD.ApplicationServices.Core.Application.ShowModalWindow(new NoticeWindow());
                return;
            }
            #endregion
            PluginSettings.ProgressMeter = new ProgressMeter();
            PluginSettings.ProgressMeter.Start("写入数据中...");
            PluginSettings.ProgressMeter.SetLimit(featureLayers.FeatureCount);
            format.WriteProgress += (sender, e) =>
            {
                PluginSettings.ProgressMeter.MeterProgress();
                System.Windows.Forms.Application.DoEvents();
            };
            format.Write(filePath, featureLayers);
            PluginSettings.ProgressMeter.Stop();
        }

        /// <summary>
        /// Matches case-insensitively on SourceLayerName when it is set, otherwise on LayerName.
        /// The first match wins, and null is returned when nothing matches.
        /// </summary>
        private static FeatureLayer FindFeatureLayer(string layerName, List<FeatureLayer> featureLayers)
        {
            foreach (var layer in featureLayers)
            {
                if (!String.IsNullOrWhiteSpace(layer.SourceLayerName))
                {
                    if (layer.SourceLayerName.Equals(layerName, StringComparison.OrdinalIgnoreCase))
                    {
                        return layer;
                    }
                }
                else
                {
                    if (layer.LayerName.Equals(layerName, StringComparison.OrdinalIgnoreCase))
                    {
                        return layer;
                    }
                }
            }
            return null;
        }
        public FeatureLayerCollection ExportAllLayers()
        {
            // The IsExportClosedLayer setting is passed straight through to the layer query.
            var layers = LayerCommands.GetLayerNames(PluginSettings.GetWorkingDatabase(), GIS4CAD.Settings.Default.IsExportClosedLayer, true);
            return ReadFeatureLayers(layers);
        }
        public FeatureLayerCollection ReadFeatureLayers(List<string> layers, Dictionary<string, List<ObjectId>> objectIds = null)
        {
            // The meter limit is counted from the passed layers before a selection's layer keys
            // replace them.
            PluginSettings.ProgressMeter = new ProgressMeter();
            PluginSettings.ProgressMeter.Start("读取要素...");
            PluginSettings.ProgressMeter.SetLimit(AcadHelpers.CountEntitiesOnLayers(layers));
            if (objectIds != null)
            {
                // With a selection, only layers that had selected entities are read, in the
                // dictionary's key order.
                layers = objectIds.Keys.ToList();
            }
            var fCollection = new FeatureLayerCollection();
            foreach (var sourceLayer in layers)
            {
                ObjectId[] ids;
                if (objectIds != null)
                {
                    ids = objectIds[sourceLayer].ToArray();
                }
                else
                {
                    ids = LayerCommands.SelectEntitiesOnLayer(sourceLayer);
                }
                using (Transaction tr = PluginSettings.GetWorkingDatabase().TransactionManager.StartTransaction())
                {
                    var features = new List<IFeature>();
                    foreach (var objId in ids)
                    {
                        PluginSettings.ProgressMeter.MeterProgress();
                        System.Windows.Forms.Application.DoEvents();
                        // Objects that are not entities are skipped.
                        var entity = tr.GetObject(objId, OpenMode.ForRead, true) as Entity;
                        if (entity==null)
                        {
                            continue;
                        }
                        // One entity can yield several geometries. Each becomes its own feature,
                        // and all of them share one attributes table instance.
                        var geometries = CadGeometryConverter.ToGeometries(entity, null, false, null);
                        if (geometries != null)
                        {
                            var attributes = BuildAttributes(entity);
                            geometries.ForEach(geo =>
                            {
                                var feature = new Feature(geo, attributes);
                                features.Add(feature);
                            });
                        }
                    }
                    // Features are split by OGC geometry type so each output layer holds a single
                    // type.
                    var groups = features.GroupBy(a => a.Geometry.OgcGeometryType);
                    var count = groups.Count();
                    // A layer with no convertible entities produces no output layer.
                    if (count == 0)
                    {
                        continue;
                    }
                    foreach (var attrs in groups)
                    {
                        if (attrs != null && attrs.Count() > 0)
                        {
                            var type = attrs.FirstOrDefault().Geometry.OgcGeometryType;
                            string layerName = String.Empty;
                            // A single type keeps the source name, while mixed types get a suffix.
                            // For example, "Roads" holding lines and points gives
                            // "Roads_LineString" and "Roads_Point".
                            if (count == 1)
                            {
                                layerName = sourceLayer;
                            }
                            else
                            {
                                layerName = sourceLayer + "_" + type.ToString();
                            }
                            var flayer = CreateFeatureLayer(layerName, attrs, null);
                            fCollection.FeatureLayers.Add(flayer);
                        }
                    }
                }
            }
            PluginSettings.ProgressMeter.Stop();
            return fCollection;
        }

        /// <summary>
        /// Each XData app name becomes an attribute holding its parsed value. Text content goes
        /// under "TEXT" only when XData did not supply it. The layer name is added last under "图层".
        /// </summary>
        private IAttributesTable BuildAttributes(Entity entity)
        {
            var attTbl = new AttributesTable();
            var names = XDataExtensions.GetXDataAppNames(entity);
            if (names != null)
            {
                foreach (var name in names)
                {
                    var value = XDataExtensions.GetXDataValueParsed(entity, name);
                    attTbl.Add(name, value);
                }
            }
            var textAtt = "TEXT";
            if (!attTbl.Exists(textAtt))
            {
                if (entity is DBText)
                {
                    attTbl.Add(textAtt, (entity as DBText).TextString);
                }
                else if (entity is MText)
                {
                    attTbl.Add(textAtt, (entity as MText).Text);
                }
                else if (entity is AttributeDefinition)
                {
                    attTbl.Add(textAtt, (entity as AttributeDefinition).TextString);
                }
            }
            if (entity is Polyline)
            {
                string elevation = "mHeight";
                if (attTbl.Exists(elevation))
                {
                    // A polyline's Elevation always wins over an XData value with the same name.
                    attTbl[elevation] = (entity as Polyline).Elevation;
                }
                else
                {
                    attTbl.Add(elevation, (entity as Polyline).Elevation);
                }
            }
            attTbl.Add("图层", entity.Layer);
            return attTbl;
        }
        /// <summary>
        /// Features with a null geometry are skipped. Failures are logged only when log is
        /// non-null, otherwise ignored. A feature that failed to add still contributes its fields.
        /// </summary>
        internal FeatureLayer CreateFeatureLayer(string layerName, IEnumerable<IFeature> features, LogCollection log)
        {
            var flayer = new FeatureLayer(layerName);
            foreach (var feature in features)
            {
                if (feature.Geometry != null)
                {
                    try
                    {
                        flayer.AddFeature(feature);
                    }
                    catch (System.Exception ex)
                    {
                        if (log != null)
                        {
                            log.AddLog("添加要素失败", ex);
                        }
                    }
                    try
                    {
                        AddFieldsFromAttributes(flayer, feature.Attributes);
                    }
                    catch (System.Exception ex)
                    {
                        if (log != null)
                        {
                            log.AddLog("添加要素字段失败", ex);
                        }
                    }
                }
            }

            return flayer;
        }

        /// <summary>
        /// Fields are re-derived from every feature already in each layer.
        /// </summary>
        internal void AddFieldsToAllLayers(FeatureLayerCollection collection)
        {
            foreach (FeatureLayer layer in collection.FeatureLayers)
            {
                foreach (IFeature feature in layer.Features)
                {
                    AddFieldsFromAttributes(layer, feature.Attributes);
                }
            }
        }
        /// <summary>
        /// 往图层(结果集矢量图层)添加新的字段
        /// </summary>
        internal void AddFieldsFromAttributes(FeatureLayer flayer, NetTopologySuite.Features.IAttributesTable atts)
        {
            // Null or empty-string values neither create nor change a field. A field therefore
            // appears only once some feature has a non-empty value.
            if (flayer == null || atts == null)
            {
                return;
            }
            for (int i = 0; i < atts.Count; i++)
            {
                // Index i pairs a name with a value, so both arrays must come back in the same
                // order.
                var name = atts.GetNames()[i];
                var value = atts.GetValues()[i];
                if (value != null && !String.IsNullOrEmpty(value.ToString()))
                {
                    // Dates before year 1000 are left out of the field schema.
                    if (value is DateTime && ((DateTime)value) < new DateTime(1000, 1, 1))
                    {
                        continue;
                    }
                    var type = value.GetType();
                    // Field names are compared case-sensitively here, unlike layer names in
                    // FindFeatureLayer.
                    var fld = flayer.Fields.FirstOrDefault(fid => fid.Name.Equals(name));
                    if (fld == null)
                    {
                        try
                        {
                            fld = CreateField(name, value, type);
                            flayer.AddField(fld);
                        }
                        catch (System.Exception ex)
                        {
                            PluginSettings.GetActiveEditor().WriteMessage(string.Format("\n添加字段{0}失败：{1}", name, ex.Message));
                        }
                    }
                    else
                    {
                        // A value whose type differs from the field's type turns the whole field
                        // into a string field.
                        if (!fld.Type.Equals(type))
                        {
                            fld.DbaseType = DbaseFieldDescriptor.GetDbaseType(typeof(string));
                        }
                        else
                        {
                            // A decimal field keeps the largest count seen, never below
                            // DecimalsMin. If CountDecimalDigits gives 1 and then 5, DecimalCount
                            // becomes 3 and then 5.
                            if (type.ToString() == DecimalTypeNames.Name1 || type.ToString() == DecimalTypeNames.Name2 || type.ToString() == DecimalTypeNames.Name3)
                            {
                                var decimals = ClientHelpers.CountDecimalDigits(value.ToString());
                                if (decimals < DecimalsMin)
                                {
                                    decimals = DecimalsMin;
                                }
                                if (decimals > fld.DecimalCount)
                                {
                                    fld.DecimalCount = decimals;
                                }
                            }
                        }
                    }
                }
            }
        }

        private static NetTopologySuite.IO.DbaseFieldDescriptor CreateField(string name, object value, Type type)
        {
            // The decimal count comes from the first value seen, raised to at least DecimalsMin.
            var fld = NetTopologySuite.IO.DbaseFieldDescriptor.GetDbaseField(name, type);
            if (type.ToString() == DecimalTypeNames.Name1 || type.ToString() == DecimalTypeNames.Name2 || type.ToString() == DecimalTypeNames.Name3)
            {
                var decimals = ClientHelpers.CountDecimalDigits(value.ToString());
                if (decimals < DecimalsMin)
                {
                    decimals = DecimalsMin;
                }
                fld.DecimalCount = decimals;
            }
            return fld;
        }

        /// <summary>
        /// With no sample value, decimal types get exactly DecimalsMin.
        /// </summary>
        internal DbaseFieldDescriptor CreateDefaultField(string name, Type type)
        {
            var fld = new DbaseFieldDescriptor()
            {
                Name = name,
                DbaseType = DbaseFieldDescriptor.GetDbaseType(type),
            };
            if (type.ToString() == DecimalTypeNames.Name1 || type.ToString() == DecimalTypeNames.Name2 || type.ToString() == DecimalTypeNames.Name3)
            {
                fld.DecimalCount = DecimalsMin;
            }
            return fld;
        }
    }
}
