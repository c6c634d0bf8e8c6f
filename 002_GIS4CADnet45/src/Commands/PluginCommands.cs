using System;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Runtime;
using Autodesk.AutoCAD.Windows;
using CadUtilities;
using GISSaaS.Client.Common;
using Host;
using AcadApp = Autodesk.AutoCAD.ApplicationServices.Core.Application;

namespace Commands
{
    // The plug-in's commands: one for each ribbon button; the pull-down menu and the context menu send the same names.
    public class PluginCommands
    {
        // The XData editor's palette: one for the session, showing the entity of the last call.
        private static PaletteSet xdataPalette;

        // 类型设置: the XData editor on the pick-first entity, or on one picked at the prompt.
        [CommandMethod("DuyKtdYnar", CommandFlags.UsePickSet)]
        public void EditEntityXData()
        {
            var doc = PluginSettings.GetActiveDocument();
            ObjectId id;
            // A pick-first set is used before any prompt, and only its first entity is edited; the
            // rest of the set is ignored.
            var implied = doc.Editor.SelectImplied();
            if (implied.Status == PromptStatus.OK)
            {
                id = implied.Value.GetObjectIds()[0];
            }
            else
            {
                var picked = doc.Editor.GetEntity("\n选择实体: ");
                // A cancel or a miss at the prompt ends the command before the palette is touched.
                if (picked.Status != PromptStatus.OK) return;
                id = picked.ObjectId;
            }
            Entity entity;
            using (var tr = doc.TransactionManager.StartTransaction())
            {
                entity = (Entity)tr.GetObject(id, OpenMode.ForRead);
                tr.Commit();
            }
            var editor = new XDataPropertyEditor.XDataEditorControl(entity);
            // Only the first call creates the palette set. Later calls replace its single palette
            // with an editor for the new entity, so one set serves the whole session.
            if (xdataPalette == null)
            {
                xdataPalette = CadToolkit.CreatePaletteSet("类型设置", Guid.NewGuid(), editor, true, 100, PaletteSetTitleBarLocation.Left, DockSides.Left).PaletteSet;
            }
            else
            {
                // The old editor at index 0 is removed before the new one is added, so the set
                // never holds more than one editor.
                xdataPalette.Remove(0);
                xdataPalette.Add("类型设置", editor);
                xdataPalette.Visible = true;
            }
        }

        // The web map's and the grid map's palettes: each made once for the session, shown again on later calls.
        private static Palette webMapPalette;
        private static Palette gridMapPalette;

        // 在线地图: the web map page in a WebView2.
        [CommandMethod("GIS4CAD_ONLINEWEBMAP")]
        public void ShowOnlineWebMap()
        {
            // A palette is created only when ShowPalette returns false for the stored one; on the
            // first call the field is still null.
            if (!CadToolkit.ShowPalette(webMapPalette, true))
            {
                webMapPalette = CadToolkit.CreatePaletteSet("在线地图", Guid.NewGuid(), new WebViewHost.WebViewHostPanel(), true, 100, PaletteSetTitleBarLocation.Left, DockSides.None);
            }
        }

        // 地图浏览: the map control with its base map.
        [CommandMethod("GIS4CAD_GRIDMAP")]
        public void ShowGridMap()
        {
            if (!CadToolkit.ShowPalette(gridMapPalette, true))
            {
                gridMapPalette = CadToolkit.CreatePaletteSet("地图浏览", Guid.NewGuid(), new MapHost.MapHostControl(), true, 100, PaletteSetTitleBarLocation.Left, DockSides.None);
            }
        }

        // 登录: the login window when nobody is signed in, else the account window.
        [CommandMethod("GIS4CAD_USER")]
        public void ShowUserAccount()
        {
            var user = ClientCommon.GetUser(ProductName.GIS4CAD, PluginSettings.GetProductVersion().ToString());
            // A non-null user means someone is already signed in, so the account window opens
            // instead of the login window.
            if (user != null)
            {
                AcadApp.ShowModalWindow(new UserAccount.AccountWindow());
            }
            else if (AcadApp.ShowModalWindow(new LoginViews.LoginWindow()) == true && PluginSettings.RibbonButton != null)
            {
                PluginSettings.RibbonButton.Text = UserModel.Default.Email;
            }
        }

        // 图层管理: the layer palette, made once for the session (the import refreshes its panel), shown again on later calls.
        [CommandMethod("GISLYRS")]
        public void ShowLayerPalette()
        {
            // LayerPanel and LayerPaletteSet are always assigned together here, so when a set
            // exists there is also a panel to refresh.
            if (PluginSettings.LayerPaletteSet == null)
            {
                PluginSettings.LayerPanel = new LayerPanels.LayerPanel();
                PluginSettings.LayerPaletteSet = CadToolkit.CreatePaletteSet("图层管理", Guid.NewGuid(), PluginSettings.LayerPanel, true, 100, PaletteSetTitleBarLocation.Left, DockSides.Left).PaletteSet;
            }
            else
            {
                // The panel is refreshed before it is shown so layers added since the last call
                // appear.
                PluginSettings.LayerPanel.RefreshLayers();
                PluginSettings.LayerPaletteSet.Visible = true;
            }
        }

