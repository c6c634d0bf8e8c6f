// Zooms the drawing's view to a window or to entities.
using System;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using Host;

namespace ZoomCommands
{
    internal static class ZoomCommands2
    {
        /// <summary>
        /// Sets the view to the window between two corners.
        /// </summary>
        public static void ZoomToWindow(Editor ed, Point3d min, Point3d max)
        {
            using (ViewTableRecord view = ed.GetCurrentView())
            {
                view.CenterPoint = new Point2d((min.X + max.X) / 2.0, (min.Y + max.Y) / 2.0);
                view.Width = Math.Abs(max.X - min.X);
                view.Height = Math.Abs(max.Y - min.Y);
                ed.SetCurrentView(view);
            }
        }

        /// <summary>
        /// Zooms to the extents of the entities and selects them.
        /// </summary>
        public static void ZoomToObjects(ObjectId[] ids)
        {
            if (ids == null || ids.Length == 0)
            {
                return;
            }
            Editor ed = PluginSettings.GetActiveEditor();
            using (Transaction transaction = PluginSettings.GetWorkingDatabase().TransactionManager.StartTransaction())
            {
                Extents3d extents = ((Entity)transaction.GetObject(ids[0], OpenMode.ForRead)).GeometricExtents;
                foreach (ObjectId id in ids)
                {
                    extents.AddExtents(((Entity)transaction.GetObject(id, OpenMode.ForRead)).GeometricExtents);
                }
                ZoomToWindow(ed, extents.MinPoint, extents.MaxPoint);
                transaction.Commit();
            }
            ed.SetImpliedSelection(ids);
        }

        /// <summary>
        /// Zooms to one entity and highlights it; select also makes it the current selection.
        /// </summary>
        public static void ZoomToObjectWithMarker(Database db, ObjectId id, Editor ed, bool select)
        {
            using (Transaction transaction = db.TransactionManager.StartTransaction())
            {
                Entity entity = (Entity)transaction.GetObject(id, OpenMode.ForRead);
                ZoomToWindow(ed, entity.GeometricExtents.MinPoint, entity.GeometricExtents.MaxPoint);
                entity.Highlight();
                transaction.Commit();
            }
            if (select)
            {
                ed.SetImpliedSelection(new ObjectId[] { id });
            }
        }
    }
}
