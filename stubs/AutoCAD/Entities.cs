// Stand-in for the AutoCAD .NET API (Autodesk.AutoCAD.DatabaseServices): text, points, blocks, hatches, images and the other entities, kept in memory.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text.RegularExpressions;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Runtime;
using AcException = Autodesk.AutoCAD.Runtime.Exception;

namespace Autodesk.AutoCAD.DatabaseServices
{
    public class DBPoint : Entity
    {
        private Point3d position;

        public DBPoint() { }
        public DBPoint(Point3d position) { this.position = position; }

        internal override string DxfName { get { return "POINT"; } }
        public Point3d Position { get { return position; } set { AssertWriteEnabled(); position = value; } }
        internal override IEnumerable<Point3d> ExtentPoints() { yield return position; }
        internal override void Transform(Matrix3d m) { position = position.TransformBy(m); }
        internal override string Describe() { return "at " + F(position); }
    }

    public class DBText : Entity
    {
        private Point3d position, alignmentPoint;
        private double height = 2.5, rotation, oblique;
        private string textString = "";
        private ObjectId textStyleId;

        internal override string DxfName { get { return "TEXT"; } }
        public Point3d Position { get { return position; } set { AssertWriteEnabled(); position = value; } }
        public Point3d AlignmentPoint { get { return alignmentPoint; } set { AssertWriteEnabled(); alignmentPoint = value; } }
        public double Height { get { return height; } set { AssertWriteEnabled(); height = value; } }
        public double Rotation { get { return rotation; } set { AssertWriteEnabled(); rotation = value; } }
        public double Oblique { get { return oblique; } set { AssertWriteEnabled(); oblique = value; } }
        public string TextString { get { return textString; } set { AssertWriteEnabled(); textString = value ?? ""; } }
        public ObjectId TextStyleId { get { return textStyleId.IsNull && Database != null ? Database.Textstyle : textStyleId; } set { AssertWriteEnabled(); textStyleId = value; } }
        /// <summary>
        /// the normal is fixed to the Z axis in this stub and cannot be set, unlike AutoCAD, where
        /// a text's normal is stored and settable
        /// </summary>
        public Vector3d Normal { get { return Vector3d.ZAxis; } }

        // without font files the stand-in takes a character as wide as the text height, a narrow (ASCII) one as 0.6 of it
        internal static double Width(string text, double height) { return text.Sum(c => c < 128 ? 0.6 : 1.0) * height; }

        internal static IEnumerable<Point3d> Box(Point3d origin, double width, double height, double rotation)
        {
            Vector3d x = new Vector3d(Math.Cos(rotation), Math.Sin(rotation), 0), y = new Vector3d(-x.Y, x.X, 0);
            return new[] { origin, origin + x * width, origin + x * width + y * height, origin + y * height };
        }

        internal override IEnumerable<Point3d> ExtentPoints()
        {
            return textString.Length == 0 ? Enumerable.Empty<Point3d>() : Box(position, Width(textString, height), height, rotation);
        }

        internal override void Transform(Matrix3d m)
        {
            position = position.TransformBy(m);
            alignmentPoint = alignmentPoint.TransformBy(m);
            rotation += Math.Atan2(m[1, 0], m[0, 0]);
            height *= m.Scale;
        }

        internal override string Describe() { return "\"" + textString + "\" at " + F(position) + " height " + F(height) + " rotation " + F(rotation * 180 / Math.PI); }
    }

    public class AttributeReference : DBText
    {
        internal override string DxfName { get { return "ATTRIB"; } }
        public string Tag { get; set; }
    }

    public class AttributeDefinition : DBText
    {
        internal override string DxfName { get { return "ATTDEF"; } }
    }

    public enum AttachmentPoint { TopLeft = 1, TopCenter, TopRight, MiddleLeft, MiddleCenter, MiddleRight, BottomLeft, BottomCenter, BottomRight }

    public class MText : Entity
    {
        private Point3d location;
        private double textHeight = 2.5, width, rotation;
        private string contents = "";
        private AttachmentPoint attachment = AttachmentPoint.TopLeft;
        private ObjectId textStyleId;

