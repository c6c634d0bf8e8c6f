using Autodesk.AutoCAD.Runtime;

namespace Commands
{
    // The plug-in's commands: one for each ribbon button; the pull-down menu and the context menu send the same names.
    public class PluginCommands
    {
        // The XData editor's palette: one for the session, showing the entity of the last call.
        private static Autodesk.AutoCAD.Windows.PaletteSet xdataPalette;

        // 类型设置: the XData editor on the pick-first entity, or on one picked at the prompt.
        [CommandMethod("DuyKtdYnar", CommandFlags.UsePickSet)]
        public void EditEntityXData()
        {
            var doc = Host.PluginSettings.GetActiveDocument();
            Autodesk.AutoCAD.DatabaseServices.ObjectId id;
            var implied = doc.Editor.SelectImplied();
            if (implied.Status == Autodesk.AutoCAD.EditorInput.PromptStatus.OK)
            {
                id = implied.Value.GetObjectIds()[0];
            }
            else
            {
                var picked = doc.Editor.GetEntity("\n选择实体: ");
                if (picked.Status != Autodesk.AutoCAD.EditorInput.PromptStatus.OK) return;
                id = picked.ObjectId;
            }
            Autodesk.AutoCAD.DatabaseServices.Entity entity;
            using (var tr = doc.TransactionManager.StartTransaction())
            {
                entity = (Autodesk.AutoCAD.DatabaseServices.Entity)tr.GetObject(id, Autodesk.AutoCAD.DatabaseServices.OpenMode.ForRead);
                tr.Commit();
            }
            var editor = new XDataPropertyEditor.XDataEditorControl(entity);
            if (xdataPalette == null)
            {
                xdataPalette = CadUtilities.CadToolkit.CreatePaletteSet("类型设置", System.Guid.NewGuid(), editor, true, 100, Autodesk.AutoCAD.Windows.PaletteSetTitleBarLocation.Left, Autodesk.AutoCAD.Windows.DockSides.Left).PaletteSet;
            }
            else
            {
                xdataPalette.Remove(0);
                xdataPalette.Add("类型设置", editor);
                xdataPalette.Visible = true;
            }
        }

        // The web map's and the grid map's palettes: each made once for the session, shown again on later calls.
        private static Autodesk.AutoCAD.Windows.Palette webMapPalette;
        private static Autodesk.AutoCAD.Windows.Palette gridMapPalette;

        // 在线地图: the web map page in a WebView2.
        [CommandMethod("GIS4CAD_ONLINEWEBMAP")]
        public void ShowOnlineWebMap()
        {
            if (!CadUtilities.CadToolkit.ShowPalette(webMapPalette, true))
            {
                webMapPalette = CadUtilities.CadToolkit.CreatePaletteSet("在线地图", System.Guid.NewGuid(), new WebViewHost.WebViewHostPanel(), true, 100, Autodesk.AutoCAD.Windows.PaletteSetTitleBarLocation.Left, Autodesk.AutoCAD.Windows.DockSides.None);
            }
        }

        // 地图浏览: the map control with its base map.
        [CommandMethod("GIS4CAD_GRIDMAP")]
        public void ShowGridMap()
        {
            if (!CadUtilities.CadToolkit.ShowPalette(gridMapPalette, true))
            {
                gridMapPalette = CadUtilities.CadToolkit.CreatePaletteSet("地图浏览", System.Guid.NewGuid(), new MapHost.MapHostControl(), true, 100, Autodesk.AutoCAD.Windows.PaletteSetTitleBarLocation.Left, Autodesk.AutoCAD.Windows.DockSides.None);
            }
        }

        // 登录: the login window when nobody is signed in, else the account window.
        [CommandMethod("GIS4CAD_USER")]
        public void ShowUserAccount()
        {
            var user = GISSaaS.Client.Common.ClientCommon.GetUser(GISSaaS.Client.Common.ProductName.GIS4CAD, Host.PluginSettings.GetProductVersion().ToString());
            if (user != null)
            {
                Autodesk.AutoCAD.ApplicationServices.Core.Application.ShowModalWindow(new UserAccount.AccountWindow());
            }
            else if (Autodesk.AutoCAD.ApplicationServices.Core.Application.ShowModalWindow(new LoginViews.LoginWindow()) == true && Host.PluginSettings.RibbonButton != null)
            {
                Host.PluginSettings.RibbonButton.Text = GISSaaS.Client.Common.UserModel.Default.Email;
            }
        }

