/*
 * Writes labels for the entities of one layer. ShowLayerDialog opens LayerFieldWindow on a new
 * LayerFieldViewModel, where the user picks a layer, an XData field and the text around the value,
 * and on OK it passes that view model to WriteLabels. WriteLabels gets the entity ids, reads each
 * entity's field and the text height inside one transaction, and draws the texts only after that
 * transaction has been committed.
 */
using System;
using System.Collections.Generic;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using CadLayers;
using EntityDataAccess;
using Host;
using LayerFieldPicker;

namespace LayerTextImport
{
    // Labels the entities of a layer with the values of one of their XData fields.
    internal static class LayerTextDialog
    {
        // The label dialog, with the layer chosen when one is given.
        public static void ShowLayerDialog(string layerName)
        {
            LayerFieldViewModel viewModel = new LayerFieldViewModel();
            LayerFieldWindow window = new LayerFieldWindow { DataContext = viewModel };
            if (!string.IsNullOrEmpty(layerName))
            {
                // after the view model's LoadedCommand has filled the layer list
                window.Loaded += (sender, e) => viewModel.Layer = layerName;
            }
            // ShowModalWindow returns a nullable bool, and labels are written only when it is
            // true; false or null writes nothing.
            if (Autodesk.AutoCAD.ApplicationServices.Application.ShowModalWindow(window) == true)
            {
                WriteLabels(viewModel);
            }
        }

        // One text per entity of the layer (or of the selection) that has the field: PreText + value + NextText at its centroid.
        internal static void WriteLabels(LayerFieldViewModel viewModel)
        {
            // A label needs both a layer and a field, so if either is empty nothing is selected or
            // drawn.
            if (string.IsNullOrEmpty(viewModel.Layer) || string.IsNullOrEmpty(viewModel.Field))
            {
                return;
            }
            ObjectId[] ids = LayerCommands.SelectEntitiesOnLayer(viewModel.Layer);
            // With IsOnlyLabelSelected the user's pick replaces the whole layer. The filter keeps
            // only entities whose DXF layer name matches, and a cancelled prompt gives no ids, so
            // nothing is drawn.
            if (viewModel.IsOnlyLabelSelected)
            {
                PromptSelectionResult result = PluginSettings.GetActiveEditor().GetSelection(new SelectionFilter(new TypedValue[] { new TypedValue((int)DxfCode.LayerName, viewModel.Layer) }));
                ids = result.Status == PromptStatus.OK ? result.Value.GetObjectIds() : new ObjectId[0];
            }
            if (ids.Length == 0)
            {
                return;
            }
            List<KeyValuePair<Point3d, string>> labels = new List<KeyValuePair<Point3d, string>>();
            double height;
            using (Transaction transaction = PluginSettings.GetWorkingDatabase().TransactionManager.StartTransaction())
            {
                height = GetTextHeight(transaction);
                foreach (ObjectId id in ids)
                {
                    Entity entity = (Entity)transaction.GetObject(id, OpenMode.ForRead);
                    object value = entity.GetXDataValueParsed(viewModel.Field);
                    // Entities whose field gives no parsed value get no label.
                    if (value != null)
                    {
                        // The label text joins the affixes to the value, so PreText "No." with
                        // value 12 and an empty NextText gives "No.12".
                        labels.Add(new KeyValuePair<Point3d, string>(GeometryBridge.GeometryExtensions.GetCentroid(entity), viewModel.PreText + value + viewModel.NextText));
                    }
                }
                transaction.Commit();
            }
            // Labels are collected first so that the texts are drawn only after the reading
            // transaction has been committed and disposed.
            foreach (KeyValuePair<Point3d, string> label in labels)
            {
                CadEntityFactory.EntityBuilder.DrawText(label.Key, label.Value, height, 0, 0);
            }
        }

        // A hundredth of the larger side of the drawing's extents.
        private static double GetTextHeight(Transaction transaction)
        {
            // extents stays null until the first entity. After that, a copy of the struct is
            // widened and stored back, because AddExtents cannot change the value held inside the
            // nullable.
            Extents3d? extents = null;
            foreach (ObjectId id in PluginSettings.GetActiveEditor().SelectAll().Value.GetObjectIds())
            {
                Extents3d entityExtents = ((Entity)transaction.GetObject(id, OpenMode.ForRead)).GeometricExtents;
                if (extents == null)
                {
                    extents = entityExtents;
                }
                else
                {
                    Extents3d combined = extents.Value;
                    combined.AddExtents(entityExtents);
                    extents = combined;
                }
            }
            Vector3d size = extents.Value.MaxPoint - extents.Value.MinPoint;
            // For extents from (0,0) to (500,200) the larger side is 500, so the text height is 5.
            return Math.Max(size.X, size.Y) / 100;
        }
    }
}