        internal override string DxfName { get { return "MTEXT"; } }
        public Point3d Location { get { return location; } set { AssertWriteEnabled(); location = value; } }
        public double TextHeight { get { return textHeight; } set { AssertWriteEnabled(); textHeight = value; } }
        public double Width { get { return width; } set { AssertWriteEnabled(); width = value; } }
        public double Rotation { get { return rotation; } set { AssertWriteEnabled(); rotation = value; } }
        public AttachmentPoint Attachment { get { return attachment; } set { AssertWriteEnabled(); attachment = value; } }
        public string Contents { get { return contents; } set { AssertWriteEnabled(); contents = value ?? ""; } }
        public ObjectId TextStyleId { get { return textStyleId.IsNull && Database != null ? Database.Textstyle : textStyleId; } set { AssertWriteEnabled(); textStyleId = value; } }

        // the contents without formatting codes
        public string Text
        {
            get
            {
                string s = contents.Replace("\\P", "\r\n");
                s = Regex.Replace(s, @"\\[ACFHQTWfhcp][^;]*;|\\[LlOoKk]|[{}]", "");
                return s.Replace("\\\\", "\\");
            }
        }

        private string[] Lines { get { return Text.Split(new[] { "\r\n" }, StringSplitOptions.None); } }

        // the height of all lines at AutoCAD's default spacing of 5/3 of the text height
        public double Height
        {
            get { return textHeight + (Lines.Length - 1) * textHeight * 5 / 3; }
            set { AssertWriteEnabled(); textHeight = value / (1 + (Lines.Length - 1) * 5.0 / 3); }
        }

        internal override IEnumerable<Point3d> ExtentPoints()
        {
            if (contents.Length == 0) return Enumerable.Empty<Point3d>();
            double w = width > 0 ? width : Lines.Max(l => DBText.Width(l, textHeight)), h = Height;
            int a = (int)attachment - 1;
            var corner = new Point3d(location.X - w * (a % 3) / 2, location.Y - h + h * (a / 3) / 2, location.Z);
            return DBText.Box(corner, w, h, 0).Select(p => p.TransformBy(Matrix3d.Rotation(rotation, Vector3d.ZAxis, location)));
        }

        internal override void Transform(Matrix3d m)
        {
            location = location.TransformBy(m);
            rotation += Math.Atan2(m[1, 0], m[0, 0]);
            textHeight *= m.Scale;
            width *= m.Scale;
        }

        internal override string Describe() { return "\"" + contents + "\" at " + F(location) + " text height " + F(textHeight); }
    }

    public class AttributeCollection : IEnumerable
    {
        private readonly BlockReference owner;

        internal AttributeCollection(BlockReference owner) { this.owner = owner; }

        public int Count { get { return owner.Attributes.Count; } }

        public ObjectId AppendAttribute(AttributeReference attribute) { return owner.AppendAttribute(attribute); }

        public IEnumerator GetEnumerator()
        {
            return owner.Attributes.Select(a => (object)a.ObjectId).GetEnumerator();
        }
    }

    public class BlockReference : Entity
    {
        private Point3d position;
        private ObjectId block;
        private double rotation;
        private Scale3d scale = new Scale3d(1);
        internal List<AttributeReference> Attributes = new List<AttributeReference>();

        public BlockReference(Point3d position, ObjectId blockTableRecord) { this.position = position; block = blockTableRecord; }

        internal override string DxfName { get { return "INSERT"; } }
        public Point3d Position { get { return position; } set { AssertWriteEnabled(); position = value; } }
        public ObjectId BlockTableRecord { get { return block; } set { AssertWriteEnabled(); block = value; } }
        public string Name { get { return block.IsNull ? "" : ((BlockTableRecord)block.Object).Name; } }
        public double Rotation { get { return rotation; } set { AssertWriteEnabled(); rotation = value; } }
        public Scale3d ScaleFactors { get { return scale; } set { AssertWriteEnabled(); scale = value; } }
        public AttributeCollection AttributeCollection { get { return new AttributeCollection(this); } }

        internal ObjectId AppendAttribute(AttributeReference attribute)
        {
            AssertWriteEnabled();
            Attributes.Add(attribute);
            return Database == null ? ObjectId.Null : Database.AddObject(attribute, ObjectId);
        }

        internal override IEnumerable<DBObject> Children() { return Attributes; }

        public Matrix3d BlockTransform
        {
            get
            {
                Point3d origin = ((BlockTableRecord)block.Object).Origin;
                return Matrix3d.Displacement(position.GetAsVector()) * Matrix3d.Rotation(rotation, Vector3d.ZAxis, Point3d.Origin)
                    * Matrix3d.FromAxes(Point3d.Origin, new Vector3d(scale.X, 0, 0), new Vector3d(0, scale.Y, 0), new Vector3d(0, 0, scale.Z))
                    * Matrix3d.Displacement(-origin.GetAsVector());
            }
        }

