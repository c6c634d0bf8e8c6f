/*
 * Extension methods that connect AutoCAD entities, their AcadObject and NetTopologySuite geometry.
 * Each getter reads one property from the entity's AcadObject by reflection and casts the result
 * to the expected type. The property name comes from StringResources by number. The other helpers
 * change an entity's layer inside a locked transaction, or turn NTS points and coordinates into
 * AutoCAD Point3d or Point2d values.
 */
using System.Text;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using NetTopologySuite.Geometries;
namespace AutoCadExtensions
{
    internal static class AcadExtensions
    {
        /// <summary>
        /// Returns null instead of throwing when the reflective lookup or the ToString call fails,
        /// for example when the property is missing or its value is null.
        /// </summary>
        public static string Name(this BlockReference blockReference)
        {
            string result;
            try
            {
                result = ReflectionExtensions.ObjectExtensions.GetPropertyValue(blockReference.AcadObject, StringResources.StringResources.GetString(9142)).ToString();
            }
            catch
            {
                result = null;
            }
            return result;
        }

        /// <summary>
        /// Unlike Name, this getter and the ones after it catch nothing, so a missing property or a
        /// value of another type makes the cast throw.
        /// </summary>
        public static double GetEllipseRadiusRatio(this Autodesk.AutoCAD.DatabaseServices.Ellipse ellipse)
        {
            return (double)ReflectionExtensions.ObjectExtensions.GetPropertyValue(ellipse.AcadObject, StringResources.StringResources.GetString(9154));
        }

        public static double GetEllipseStartParam(this Autodesk.AutoCAD.DatabaseServices.Ellipse ellipse)
        {
            return (double)ReflectionExtensions.ObjectExtensions.GetPropertyValue(ellipse.AcadObject, StringResources.StringResources.GetString(9180));
        }

        public static double GetLineStartParam(this Line line)
        {
            return (double)ReflectionExtensions.ObjectExtensions.GetPropertyValue(line.AcadObject, StringResources.StringResources.GetString(9206));
        }

        public static double GetLineEndParam(this Line line)
        {
            return (double)ReflectionExtensions.ObjectExtensions.GetPropertyValue(line.AcadObject, StringResources.StringResources.GetString(9220));
        }

        public static double GetMTextHeight(this MText text)
        {
            return (double)ReflectionExtensions.ObjectExtensions.GetPropertyValue(text.AcadObject, StringResources.StringResources.GetString(9236));
        }

        public static Point3d GetXlineBasePoint(this Xline xline)
        {
            // The property value must be a double array of X, Y, Z; for example {1, 2, 0} gives
            // Point3d(1, 2, 0), and an array with fewer than three elements throws.
            double[] array = (double[])ReflectionExtensions.ObjectExtensions.GetPropertyValue(xline.AcadObject, StringResources.StringResources.GetString(9278));
            return new Point3d(array[0], array[1], array[2]);
        }

        public static Point3d GetRayBasePoint(this Ray ray)
        {
            double[] array = (double[])ReflectionExtensions.ObjectExtensions.GetPropertyValue(ray.AcadObject, StringResources.StringResources.GetString(9304));
            return new Point3d(array[0], array[1], array[2]);
        }

        public static void InvokeApplicationMethod(this Application application)
        {
            // Calls a parameterless method on the running application's AcadApplication object,
            // with the method name taken from a resource string.
            ReflectionExtensions.ObjectExtensions.InvokeMethod(Application.AcadApplication, StringResources.StringResources.GetString(9330), new object[0]);
        }

        public static void SetEntityLayer(this Entity entity, Document document, string layerName)
        {
            // The document lock and the write open come before Layer is set; the change lasts only
            // through Commit, and leaving the using block without committing aborts the
            // transaction.
            using (Transaction transaction = document.Database.TransactionManager.StartTransaction())
            using (DocumentLock value = document.LockDocument())
            {
                transaction.GetObject(entity.ObjectId, OpenMode.ForWrite);
                entity.Layer = layerName;
                transaction.Commit();
            }
        }

        public static Point3d PointToPoint3d(this Point point)
        {
            // A NaN Z, as on a 2D NTS point, is set to 0 first, so (3, 4, NaN) gives Point3d(3, 4,
            // 0) rather than a NaN elevation.
            if (double.IsNaN(point.Z))
            {
                point.Z = 0.0;
            }
            return new Point3d(point.X, point.Y, point.Z);
        }

        public static Point3d CoordinateToPoint3d(this Coordinate coordinate)
        {
            if (double.IsNaN(coordinate.Z))
            {
                coordinate.Z = 0.0;
            }
            return new Point3d(coordinate.X, coordinate.Y, coordinate.Z);
        }

        public static Point2d PointToPoint2d(this Point point)
        {
            // Z is dropped here, so a NaN Z needs no handling.
            return new Point2d(point.X, point.Y);
        }

        public static Point2d CoordinateToPoint2d(this Coordinate coordinate)
        {
            return new Point2d(coordinate.X, coordinate.Y);
        }
    }
}