        // 标注: the label dialog with no layer chosen.
        [CommandMethod("LABELFIELD")]
        public void LabelField()
        {
            LayerTextImport.LayerTextDialog.ShowLayerDialog(null);
        }

        // 设置: the import and export options; OK saves them.
        [CommandMethod("GISOPTION")]
        public void ShowSettings()
        {
            AcadApp.ShowModalWindow(new SettingsViews.SettingsWindow { DataContext = new SettingsViewModel() });
        }

        // 影像加载: images with world files, picked in a file dialog.
        [CommandMethod("LOADIMGS")]
        public void LoadImages()
        {
            RasterImport.RasterImporter.ImportImagesFromDialog();
        }

        // The tile browser's palette: made once for the session, shown again on later calls.
        private static Palette tileBrowserPalette;

        // 瓦片浏览: the tile folder's tree; ticked tiles are placed as images.
        [CommandMethod("GISTILEBROWSER")]
        public void ShowTileBrowser()
        {
            if (!CadToolkit.ShowPalette(tileBrowserPalette, true))
            {
                tileBrowserPalette = CadToolkit.CreatePaletteSet("瓦片浏览", Guid.NewGuid(), new TileBrowser.TileBrowserPanel(), true, 100, PaletteSetTitleBarLocation.Left, DockSides.Left);
            }
        }

        // 坐标系转换: the setup dialog, then the chosen layer's entities (or the selection among them) moved through its transformation.
        [CommandMethod("GIS4CAD_COORDS")]
        public void TransformCoordinates()
        {
            var window = new ImageViews.ImageWindow();
            var viewModel = new CoordTransConfiguration.CoordTransConfigViewModel();
            window.DataContext = viewModel;
            AcadApp.ShowModalWindow(window);
            // Cancelling or closing the window leaves DialogResult false or null, and nothing is
            // transformed.
            if (viewModel.DialogResult != true) return;
            var trans = viewModel.CoordTrans;
            // CoordTrans is null when either system is unchosen or None, which also ends the
            // command.
            if (trans == null) return;
            ReprojectEntities(trans, viewModel.LayerName, viewModel.IsOnlyTransSelected);
        }

        // The entities of a layer (of every layer for PluginSettings.AllLayersName), or those selected among them, reprojected in one transaction.
        internal static void ReprojectEntities(GISSaaS.Coord.CoordTrans trans, string layerName, bool onlySelected)
        {
            var doc = PluginSettings.GetActiveDocument();
            PromptSelectionResult selection;
            // AllLayersName is the entry the setup dialog puts first. It means no layer filter, so
            // entities on every layer are included.
            if (layerName == PluginSettings.AllLayersName)
            {
                selection = onlySelected ? doc.Editor.GetSelection() : doc.Editor.SelectAll();
            }
            else
            {
                var filter = new SelectionFilter(new[] { new TypedValue((int)DxfCode.LayerName, layerName) });
                selection = onlySelected ? doc.Editor.GetSelection(filter) : doc.Editor.SelectAll(filter);
            }
            // A cancelled pick or a selection with no match ends here, before the document is
            // locked.
            if (selection.Status != PromptStatus.OK) return;
            // One lock and one transaction cover every entity. If an exception escapes before
            // Commit, none of the changes are kept.
            using (doc.LockDocument())
            using (var tr = doc.TransactionManager.StartTransaction())
            {
                var reprojector = new DrawingReprojection.EntityReprojector(trans);
                foreach (var id in selection.Value.GetObjectIds())
                {
                    reprojector.ReprojectEntity((Entity)tr.GetObject(id, OpenMode.ForWrite), tr);
                }
                tr.Commit();
            }
            // The zoom runs after the commit so the view fits the moved entities.
            CadTools.AcadHelpers.ZoomExtents();
        }

        // 导入数据: the input format, then a file of it, drawn into model space (the layer palette refreshes).
        [CommandMethod("GISIMPORT")]
        public void ImportGisFile()
        {
            var viewModel = new InputFormatPicker.InputFormatViewModel();
            AcadApp.ShowModalWindow(new InputFormatPicker.InputFormatWindow { DataContext = viewModel });
            // A format that is not a FileFormatModel casts to null and is treated like a cancel.
            var format = viewModel.InputFormat as GISSaaS.IO.Format.FileFormatModel;
            if (viewModel.DialogResult != true || format == null) return;
            var dialog = new System.Windows.Forms.OpenFileDialog { Filter = GISSaaS.IO.Format.FileFormatModel.GetFilterString(format) };
            if (dialog.ShowDialog() != System.Windows.Forms.DialogResult.OK) return;
            // The whole file is read first, and then its layers are drawn.
            new CadImport.FeatureImporter(format, string.Empty).ImportLayers(format.Read(dialog.FileName));
        }

        // 导出数据: the export dialog over all layers of the drawing.
        [CommandMethod("GIS4CAD_EXPORTLAYERS")]
        public void ExportLayers()
        {
            AutoCadGisExport.LayerExporter.RunExport(CadLayers.LayerCommands.GetLayerNames());
        }

        // 关于
        [CommandMethod("GIS4CAD_INFO")]
        public void ShowAbout()
        {
            AcadApp.ShowModalWindow(new AboutDialog.AboutWindow());
        }
    }
}