        internal override IEnumerable<Point3d> ExtentPoints()
        {
            Matrix3d m = BlockTransform;
            return ((BlockTableRecord)block.Object).Entities().SelectMany(e => e.ExtentPoints()).Select(p => p.TransformBy(m))
                .Concat(Attributes.SelectMany(a => a.ExtentPoints())).ToList();
        }

        internal override void Transform(Matrix3d m)
        {
            position = position.TransformBy(m);
            rotation += Math.Atan2(m[1, 0], m[0, 0]);
            scale = scale * m.Scale;
            foreach (AttributeReference a in Attributes) a.Transform(m);
        }

        internal override string Describe() { return "block \"" + Name + "\" at " + F(position) + " rotation " + F(rotation * 180 / Math.PI) + " scale " + F(scale.X); }
    }

    public enum HatchObjectType { HatchObject = 0, GradientObject = 1 }

    public enum HatchPatternType { UserDefined = 0, PreDefined = 1, CustomDefined = 2 }

    [Flags]
    public enum HatchLoopTypes { Default = 0, External = 1, Polyline = 2, Derived = 4, Textbox = 8, Outermost = 16 }

    public class BulgeVertex
    {
        public BulgeVertex(Point2d vertex, double bulge) { Vertex = vertex; Bulge = bulge; }
        public Point2d Vertex { get; set; }
        public double Bulge { get; set; }
    }

    public class BulgeVertexCollection : Collection<BulgeVertex> { }

    public class HatchLoop
    {
        internal ObjectIdCollection Ids = new ObjectIdCollection();

        public HatchLoop(HatchLoopTypes loopType)
        {
            LoopType = loopType;
            Polyline = new BulgeVertexCollection();
            Curves = new Curve2dCollection();
        }

        public HatchLoopTypes LoopType { get; }
        public bool IsPolyline { get { return (LoopType & HatchLoopTypes.Polyline) != 0; } }
        public BulgeVertexCollection Polyline { get; set; }
        public Curve2dCollection Curves { get; set; }

        // a boundary loop made from the curves: one polyline, or edges of lines, arcs, circles and ellipses
        internal static HatchLoop FromCurves(HatchLoopTypes type, ObjectIdCollection ids)
        {
            List<DBObject> curves = ids.Select(id => id.Object).ToList();
            HatchLoop loop;
            var pline = curves.Count == 1 ? curves[0] as Polyline : null;
            if (pline != null)
            {
                loop = new HatchLoop(type | HatchLoopTypes.Polyline);
                for (int i = 0; i < pline.NumberOfVertices; i++)
                    loop.Polyline.Add(new BulgeVertex(pline.GetPoint2dAt(i), pline.BulgeAt(i)));
            }
            else
            {
                loop = new HatchLoop(type);
                foreach (DBObject o in curves)
                {
                    var line = o as Line;
                    var arc = o as Arc;
                    var circle = o as Circle;
                    var ellipse = o as Ellipse;
                    if (line != null) loop.Curves.Add(new LineSegment2d(Entity.P2(line.StartPoint), Entity.P2(line.EndPoint)));
                    else if (arc != null) loop.Curves.Add(new CircularArc2d(Entity.P2(arc.Center), arc.Radius, new Vector2d(Math.Cos(arc.StartAngle), Math.Sin(arc.StartAngle)), arc.EndParam - arc.StartParam, false));
                    else if (circle != null) loop.Curves.Add(new CircularArc2d(Entity.P2(circle.Center), circle.Radius, new Vector2d(1, 0), 2 * Math.PI, false));
                    else if (ellipse != null) loop.Curves.Add(new EllipticalArc2d(Entity.P2(ellipse.Center), new Vector2d(ellipse.MajorAxis.X, ellipse.MajorAxis.Y) * (1 / ellipse.MajorAxis.Length), ellipse.MajorAxis.Length, ellipse.MinorAxis.Length, ellipse.StartParam, ellipse.EndParam));
                    else throw new AcException(ErrorStatus.InvalidInput, "Not a hatch boundary: " + o.GetType().Name);
                }
            }
            loop.Ids = new ObjectIdCollection(ids.ToArray());
            return loop;
        }

        internal HatchLoop Copy()
        {
            var c = new HatchLoop(LoopType) { Ids = Ids };
            foreach (BulgeVertex v in Polyline) c.Polyline.Add(new BulgeVertex(v.Vertex, v.Bulge));
            foreach (Curve2d curve in Curves) c.Curves.Add(curve);
            return c;
        }