        // 图层管理: the layer palette, made once for the session (the import refreshes its panel), shown again on later calls.
        [CommandMethod("GISLYRS")]
        public void ShowLayerPalette()
        {
            if (Host.PluginSettings.InfoPalette == null)
            {
                Host.PluginSettings.Settings = new LayerPanels.LayerPanel();
                Host.PluginSettings.InfoPalette = CadUtilities.CadToolkit.CreatePaletteSet("图层管理", System.Guid.NewGuid(), Host.PluginSettings.Settings, true, 100, Autodesk.AutoCAD.Windows.PaletteSetTitleBarLocation.Left, Autodesk.AutoCAD.Windows.DockSides.Left).PaletteSet;
            }
            else
            {
                Host.PluginSettings.Settings.RefreshLayers();
                Host.PluginSettings.InfoPalette.Visible = true;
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
            Autodesk.AutoCAD.ApplicationServices.Core.Application.ShowModalWindow(new SettingsViews.SettingsWindow { DataContext = new SettingsViewModel() });
        }

        // 影像加载: images with world files, picked in a file dialog.
        [CommandMethod("LOADIMGS")]
        public void LoadImages()
        {
            RasterImport.RasterImporter.ImportImagesFromDialog();
        }

        // The tile browser's palette: made once for the session, shown again on later calls.
        private static Autodesk.AutoCAD.Windows.Palette tileBrowserPalette;

        // 瓦片浏览: the tile folder's tree; ticked tiles are placed as images.
        [CommandMethod("GISTILEBROWSER")]
        public void ShowTileBrowser()
        {
            if (!CadUtilities.CadToolkit.ShowPalette(tileBrowserPalette, true))
            {
                tileBrowserPalette = CadUtilities.CadToolkit.CreatePaletteSet("瓦片浏览", System.Guid.NewGuid(), new TileBrowser.TileBrowserPanel(), true, 100, Autodesk.AutoCAD.Windows.PaletteSetTitleBarLocation.Left, Autodesk.AutoCAD.Windows.DockSides.Left);
            }
        }

        // 坐标系转换: the setup dialog, then the chosen layer's entities (or the selection among them) moved through its transformation.
        [CommandMethod("GIS4CAD_COORDS")]
        public void TransformCoordinates()
        {
            var window = new ImageViews.ImageWindow();
            var viewModel = new CoordTransConfiguration.CoordTransConfigViewModel();
            window.DataContext = viewModel;
            Autodesk.AutoCAD.ApplicationServices.Core.Application.ShowModalWindow(window);
            if (viewModel.DialogResult != true) return;
            var trans = viewModel.CoordTrans;
            if (trans == null) return;
            ReprojectEntities(trans, viewModel.LayerName, viewModel.IsOnlyTransSelected);
        }

        // The entities of a layer (of every layer for PluginSettings.FooterText), or those selected among them, reprojected in one transaction.
        internal static void ReprojectEntities(GISSaaS.Coord.CoordTrans trans, string layerName, bool onlySelected)
        {
            var doc = Host.PluginSettings.GetActiveDocument();
            Autodesk.AutoCAD.EditorInput.PromptSelectionResult selection;
            if (layerName == Host.PluginSettings.FooterText)
            {
                selection = onlySelected ? doc.Editor.GetSelection() : doc.Editor.SelectAll();
            }
            else
            {
                var filter = new Autodesk.AutoCAD.EditorInput.SelectionFilter(new[] { new Autodesk.AutoCAD.DatabaseServices.TypedValue((int)Autodesk.AutoCAD.DatabaseServices.DxfCode.LayerName, layerName) });
                selection = onlySelected ? doc.Editor.GetSelection(filter) : doc.Editor.SelectAll(filter);
            }
            if (selection.Status != Autodesk.AutoCAD.EditorInput.PromptStatus.OK) return;
            using (doc.LockDocument())
            using (var tr = doc.TransactionManager.StartTransaction())
            {
                var reprojector = new DrawingReprojection.EntityReprojector(trans);
                foreach (var id in selection.Value.GetObjectIds())
                {
                    reprojector.ReprojectEntity((Autodesk.AutoCAD.DatabaseServices.Entity)tr.GetObject(id, Autodesk.AutoCAD.DatabaseServices.OpenMode.ForWrite), tr);
                }
                tr.Commit();
            }
            CadTools.AcadHelpers.InvokeAcadMethod();
        }

        // 导入数据: the input format, then a file of it, drawn into model space (the layer palette refreshes).
        [CommandMethod("GISIMPORT")]
        public void ImportGisFile()
        {
            var viewModel = new InputFormatPicker.InputFormatViewModel();
            Autodesk.AutoCAD.ApplicationServices.Core.Application.ShowModalWindow(new InputFormatPicker.InputFormatWindow { DataContext = viewModel });
            var format = viewModel.InputFormat as GISSaaS.IO.Format.FileFormatModel;
            if (viewModel.DialogResult != true || format == null) return;
            var dialog = new System.Windows.Forms.OpenFileDialog { Filter = GISSaaS.IO.Format.FileFormatModel.GetFilterString(format) };
            if (dialog.ShowDialog() != System.Windows.Forms.DialogResult.OK) return;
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
            Autodesk.AutoCAD.ApplicationServices.Core.Application.ShowModalWindow(new AboutDialog.AboutWindow());
        }
    }
}
