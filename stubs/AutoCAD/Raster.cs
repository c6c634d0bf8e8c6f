// Stand-in for the AutoCAD .NET API (Autodesk.AutoCAD.DatabaseServices): raster image definitions and the images placed in the drawing.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Runtime;
using AcException = Autodesk.AutoCAD.Runtime.Exception;

namespace Autodesk.AutoCAD.DatabaseServices
{
    public enum ClipBoundaryType { Rectangle = 1, Poly = 2 }

    public class RasterImageDef : DBObject
    {
        private const string DictionaryName = "ACAD_IMAGE_DICT";

        public string SourceFileName { get; set; }
        public Vector2d Size { get; private set; }

        public static ObjectId GetImageDictionary(Database database)
        {
            var nod = database.Get<DBDictionary>(database.NamedObjectsDictionaryId);
            return nod.Contains(DictionaryName) ? nod.GetAt(DictionaryName) : ObjectId.Null;
        }

        public static ObjectId CreateImageDictionary(Database database)
        {
            var nod = database.Get<DBDictionary>(database.NamedObjectsDictionaryId);
            bool open = nod.IsWriteEnabled;
            nod.UpgradeOpen();
            ObjectId id = nod.SetAt(DictionaryName, new DBDictionary());
            if (!open) nod.DowngradeOpen();
            return id;
        }

        // reads the size of the image in pixels
        public void Load()
        {
            if (!File.Exists(SourceFileName)) throw new AcException(ErrorStatus.FileNotFound, SourceFileName);
            using (var image = System.Drawing.Image.FromFile(SourceFileName))
                Size = new Vector2d(image.Width, image.Height);
        }
    }

    public class RasterImage : Entity
    {
        private ObjectId imageDefId;
        private CoordinateSystem3d orientation = new CoordinateSystem3d(Point3d.Origin, Vector3d.XAxis, Vector3d.YAxis);
        private List<Point2d> clipBoundary = new List<Point2d>();
        private bool isClipped, transparency;

        internal override string DxfName { get { return "IMAGE"; } }
        public ObjectId ImageDefId { get { return imageDefId; } set { AssertWriteEnabled(); imageDefId = value; } }
        private Vector2d Pixels { get { return imageDefId.IsNull ? new Vector2d() : ((RasterImageDef)imageDefId.Object).Size; } }
        public double ImageWidth { get { return Pixels.X; } }
        public double ImageHeight { get { return Pixels.Y; } }
        public bool IsClipped { get { return isClipped; } set { AssertWriteEnabled(); isClipped = value; } }
        public bool ImageTransparency { get { return transparency; } set { AssertWriteEnabled(); transparency = value; } }

        // origin at the lower left corner; the axes span the whole width and height of the image
        public CoordinateSystem3d Orientation { get { return orientation; } set { AssertWriteEnabled(); orientation = value; } }

        public double Rotation
        {
            get { return new Vector2d(orientation.Xaxis.X, orientation.Xaxis.Y).Angle; }
            set
            {
                AssertWriteEnabled();
                Matrix3d r = Matrix3d.Rotation(value - Rotation, Vector3d.ZAxis, orientation.Origin);
                orientation = new CoordinateSystem3d(orientation.Origin, orientation.Xaxis.TransformBy(r), orientation.Yaxis.TransformBy(r));
            }
        }

        // from pixels (origin at the upper left corner, y downwards) to the drawing
        public Matrix3d PixelToModelTransform
        {
            get
            {
                double w = ImageWidth, h = ImageHeight;
                return Matrix3d.FromAxes(orientation.Origin + orientation.Yaxis, orientation.Xaxis / w, -orientation.Yaxis / h, orientation.Xaxis.CrossProduct(orientation.Yaxis).GetNormal());
            }
        }

        /// <summary>
        /// The type is ignored and the points are stored as given, so a Rectangle boundary of two
        /// corners adds just those two points to the extents; AutoCAD reads a Rectangle boundary as
        /// two opposite corners of the clip rectangle.
        /// </summary>
        public void SetClipBoundary(ClipBoundaryType type, Point2dCollection boundary)
        {
            AssertWriteEnabled();
            clipBoundary = boundary.ToList();
        }

        /// <summary>
        /// Does nothing here; in AutoCAD it turns on or off the reactors that keep images tied to
        /// their definitions.
        /// </summary>
        public static void EnableReactors(bool enable) { }

        public void AssociateRasterDef(RasterImageDef imageDef)
        {
            AssertWriteEnabled();
            imageDefId = imageDef.ObjectId;
            imageDef.AddReactor(ObjectId);
        }

        internal override IEnumerable<Point3d> ExtentPoints()
        {
            if (isClipped && clipBoundary.Count > 0)
            {
                Matrix3d m = PixelToModelTransform;
                return clipBoundary.Select(p => P3(p, 0).TransformBy(m));
            }
            Point3d o = orientation.Origin;
            return new[] { o, o + orientation.Xaxis, o + orientation.Xaxis + orientation.Yaxis, o + orientation.Yaxis };
        }

        internal override void Transform(Matrix3d m)
        {
            orientation = new CoordinateSystem3d(orientation.Origin.TransformBy(m), orientation.Xaxis.TransformBy(m), orientation.Yaxis.TransformBy(m));
        }

        internal override string Describe()
        {
            string file = imageDefId.IsNull ? "" : ((RasterImageDef)imageDefId.Object).SourceFileName;
            return "\"" + file + "\" " + ImageWidth + "x" + ImageHeight + " pixels, extents " + GeometricExtents + (isClipped ? " clipped" : "");
        }
    }
}