        internal IEnumerable<Point3d> Points()
        {
            var pts = Polyline.Select(v => Entity.P3(v.Vertex, 0)).ToList();
            return Segments.ExtentPoints(pts, Polyline.Select(v => v.Bulge).ToList(), true)
                .Concat(Curves.SelectMany(c => c.GetSamplePoints(33)).Select(p => Entity.P3(p, 0)));
        }

        internal HatchLoop Transformed(Matrix3d m)
        {
            var c = new HatchLoop(LoopType) { Ids = Ids };
            bool mirror = Segments.Mirrors(m);
            foreach (BulgeVertex v in Polyline) c.Polyline.Add(new BulgeVertex(Entity.P2(Entity.P3(v.Vertex, 0).TransformBy(m)), mirror ? -v.Bulge : v.Bulge));
            foreach (Curve2d curve in Curves) c.Curves.Add(curve.Transformed(m));
            return c;
        }
    }

    public class Hatch : Entity
    {
        private List<HatchLoop> loops = new List<HatchLoop>();
        private HatchObjectType objectType;
        private bool associative;
        private double patternAngle, patternScale = 1;

        internal override string DxfName { get { return "HATCH"; } }
        public HatchObjectType HatchObjectType { get { return objectType; } set { AssertWriteEnabled(); objectType = value; } }
        public bool Associative { get { return associative; } set { AssertWriteEnabled(); associative = value; } }
        public double PatternAngle { get { return patternAngle; } set { AssertWriteEnabled(); patternAngle = value; } }
        public double PatternScale { get { return patternScale; } set { AssertWriteEnabled(); patternScale = value; } }
        public string PatternName { get; private set; } = "";
        public int NumberOfLoops { get { return loops.Count; } }

        public void SetHatchPattern(HatchPatternType patternType, string patternName)
        {
            AssertWriteEnabled();
            PatternName = patternName;
        }

        public void AppendLoop(HatchLoopTypes loopType, ObjectIdCollection dbObjIds) { InsertLoopAt(loops.Count, loopType, dbObjIds); }

        public void InsertLoopAt(int loopIndex, HatchLoopTypes loopType, ObjectIdCollection dbObjIds)
        {
            AssertWriteEnabled();
            loops.Insert(loopIndex, HatchLoop.FromCurves(loopType, dbObjIds));
        }

        public void InsertLoopAt(int loopIndex, HatchLoop loop)
        {
            AssertWriteEnabled();
            loops.Insert(loopIndex, loop.Copy());
        }

        public void RemoveLoopAt(int loopIndex)
        {
            AssertWriteEnabled();
            loops.RemoveAt(loopIndex);
        }

        public HatchLoop GetLoopAt(int loopIndex) { return loops[loopIndex].Copy(); }

        public ObjectIdCollection GetAssociatedObjectIdsAt(int loopIndex)
        {
            return associative ? new ObjectIdCollection(loops[loopIndex].Ids.ToArray()) : new ObjectIdCollection();
        }

        public void EvaluateHatch(bool underEstimateNumLines)
        {
            if (loops.Count == 0) throw new AcException(ErrorStatus.InvalidInput, "The hatch has no boundary");
        }

        internal override IEnumerable<Point3d> ExtentPoints() { return loops.SelectMany(l => l.Points()); }

        internal override void Transform(Matrix3d m) { loops = loops.Select(l => l.Transformed(m)).ToList(); }

        internal override string Describe()
        {
            return "pattern " + PatternName + ", " + loops.Count + " loops, extents " + (loops.Count > 0 ? GeometricExtents.ToString() : "none");
        }
    }

    // the entities that are a fixed set of corner points
    public abstract class CornerEntity : Entity
    {
        private Point3d[] points = new Point3d[4];

        protected Point3d Get(short index) { return points[index]; }
        protected void Set(short index, Point3d point) { AssertWriteEnabled(); points = (Point3d[])points.Clone(); points[index] = point; }
        internal override IEnumerable<Point3d> ExtentPoints() { return points; }
        internal override void Transform(Matrix3d m) { points = points.Select(p => p.TransformBy(m)).ToArray(); }
        internal override string Describe() { return "corners" + string.Concat(points.Select(p => " " + F(p))); }
    }

    public class Solid : CornerEntity
    {
        internal override string DxfName { get { return "SOLID"; } }
        public Point3d GetPointAt(short index) { return Get(index); }
        public void SetPointAt(short index, Point3d point) { Set(index, point); }
    }

    public class Face : CornerEntity
    {
        internal override string DxfName { get { return "3DFACE"; } }
        public Point3d GetVertexAt(short index) { return Get(index); }
        public void SetVertexAt(short index, Point3d point) { Set(index, point); }
    }

    public class Mline : Entity
    {
        private List<Point3d> vertices = new List<Point3d>();

        internal override string DxfName { get { return "MLINE"; } }
        public bool IsClosed { get; set; }
        public int NumberOfVertices { get { return vertices.Count; } }
        public Point3d VertexAt(int index) { return vertices[index]; }
        public void MoveVertexAt(int index, Point3d newPosition) { AssertWriteEnabled(); vertices[index] = newPosition; }
        internal override IEnumerable<Point3d> ExtentPoints() { return vertices; }
        internal override void Transform(Matrix3d m) { vertices = vertices.Select(p => p.TransformBy(m)).ToList(); }
        internal override string Describe() { return "vertices" + string.Concat(vertices.Select(p => " " + F(p))); }
    }

    public abstract class Mesh<T> : Entity, IEnumerable where T : Vertex
    {
        protected List<T> Vertices = new List<T>();

        internal override IEnumerable<DBObject> Children() { return Vertices; }
        public IEnumerator GetEnumerator() { return Vertices.Select(v => (object)v.ObjectId).GetEnumerator(); }
        internal override IEnumerable<Point3d> ExtentPoints() { return Vertices.Select(v => v.Position); }
        internal override void Transform(Matrix3d m) { foreach (T v in Vertices) v.Transform(m); }
        internal override string Describe() { return Vertices.Count + " vertices"; }
    }

    public class PolygonMeshVertex : Vertex { }

    public class PolyFaceMeshVertex : Vertex { }

    public class PolygonMesh : Mesh<PolygonMeshVertex>
    {
        internal override string DxfName { get { return "POLYLINE"; } }
    }

    public class PolyFaceMesh : Mesh<PolyFaceMeshVertex>
    {
        internal override string DxfName { get { return "POLYLINE"; } }
    }

    public enum BooleanOperationType { BoolUnite = 0, BoolIntersect = 1, BoolSubtract = 2 }

    // regions and 3d solids are made by a solid modeller, which the stand-in does not have
    public abstract class ModelerEntity : Entity
    {
        internal static AcException NoModeler() { return new AcException(ErrorStatus.NotImplementedYet, "The stand-in has no solid modeller"); }
        internal override IEnumerable<Point3d> ExtentPoints() { throw NoModeler(); }
        internal override void Transform(Matrix3d m) { throw NoModeler(); }
        internal override string Describe() { return ""; }
    }

    public class Region : ModelerEntity
    {
        internal override string DxfName { get { return "REGION"; } }
        /// <summary>
        /// this stub always throws, unlike AutoCAD, which builds regions from closed curve loops
        /// </summary>
        public static DBObjectCollection CreateFromCurves(DBObjectCollection curveSegments) { throw NoModeler(); }
        public void BooleanOperation(BooleanOperationType operation, Region otherRegion) { throw NoModeler(); }
    }

    public class Solid3d : ModelerEntity
    {
        internal override string DxfName { get { return "3DSOLID"; } }
        /// <summary>
        /// every solid creation and modelling call throws in this stub, while AutoCAD builds the
        /// solid geometry
        /// </summary>
        public void CreateBox(double xLen, double yLen, double zLen) { throw NoModeler(); }
        public void CreateFrustum(double height, double xRadius, double yRadius, double topXRadius) { throw NoModeler(); }
        public void CreateSphere(double radius) { throw NoModeler(); }
        public void CreateTorus(double majorRadius, double minorRadius) { throw NoModeler(); }
        public void CreateWedge(double xLen, double yLen, double zLen) { throw NoModeler(); }
        public void Extrude(Region region, double height, double taperAngle) { throw NoModeler(); }
        public void ExtrudeAlongPath(Region region, Curve path, double taperAngle) { throw NoModeler(); }
        public void Revolve(Region region, Point3d axisPoint, Vector3d axisDir, double angleOfRevolution) { throw NoModeler(); }
        public void BooleanOperation(BooleanOperationType operation, Solid3d solid) { throw NoModeler(); }
    }

    // dimensions keep their defining points, text and style
    public abstract class Dimension : Entity
    {
        private Point3d[] points;

        /// <summary>
        /// the dimension style is ignored here, unlike AutoCAD, which stores it on the dimension
        /// </summary>
        protected Dimension(string text, ObjectId style, params Point3d[] points)
        {
            DimensionText = text;
            this.points = points;
        }

        internal override string DxfName { get { return "DIMENSION"; } }
        public string DimensionText { get; set; }
        internal override IEnumerable<Point3d> ExtentPoints() { return points; }
        internal override void Transform(Matrix3d m) { points = points.Select(p => p.TransformBy(m)).ToArray(); }
        internal override string Describe() { return "text \"" + DimensionText + "\" points" + string.Concat(points.Select(p => " " + F(p))); }
    }

    public class RotatedDimension : Dimension
    {
        /// <summary>
        /// the rotation is dropped in this stub, while AutoCAD keeps it as the angle of the
        /// dimension line
        /// </summary>
        public RotatedDimension(double rotation, Point3d line1Point, Point3d line2Point, Point3d dimensionLinePoint, string dimensionText, ObjectId dimensionStyle)
            : base(dimensionText, dimensionStyle, line1Point, line2Point, dimensionLinePoint) { }
    }

    public class AlignedDimension : Dimension
    {
        public AlignedDimension(Point3d line1Point, Point3d line2Point, Point3d dimensionLinePoint, string dimensionText, ObjectId dimensionStyle)
            : base(dimensionText, dimensionStyle, line1Point, line2Point, dimensionLinePoint) { }
    }

    public class RadialDimension : Dimension
    {
        /// <summary>
        /// the leader length is not kept in this stub, unlike AutoCAD, which stores it with the
        /// dimension
        /// </summary>
        public RadialDimension(Point3d center, Point3d chordPoint, double leaderLength, string dimensionText, ObjectId dimensionStyle)
            : base(dimensionText, dimensionStyle, center, chordPoint) { }
    }

    public class DiametricDimension : Dimension
    {
        public DiametricDimension(Point3d chordPoint, Point3d farChordPoint, double leaderLength, string dimensionText, ObjectId dimensionStyle)
            : base(dimensionText, dimensionStyle, chordPoint, farChordPoint) { }
    }

    public class LineAngularDimension2 : Dimension
    {
        public LineAngularDimension2(Point3d line1Start, Point3d line1End, Point3d line2Start, Point3d line2End, Point3d arcPoint, string dimensionText, ObjectId dimensionStyle)
            : base(dimensionText, dimensionStyle, line1Start, line1End, line2Start, line2End, arcPoint) { }
    }

    public class Point3AngularDimension : Dimension
    {
        public Point3AngularDimension(Point3d centerPoint, Point3d line1Point, Point3d line2Point, Point3d arcPoint, string dimensionText, ObjectId dimensionStyle)
            : base(dimensionText, dimensionStyle, centerPoint, line1Point, line2Point, arcPoint) { }
    }

    public class ArcDimension : Dimension
    {
        public ArcDimension(Point3d centerPoint, Point3d xLine1Point, Point3d xLine2Point, Point3d arcPoint, string dimensionText, ObjectId dimensionStyle)
            : base(dimensionText, dimensionStyle, centerPoint, xLine1Point, xLine2Point, arcPoint) { }
    }

    public class OrdinateDimension : Dimension
    {
        /// <summary>
        /// whether the ordinate measures along X is not kept here, unlike AutoCAD, where it is
        /// stored on the dimension
        /// </summary>
        public OrdinateDimension(bool useXAxis, Point3d definingPoint, Point3d leaderEndPoint, string dimensionText, ObjectId dimensionStyle)
            : base(dimensionText, dimensionStyle, definingPoint, leaderEndPoint) { }
    }

    public class FeatureControlFrame : Entity
    {
        private Point3d location;

        /// <summary>
        /// the normal and direction are ignored in this stub, while AutoCAD stores both and orients
        /// the frame by them
        /// </summary>
        public FeatureControlFrame(string text, Point3d location, Vector3d normal, Vector3d direction) { Text = text; this.location = location; }

        internal override string DxfName { get { return "TOLERANCE"; } }
        public string Text { get; set; }
        internal override IEnumerable<Point3d> ExtentPoints() { yield return location; }
        internal override void Transform(Matrix3d m) { location = location.TransformBy(m); }
        internal override string Describe() { return "\"" + Text + "\" at " + F(location); }
    }
}
