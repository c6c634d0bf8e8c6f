/*
 * Exercises the plug-in's start and stop and the shared CAD helpers the other jobs build on:
 * entity-to-geometry conversion, ring overlay and polygon algorithms, XData, layers, Xrecord
 * storage, cloning, block recentering and saved layer models. Most tests first call NewDrawing,
 * because Add and several helpers work on HostApplicationServices.WorkingDatabase, which follows
 * the active document. Add, Rectangle, Open, Square, InsertLine and AddBlockReference build
 * entities, rings and blocks. XrecordValue, ModelSpaceCount and ExtentsOf read results back, each
 * in its own transaction.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using App.Geometry;
using AutoCadExtensions;
using CadEntityFactory;
using CadGeometryConversion;
using CadLayers;
using CadLayerSync;
using CadModels;
using CadUtilities;
using DictionaryStorage;
using EntityDataAccess;
using Geometry.Boolean;
using Geometry.Polygons;
using Geometry.Segments;
using GeometryBridge;
using NetTopologySuite.Geometries;
using PolygonOverlay;
using SpatialAlgorithms;
using Xunit;
using AcColor = Autodesk.AutoCAD.Colors.Color;
using AcPolyline = Autodesk.AutoCAD.DatabaseServices.Polyline;

namespace GIS4CAD.Tests
{
    // The plug-in's start and the shared CAD code every job rests on, on the AutoCAD stand-in.
    [Collection("AutoCAD")]
    public class PluginCoreTests
    {
        static Document NewDrawing()
        {
            // Makes the new document active so the helpers that take no database act on it.
            Document doc = Application.DocumentManager.Add(null);
            Application.DocumentManager.MdiActiveDocument = doc;
            return doc;
        }

        /// <summary>
        /// Appends the entity to model space of the working database and commits, returning its new
        /// id; the entity must not already belong to a database.
        /// </summary>
        static ObjectId Add(Entity entity)
        {
            Database db = HostApplicationServices.WorkingDatabase;
            using (Transaction tr = db.TransactionManager.StartTransaction())
            {
                var blocks = (BlockTable)tr.GetObject(db.BlockTableId, OpenMode.ForRead);
                var space = (BlockTableRecord)tr.GetObject(blocks[BlockTableRecord.ModelSpace], OpenMode.ForWrite);
                ObjectId id = space.AppendEntity(entity);
                tr.AddNewlyCreatedDBObject(entity, true);
                tr.Commit();
                return id;
            }
        }

        /// <summary>
        /// Late-bound member access for the COM-style menu objects: GetProperty reads a property
        /// and InvokeMethod calls a method with args.
        /// </summary>
        static object Com(object target, string member, BindingFlags flags, params object[] args)
        {
            return target.GetType().InvokeMember(member, flags, null, target, args);
        }

        [Fact]
        public void InitializeAddsThePullDownMenuAndTheEntityContextMenu()
        {
            Document doc = NewDrawing();
            var app = new Commands.PluginApplication();
            // Initialize adds the menu and context item checked below; Terminate at the end must
            // take the context item away.
            app.Initialize();

            object menuBar = Com(Application.AcadApplication, "MenuBar", BindingFlags.GetProperty);
            int count = (int)Com(menuBar, "Count", BindingFlags.GetProperty);
            // Walks the menu bar by index for the one menu named GIS4CAD; Single throws if there
            // is none or more than one.
            object menu = Enumerable.Range(0, count).Select(i => Com(menuBar, "Item", BindingFlags.InvokeMethod, i))
                .Single(m => (string)Com(m, "Name", BindingFlags.GetProperty) == "GIS4CAD");
            var items = Enumerable.Range(0, (int)Com(menu, "Count", BindingFlags.GetProperty))
                .Select(i => Com(menu, "Item", BindingFlags.InvokeMethod, i)).ToList();
            // Items with an empty macro are dropped, so 15 items leave the 13 macros listed.
            var macros = items.Select(i => (string)Com(i, "Macro", BindingFlags.GetProperty)).Where(m => m != "").ToArray();
            // Each macro ends in a space, which acts as Enter when the macro runs.
            Assert.Equal(new[] { "GISIMPORT ", "GIS4CAD_EXPORTLAYERS ", "GIS4CAD_COORDS ", "GISOPTION ", "DuyKtdYnar ", "GISLYRS ",
                "LOADIMGS ", "GISTILEBROWSER ", "LABELFIELD ", "GIS4CAD_ONLINEWEBMAP ", "GIS4CAD_GRIDMAP ", "GIS4CAD_USER ", "GIS4CAD_INFO " }, macros);
            Assert.Equal(15, items.Count);
            // every macro names a command of the plug-in
            var commands = typeof(Commands.PluginCommands).GetMethods()
                .SelectMany(m => m.GetCustomAttributes<Autodesk.AutoCAD.Runtime.CommandMethodAttribute>()).Select(a => a.GlobalName);
            // Trim removes that space, and Except leaves any macro that matches no CommandMethod
            // GlobalName on PluginCommands, so the result must be empty.
            Assert.Empty(macros.Select(m => m.Trim()).Except(commands));

            var line = new Line(new Point3d(0, 0, 0), new Point3d(1, 1, 0));
            Add(line);
            // The entity context menu has an item 类型设置 for a line; clicking it must queue the
            // DuyKtdYnar macro.
            var settings = Application.ContextMenuItems(line).Single(i => i.Text == "类型设置");
            // Pending is cleared first so the check sees only what the click writes.
            doc.Pending = "";
            settings.OnClick();
            Assert.Equal("DuyKtdYnar ", doc.Pending);

            app.Terminate();
            // After Terminate the item is gone from the line's context menu.
            Assert.DoesNotContain(Application.ContextMenuItems(line), i => i.Text == "类型设置");
        }

        [Fact]
        public void CadGeometryConverterTurnsEntitiesIntoGeometries()
        {
            NewDrawing();
            Assert.IsType<LineString>(new Line(new Point3d(0, 0, 0), new Point3d(3, 4, 0)).ToGeometry());
            Assert.Equal(new Coordinate(2, 3), new DBPoint(new Point3d(2, 3, 0)).ToGeometry().Coordinate);
            Assert.Equal(new Coordinate(5, 6), new DBText { Position = new Point3d(5, 6, 0), TextString = "a" }.ToGeometry().Coordinate);

            var bulged = new AcPolyline();
            // Bulge 1 on the segment from (0,0) to (2,0) makes it a half circle of radius 1,
            // length π; tessellation gives more than 3 points, so the length is checked to one
            // decimal.
            bulged.AddVertexAt(0, new Point2d(0, 0), 1, 0, 0);
            bulged.AddVertexAt(1, new Point2d(2, 0), 0, 0, 0);
            var arcLine = (LineString)bulged.ToGeometry();
            Assert.True(arcLine.NumPoints > 3);
            Assert.Equal(Math.PI, arcLine.Length, 1);

            var square = new AcPolyline();
            foreach (var p in new[] { new Point2d(0, 0), new Point2d(4, 0), new Point2d(4, 4), new Point2d(0, 4) })
                square.AddVertexAt(square.NumberOfVertices, p, 0, 0, 0);
            // An open square stays a LineString; once closed it becomes a Polygon of area 4 × 4 =
            // 16.
            Assert.IsType<LineString>(square.ToGeometry());
            square.Closed = true;
            Assert.Equal(16, Assert.IsType<Polygon>(square.ToGeometry()).Area, 6);

            // A circle of radius 2 gives area 4π, checked to one decimal because the outline is
            // tessellated.
            Assert.Equal(Math.PI * 4, new Circle(new Point3d(0, 0, 0), Vector3d.ZAxis, 2).ToGeometry().Area, 1);
            // An arc of radius 1 from 0 to π/2 has length π/2 and ends at (0,1).
            var arc = (LineString)new Arc(new Point3d(0, 0, 0), 1, 0, Math.PI / 2).ToGeometry();
            Assert.Equal(Math.PI / 2, arc.Length, 2);
            Assert.Equal(1, arc.EndPoint.Y, 6);

            // The hatch loops are a 10 by 10 outer rectangle and a 2 by 2 inner one, so the
            // polygon has one hole and area 100 - 4 = 96.
            ObjectId outer = Add(Rectangle(0, 0, 10, 10)), inner = Add(Rectangle(2, 2, 4, 4));
            var hatch = new Hatch();
            Add(hatch);
            using (Transaction tr = HostApplicationServices.WorkingDatabase.TransactionManager.StartTransaction())
            {
                // The hatch is opened again for write in a new transaction, since Add has already
                // committed it.
                hatch = (Hatch)tr.GetObject(hatch.ObjectId, OpenMode.ForWrite);
                hatch.AppendLoop(HatchLoopTypes.Outermost, new ObjectIdCollection(new[] { outer }));
                hatch.AppendLoop(HatchLoopTypes.Default, new ObjectIdCollection(new[] { inner }));
                tr.Commit();
            }
            var polygon = Assert.IsType<Polygon>(hatch.ToGeometry());
            Assert.Equal(1, polygon.NumInteriorRings);
            Assert.Equal(96, polygon.Area, 6);
        }

        [Fact]
        public void ArcsAndSolidsBecomeTheirShapes()
        {
            NewDrawing();
            // an arc through 0 degrees, nearly a full circle
            var arc = (LineString)new Arc(new Point3d(0, 0, 0), 1, 3.15, 3.14).ToGeometry();
            Assert.Equal(2 * Math.PI - 0.01, arc.Length, 3);

            // AutoCAD keeps a 2D solid's corners in Z order
            var solid = new Solid();
            // Taken in index order, (0,0), (4,0), (0,4), (4,4) would cross itself like a bow-tie;
            // read as 0, 1, 3, 2 they give a valid square of area 16.
            solid.SetPointAt(0, new Point3d(0, 0, 0));
            solid.SetPointAt(1, new Point3d(4, 0, 0));
            solid.SetPointAt(2, new Point3d(0, 4, 0));
            solid.SetPointAt(3, new Point3d(4, 4, 0));
            var square = Assert.IsType<Polygon>(solid.ToGeometry());
            Assert.True(square.IsValid);
            Assert.Equal(16, square.Area, 6);
        }

        [Fact]
        public void ABlockIsReadAsItsMembersPlacedByItsBasePoint()
        {
            Document doc = NewDrawing();
            ObjectId blockId;
            using (Transaction tr = doc.TransactionManager.StartTransaction())
            {
                var blocks = (BlockTable)tr.GetObject(doc.Database.BlockTableId, OpenMode.ForWrite);
                // With the block origin at (5,5), members drawn at (5,5)-(7,7) land at
                // (100,0)-(102,2) under a reference inserted at (100,0).
                var block = new BlockTableRecord { Name = "parcel", Origin = new Point3d(5, 5, 0) };
                blockId = blocks.Add(block);
                tr.AddNewlyCreatedDBObject(block, true);
                var outline = Rectangle(5, 5, 7, 7);
                var inner = Rectangle(5.5, 5.5, 6, 6);
                var hatch = new Hatch();
                foreach (Entity member in new Entity[] { outline, inner, hatch })
                {
                    block.AppendEntity(member);
                    tr.AddNewlyCreatedDBObject(member, true);
                }
                hatch.AppendLoop(HatchLoopTypes.Outermost, new ObjectIdCollection(new[] { outline.ObjectId }));
                hatch.AppendLoop(HatchLoopTypes.Default, new ObjectIdCollection(new[] { inner.ObjectId }));
                tr.Commit();
            }
            var reference = new BlockReference(new Point3d(100, 0, 0), blockId);
            Add(reference);
            // The setting is switched off so the reference is read as its members, and it is
            // restored in finally so later tests see the old value.
            bool asPoint = GIS4CAD.Settings.Default.ReadInsertAsPoint;
            GIS4CAD.Settings.Default.ReadInsertAsPoint = false;
            try
            {
                // Results follow member order: outline, inner rectangle, hatch.
                var geometries = reference.ToGeometries();
                Assert.Equal(new Envelope(100, 102, 0, 2), geometries[0].EnvelopeInternal);
                Assert.Equal(4, geometries[0].Area, 6);
                // the hatch's envelope, taken while its loops were sorted, follows the move
                Assert.Equal(new Envelope(100, 102, 0, 2), geometries[2].EnvelopeInternal);
                // Hatch area: the 2 by 2 outline minus the 0.5 by 0.5 inner loop, 4 - 0.25 = 3.75.
                Assert.Equal(3.75, geometries[2].Area, 6);
            }
            finally
            {
                GIS4CAD.Settings.Default.ReadInsertAsPoint = asPoint;
            }
        }

        /// <summary>
        /// A closed rectangular polyline with corners taken counter-clockwise from (x0, y0).
        /// </summary>
        static AcPolyline Rectangle(double x0, double y0, double x1, double y1)
        {
            var pl = new AcPolyline();
            foreach (var p in new[] { new Point2d(x0, y0), new Point2d(x1, y0), new Point2d(x1, y1), new Point2d(x0, y1) })
                pl.AddVertexAt(pl.NumberOfVertices, p, 0, 0, 0);
            pl.Closed = true;
            return pl;
        }

        /// <summary>
        /// A planar vector with z = 0.
        /// </summary>
        static Vector3d V(double x, double y) { return new Vector3d(x, y, 0); }

        [Fact]
        public void PolygonGeometryTellsInsideOverlapHullAndOnSegment()
        {
            // a U: the segment from arm to arm crosses the gap between them
            var u = new List<Vector3d> { V(0, 0), V(30, 0), V(30, 30), V(20, 30), V(20, 10), V(10, 10), V(10, 30), V(0, 30) };
            // The notch spans x 10 to 20 from y 10 upward, so the segment at y = 20 crosses it,
            // while the one at y = 5 stays in the base.
            Assert.False(PolygonGeometry.IsSegmentInside(V(5, 20), V(25, 20), u));
            Assert.True(PolygonGeometry.IsSegmentInside(V(5, 5), V(25, 5), u));
            Assert.True(PolygonGeometry.PolygonsOverlap(u, new List<Vector3d> { V(2, 2), V(4, 2), V(4, 4), V(2, 4) }));
            // The hull of two points is the two points.
            Assert.Equal(2, PolygonGeometry.ConvexHull(new List<Vector3d> { V(0, 0), V(1, 1) }).Count);
            // (0.1, 0.2) lies on the line y = 2x through (0,0) and (0.3,0.6), so it is on the
            // segment.
            Assert.True(PolygonGeometry.IsPointOnSegment(V(0.1, 0.2), V(0, 0), V(0.3, 0.6), 0.001f));
        }

        [Fact]
        public void StyledTextAndMTextTakeTheirTextStyle()
        {
            Document doc = NewDrawing();
            ObjectId styleId;
            using (Transaction tr = doc.TransactionManager.StartTransaction())
            {
                var styles = (TextStyleTable)tr.GetObject(doc.Database.TextStyleTableId, OpenMode.ForWrite);
                var style = new TextStyleTableRecord { Name = "宋体" };
                styleId = styles.Add(style);
                tr.AddNewlyCreatedDBObject(style, true);
                tr.Commit();
            }
            // Both builders take the style id; the test checks that each created entity carries
            // it.
            ObjectId text = EntityBuilder.DrawTextWithStyle(Point3d.Origin, "河流", styleId, 2.5, 0, 0);
            ObjectId mtext = EntityBuilder.DrawMTextWithAttachment(Point3d.Origin, "河流", styleId, AttachmentPoint.MiddleCenter, 2.5, 10);
            using (Transaction tr = doc.TransactionManager.StartTransaction())
            {
                Assert.Equal(styleId, ((DBText)tr.GetObject(text, OpenMode.ForRead)).TextStyleId);
                Assert.Equal(styleId, ((MText)tr.GetObject(mtext, OpenMode.ForRead)).TextStyleId);
            }
        }

        /// <summary>
        /// An open polyline through the given points, without bulges.
        /// </summary>
        static AcPolyline Open(params Point2d[] points)
        {
            var pl = new AcPolyline();
            foreach (var p in points)
                pl.AddVertexAt(pl.NumberOfVertices, p, 0, 0, 0);
            return pl;
        }

        /// <summary>
        /// Defines a block named mark holding a unit line from (0,0) to (1,0) and returns a
        /// reference to it with the given rotation and uniform scale, without adding the reference
        /// to the drawing.
        /// </summary>
        static BlockReference InsertLine(Point3d position, double rotation, double scale)
        {
            Database db = HostApplicationServices.WorkingDatabase;
            using (Transaction tr = db.TransactionManager.StartTransaction())
            {
                var blocks = (BlockTable)tr.GetObject(db.BlockTableId, OpenMode.ForWrite);
                var block = new BlockTableRecord { Name = "mark" };
                ObjectId id = blocks.Add(block);
                tr.AddNewlyCreatedDBObject(block, true);
                block.AppendEntity(new Line(new Point3d(0, 0, 0), new Point3d(1, 0, 0)));
                tr.Commit();
                return new BlockReference(position, id) { Rotation = rotation, ScaleFactors = new Scale3d(scale) };
            }
        }

        [Fact]
        public void UnionAsPolylineIsTheOutlineOfOnePolygon()
        {
            NewDrawing();
            // a U closed by a bar: the union has a hole, the polyline is its outline
            var u = new AcPolyline();
            foreach (var p in new[] { new Point2d(0, 0), new Point2d(30, 0), new Point2d(30, 30), new Point2d(20, 30), new Point2d(20, 10), new Point2d(10, 10), new Point2d(10, 30), new Point2d(0, 30) })
                u.AddVertexAt(u.NumberOfVertices, p, 0, 0, 0);
            u.Closed = true;
            // The bar (0,25)-(30,35) closes the U and leaves a hole at x 10 to 20, y 10 to 25; the
            // polyline keeps only the outer boundary, so its area is 30 × 35 = 1050.
            var outline = (AcPolyline)u.UnionAsPolyline(Rectangle(0, 25, 30, 35));
            Assert.Equal(30 * 35, outline.ToGeometry().Area, 6);
            // Two disjoint squares have no single outline, so the result is null.
            Assert.Null(Rectangle(0, 0, 1, 1).UnionAsPolyline(Rectangle(5, 5, 6, 6)));
        }

        [Fact]
        public void GeometryConverterPlacesABlockByItsRotationAndScale()
        {
            NewDrawing();
            // Traced: the line end (1,0), scaled by 2, is (2,0); turned by π/2 it is (0,2); moved
            // by the insertion point (10,0) it is (10,2).
            var line = (LineString)GeometryConverter.ConvertBlockReference(InsertLine(new Point3d(10, 0, 0), Math.PI / 2, 2), HostApplicationServices.WorkingDatabase)[0];
            Assert.Equal(new Coordinate(10, 2), line.EndPoint.Coordinate);
        }

        [Fact]
        public void GeometryConverterCopiesABlockReferenceOfTheSameBlock()
        {
            NewDrawing();
            var block = InsertLine(new Point3d(10, 0, 0), 0, 1);
            // The copy refers to the same block table record as the source.
            Assert.Equal(block.BlockTableRecord, ((BlockReference)GeometryConverter.CreateEntityOfSameType(block)).BlockTableRecord);
        }

        [Fact]
        public void GeometryConverterTakesSolidCornersInAutoCadsOrder()
        {
            var solid = new Solid();
            solid.SetPointAt(0, new Point3d(0, 0, 0));
            solid.SetPointAt(1, new Point3d(4, 0, 0));
            solid.SetPointAt(2, new Point3d(0, 4, 0));
            solid.SetPointAt(3, new Point3d(4, 4, 0));
            // The same Z-ordered corners as above must give the square's area of 16, not a
            // bow-tie.
            Assert.Equal(16, GeometryConverter.ConvertSolid(solid).Area, 6);
        }

        [Fact]
        public void GeometryConverterEndsAnEllipticalArcAtItsEnd()
        {
            NewDrawing();
            // Major axis (2,0) with radius ratio 0.5 gives a minor radius of 1; parameters 0 to
            // π/2 run from (2,0) to (0,1).
            var arc = new Ellipse(Point3d.Origin, Vector3d.ZAxis, new Vector3d(2, 0, 0), 0.5, 0, Math.PI / 2);
            var line = (LineString)GeometryConverter.ConvertEntityToGeometries(arc, HostApplicationServices.WorkingDatabase)[0];
            Assert.Equal(new Coordinate(2, 0), line.StartPoint.Coordinate);
            Assert.Equal(new Coordinate(0, 1), line.EndPoint.Coordinate);
        }

        [Fact]
        public void GeometryConverterTrimsALineAgainstACircle()
        {
            NewDrawing();
            bool buffered = false;
            // The path (5,0)→(8,0)→(8,8)→(0,8)→(0,5) is closed along the circle of radius 5, so
            // the ring is the 8 by 8 square less the quarter disc, 64 - 25π/4 ≈ 44.37.
            var line = Open(new Point2d(5, 0), new Point2d(8, 0), new Point2d(8, 8), new Point2d(0, 8), new Point2d(0, 5));
            var ring = GeometryConverter.ComputeTrimCoordinates(line, new Circle(Point3d.Origin, Vector3d.ZAxis, 5), ref buffered);
            Assert.Equal(64 - 25 * Math.PI / 4, new Polygon(new LinearRing(ring)).Area, 0.1);
        }

        [Fact]
        public void GeometryConverterTrimsALineAroundACornerOfTheBoundary()
        {
            NewDrawing();
            bool buffered = false;
            // The path runs outside the rectangle from (5,0) to (10,5) and is closed along its
            // edge through the corner (10,0); the ring is the box x 5 to 15, y -5 to 5, less the
            // quarter x 5 to 10, y 0 to 5, 100 - 25 = 75.
            var line = Open(new Point2d(5, 0), new Point2d(5, -5), new Point2d(15, -5), new Point2d(15, 5), new Point2d(10, 5));
            var ring = GeometryConverter.ComputeTrimCoordinates(line, Rectangle(0, 0, 10, 10), ref buffered);
            Assert.Equal(75, new Polygon(new LinearRing(ring)).Area, 6);
        }

        [Fact]
        public void GeometryConverterMergeKeepsAClosingArc()
        {
            NewDrawing();
            var pl = new AcPolyline();
            // Bulge 1 on vertex 0 and on vertex 3, the closing segment, puts half circles of
            // radius 5 on two sides, each adding 12.5π to the 100 of the square.
            pl.AddVertexAt(0, new Point2d(0, 0), 1, 0, 0);
            pl.AddVertexAt(1, new Point2d(10, 0), 0, 0, 0);
            pl.AddVertexAt(2, new Point2d(10, 10), 0, 0, 0);
            pl.AddVertexAt(3, new Point2d(0, 10), 1, 0, 0);
            pl.Closed = true;
            var merged = (AcPolyline)GeometryConverter.MergeEntities(new System.Collections.Generic.List<Entity> { pl }).Single();
            Assert.Equal(100 + 25 * Math.PI, merged.ToGeometry().Area, 0.1);
        }

        [Fact]
        public void GeometryAlgorithmsTellCrossingSegments()
        {
            // The diagonals cross at (1,1); the two horizontal segments are parallel and never
            // meet.
            Assert.True(GeometryAlgorithms.SegmentPairIntersects(new Segment(new Coordinate(0, 0), new Coordinate(2, 2)), new Segment(new Coordinate(0, 2), new Coordinate(2, 0))));
            Assert.False(GeometryAlgorithms.SegmentPairIntersects(new Segment(new Coordinate(0, 0), new Coordinate(2, 0)), new Segment(new Coordinate(0, 1), new Coordinate(2, 1))));
        }

        [Fact]
        public void GeometryAlgorithmsFindASegmentCrossingAConcaveRingOutside()
        {
            var u = new CoordinateList(new[] { new Coordinate(0, 0), new Coordinate(10, 0), new Coordinate(10, 10), new Coordinate(7, 10),
                new Coordinate(7, 3), new Coordinate(3, 3), new Coordinate(3, 10), new Coordinate(0, 10) });
            // The notch spans x 3 to 7 from y 3 up, so the segment at y = 8 leaves the ring
            // between x = 3 and x = 7.
            Assert.False(GeometryAlgorithms.IsSegmentInsideRing(new Coordinate(1, 8), new Coordinate(9, 8), u));
        }

        [Fact]
        public void GeometryAlgorithmsSplitOnlyASelfIntersectingRing()
        {
            IList<CoordinateList> parts = new List<CoordinateList>();
            // A plain square is not split: the call returns false and parts holds one ring.
            Assert.False(GeometryAlgorithms.SplitSelfIntersectingRing(new CoordinateList(new[] { new Coordinate(0, 0), new Coordinate(4, 0), new Coordinate(4, 4), new Coordinate(0, 4) }), ref parts));
            Assert.Single(parts);
            parts.Clear();
            // The ring (0,0), (4,4), (4,0), (0,4) crosses itself at (2,2) and splits into two
            // triangles of area 4 each.
            Assert.True(GeometryAlgorithms.SplitSelfIntersectingRing(new CoordinateList(new[] { new Coordinate(0, 0), new Coordinate(4, 4), new Coordinate(4, 0), new Coordinate(0, 4) }), ref parts));
            // Each part's first point is appended to close it, since LinearRing needs a closed
            // sequence.
            Assert.Equal(new[] { 4.0, 4.0 }, parts.Select(p => new Polygon(new LinearRing(p.ToCoordinateArray().Concat(new[] { p[0] }).ToArray())).Area));
        }

        [Fact]
        public void GeometryAlgorithmsInterpolateTowardsTheSecondPoint()
        {
            // A factor of 0.25 moves a quarter of the way from (0,0) to (10,0), giving (2.5,0).
            Assert.Equal(new Coordinate(2.5, 0), GeometryAlgorithms.InterpolateCoordinate(new Coordinate(0, 0), new Coordinate(10, 0), 0.25f));
        }

        [Fact]
        public void RoundCoordinatesKeepsThePolygonsHoles()
        {
            var polygon = new Polygon(new LinearRing(new[] { new Coordinate(0, 0), new Coordinate(10, 0), new Coordinate(10, 10), new Coordinate(0, 10), new Coordinate(0, 0) }),
                new[] { new LinearRing(new[] { new Coordinate(2, 2), new Coordinate(4, 2), new Coordinate(4, 4), new Coordinate(2, 4), new Coordinate(2, 2) }) });
            // Rounding to 3 decimals must keep the hole, so the area stays 100 - 4 = 96.
            Assert.Equal(96, GeometryRounding.GeometryExtensions.RoundCoordinates(polygon, 3).Area, 6);
        }

        static CoordinateList Square(double x0, double y0, double x1, double y1)
        {
            return new CoordinateList(new[] { new Coordinate(x0, y0), new Coordinate(x1, y0), new Coordinate(x1, y1), new Coordinate(x0, y1) });
        }

        /// <summary>
        /// Sums the area of each result ring.
        /// </summary>
        static double Area(IList<CoordinateList> rings)
        {
            return rings.Sum(r => GeometryAlgorithms.ComputeRingArea(r));
        }

        [Fact]
        public void RingOverlayGivesTheSameDifferenceWhenRunAgain()
        {
            var overlay = new RingOverlay(Square(0, 0, 4, 4), Square(2, 2, 6, 6), BooleanOperation.Difference);
            // The squares overlap in 2 by 2, so the difference is 16 - 4 = 12; setting the same
            // operation again and recomputing must give 12 again.
            Assert.Equal(12, Area(overlay.Compute()), 6);
            overlay.SetOperation(BooleanOperation.Difference);
            Assert.Equal(12, Area(overlay.Compute()), 6);
        }

        [Fact]
        public void RingOverlayIntersectsRingsOfShortEdges()
        {
            // Squares of side 0.4 overlapping by 0.2 by 0.2 give 0.04, checked to 9 decimals.
            Assert.Equal(0.04, Area(new RingOverlay(Square(0, 0, 0.4, 0.4), Square(0.2, 0.2, 0.6, 0.6), BooleanOperation.Intersection).Compute()), 9);
        }

        [Fact]
        public void RingOverlayLeavesNothingOfASubjectInsideTheClip()
        {
            // A subject wholly inside the clip leaves no ring in the difference.
            Assert.Empty(new RingOverlay(Square(2, 2, 4, 4), Square(0, 0, 10, 10), BooleanOperation.Difference).Compute());
        }

        [Fact]
        public void XDataIsWrittenPerRegAppAndReadBackTyped()
        {
            NewDrawing();
            ObjectId id = Add(new Line(new Point3d(0, 0, 0), new Point3d(1, 0, 0)));
            // Each value goes under its own regapp name and reads back with its type: string,
            // double and int.
            id.SetXDataValue("名称", "河流");
            id.SetXDataValue("宽度", 12.5);
            id.SetXDataValue("等级", 3);
            Assert.Equal("河流", id.GetXDataValue("名称"));
            Assert.Equal(12.5, id.GetXDataValue("宽度"));
            Assert.Equal(3, id.GetXDataValue("等级"));
            using (Transaction tr = HostApplicationServices.WorkingDatabase.TransactionManager.StartTransaction())
            {
                var line = tr.GetObject(id, OpenMode.ForRead);
                // The app names come back in the order written.
                Assert.Equal(new[] { "名称", "宽度", "等级" }, line.GetXDataAppNames());
            }
            // an app the entity doesn't carry reads as nothing; removing an app leaves the others
            Assert.Null(id.GetXDataValue("未注册"));
            Assert.False(id.HasXDataApp("未注册"));
            id.RemoveXDataApp("宽度");
            Assert.False(id.HasXDataApp("宽度"));
            Assert.Equal(3, id.GetXDataValue("等级"));
        }

        [Fact]
        public void LayerCommandsCreateColourSwitchAndListLayers()
        {
            NewDrawing();
            Assert.False(LayerCommands.HasLayer("道路"));
            ObjectId layerId = LayerCommands.EnsureLayer("道路", AcColor.FromColorIndex(Autodesk.AutoCAD.Colors.ColorMethod.ByAci, 3));
            // A second EnsureLayer for an existing name returns the same id.
            Assert.Equal(layerId, LayerCommands.EnsureLayer("道路"));
            Assert.Equal(3, LayerCommands.GetLayerColorIndex("道路"));
            LayerCommands.SetLayerColor("道路", AcColor.FromColorIndex(Autodesk.AutoCAD.Colors.ColorMethod.ByAci, 5));
            Assert.Equal(5, LayerCommands.GetLayerColorIndex("道路"));
            // A layer that does not exist reads as colour index 7.
            Assert.Equal(7, LayerCommands.GetLayerColorIndex("没有"));

            LayerCommands.SetLayerVisibility("道路", false);
            // With these arguments a layer that is turned off is left out of the list and comes
            // back once it is turned on.
            Assert.DoesNotContain("道路", LayerCommands.GetLayerNames(null, false));
            LayerCommands.SetLayerVisibility("道路", true);
            Assert.Contains("道路", LayerCommands.GetLayerNames(null, false));

            // an empty layer has no entities and is dropped from the non-empty list
            Assert.Empty(LayerCommands.SelectEntitiesOnLayer("道路"));
            // With the third argument form, a layer with no entities is dropped until a line is
            // put on it.
            Assert.DoesNotContain("道路", LayerCommands.GetLayerNames(null, true, false));
            var line = new Line(new Point3d(0, 0, 0), new Point3d(1, 0, 0)) { Layer = "道路" };
            ObjectId id = Add(line);
            Assert.Equal(new[] { id }, LayerCommands.SelectEntitiesOnLayer("道路"));
            Assert.Contains("道路", LayerCommands.GetLayerNames(null, true, false));
        }

        [Fact]
        public void NonEmptyLayersOfAnotherDatabaseAreThoseOfThatDatabase()
        {
            NewDrawing();
            var other = new Database(true, true);
            // The layer is made in the other database, which holds no entity, so that database
            // lists it as empty even though the active drawing is a different one.
            LayerCommands.CreateOrUpdateLayer("水系", other);
            Assert.DoesNotContain("水系", LayerCommands.GetLayerNames(other, true, false));
        }

        [Fact]
        public void XrecordStoreWritesReadsAndUpdatesOneValuePerKey()
        {
            NewDrawing();
            Assert.False(XrecordStore.EntryExists("GIS4CAD", "LayerSettings"));
            Assert.Null(XrecordStore.ReadValue("GIS4CAD", "LayerSettings"));
            // UpdateValue on an entry that does not exist creates nothing.
            XrecordStore.UpdateValue("GIS4CAD", "LayerSettings", "ignored");
            Assert.False(XrecordStore.EntryExists("GIS4CAD", "LayerSettings"));

            XrecordStore.WriteValue("GIS4CAD", "LayerSettings", "[1]");
            Assert.True(XrecordStore.EntryExists("GIS4CAD", "LayerSettings"));
            // WriteValue on an existing entry keeps the first value, [1]; only UpdateValue
            // replaces it, here with [3].
            XrecordStore.WriteValue("GIS4CAD", "LayerSettings", "[2]");
            Assert.Equal("[1]", XrecordStore.ReadValue("GIS4CAD", "LayerSettings"));
            XrecordStore.UpdateValue("GIS4CAD", "LayerSettings", "[3]");
            Assert.Equal("[3]", XrecordStore.ReadValue("GIS4CAD", "LayerSettings"));
            // The document lock must be released again after these calls.
            Assert.Equal(DocumentLockMode.NotLocked, Application.DocumentManager.MdiActiveDocument.LockMode());
        }

        /// <summary>
        /// Returns the first value of the Xrecord stored under key in the given dictionary; GetAt
        /// throws if the key is absent.
        /// </summary>
        static object XrecordValue(ObjectId dictionaryId, string key)
        {
            using (Transaction tr = HostApplicationServices.WorkingDatabase.TransactionManager.StartTransaction())
            {
                var dictionary = (DBDictionary)tr.GetObject(dictionaryId, OpenMode.ForRead);
                return ((Xrecord)tr.GetObject(dictionary.GetAt(key), OpenMode.ForRead)).Data.AsArray()[0].Value;
            }
        }

        /// <summary>
        /// Counts the entities in a database's model space.
        /// </summary>
        static int ModelSpaceCount(Database db)
        {
            using (Transaction tr = db.TransactionManager.StartTransaction())
            {
                var blocks = (BlockTable)tr.GetObject(db.BlockTableId, OpenMode.ForRead);
                return ((BlockTableRecord)tr.GetObject(blocks[BlockTableRecord.ModelSpace], OpenMode.ForRead)).Count();
            }
        }

        [Fact]
        public void CadToolkitSetsAnExistingXrecordToTheNewValue()
        {
            NewDrawing();
            ObjectId nod = HostApplicationServices.WorkingDatabase.NamedObjectsDictionaryId;
            CadToolkit.SetNamedXrecordValue("图层", "[1]");
            CadToolkit.SetNamedXrecordValue("图层", "[2]");
            Assert.Equal("[2]", XrecordValue(nod, "图层"));
            // A null dictionary writes to the named objects dictionary, where the second value
            // replaced the first.
            CadToolkit.SetXrecordValueInDictionary("图层", "[3]", null);
            Assert.Equal("[3]", XrecordValue(nod, "图层"));
        }

        [Fact]
        public void CadToolkitDictionaryGotByNameTakesSubDictionariesAndRecords()
        {
            NewDrawing();
            CadToolkit.EnsureNamedDictionary("GIS4CAD");
            DBDictionary parent = CadToolkit.GetNamedDictionary("GIS4CAD", OpenMode.ForWrite);
            CadToolkit.EnsureSubDictionary("图层", parent);
            Assert.NotNull(CadToolkit.GetSubDictionary("图层", OpenMode.ForRead, parent));
            // Given a parent dictionary, the Xrecord goes into it rather than into the named
            // objects dictionary.
            CadToolkit.SetXrecordValueInDictionary("道路", "[1]", parent);
            Assert.Equal("[1]", XrecordValue(parent.ObjectId, "道路"));
        }

        [Fact]
        public void CadToolkitClonesAreAddedToModelSpaceForTheirIds()
        {
            NewDrawing();
            var line = new Line(new Point3d(0, 0, 0), new Point3d(1, 0, 0));
            ObjectId id = Add(line);
            var axis = new Line(new Point3d(0, 0, 0), new Point3d(0, 1, 0));
            var ids = CadToolkit.CloneEntityIds(new Entity[] { line })
                .Concat(CadToolkit.CloneRotatedEntityIds(new Entity[] { line }, axis))
                .Concat(CadToolkit.CloneRotatedIdsToIds(new[] { id }, axis)).ToList();
            Assert.Equal(3, ids.Count);
            Assert.All(ids, c => Assert.True(c.IsValid && c != id));
            Assert.Equal(4, ModelSpaceCount(HostApplicationServices.WorkingDatabase));
        }

        [Fact]
        public void CadToolkitCopiesEntitiesByIdIntoADatabase()
        {
            NewDrawing();
            var ids = new ObjectIdCollection(new[] { Add(new Line(new Point3d(0, 0, 0), new Point3d(1, 0, 0))) });
            // Copying into the same database doubles the line to 2; a database made from the ids
            // holds only the 1 copied line.
            Assert.True(CadToolkit.AppendEntityIdsToModelSpace(HostApplicationServices.WorkingDatabase, ids));
            Assert.Equal(2, ModelSpaceCount(HostApplicationServices.WorkingDatabase));
            Assert.Equal(1, ModelSpaceCount(CadToolkit.CreateDatabaseFromIds(ids)));
        }

        [Fact]
        public void CadToolkitImportsATextStyleIntoADatabaseThatLacksIt()
        {
            NewDrawing();
            var side = new Database(true, true);
            // The side database has no such style, so it is created there and the returned id
            // belongs to that database.
            ObjectId style = CadToolkit.GetOrImportTextStyle(side, "GIS4CAD", "simsun.ttf", "", 2.5, 1.0);
            Assert.Equal(side, style.Database);
            Assert.Equal(style, CadToolkit.FindTextStyleId(side, "GIS4CAD"));
        }

        [Fact]
        public void XrecordStoreFindsAndUpdatesARecordWhoseNameHasAComma()
        {
            NewDrawing();
            // A comma in the entry name must still be found and updated as one name.
            XrecordStore.WriteValue("GIS4CAD", "道路,河流", "[1]");
            Assert.True(XrecordStore.EntryExists("GIS4CAD", "道路,河流"));
            XrecordStore.UpdateValue("GIS4CAD", "道路,河流", "[2]");
            Assert.Equal("[2]", XrecordStore.ReadValue("GIS4CAD", "道路,河流"));
        }

        [Fact]
        public void SetEntityLayerToAnUnknownLayerLeavesTheDocumentUnlocked()
        {
            Document doc = NewDrawing();
            var line = new Line(new Point3d(0, 0, 0), new Point3d(1, 0, 0));
            Add(line);
            // An unknown layer makes the call throw, yet the document must be left unlocked.
            Assert.ThrowsAny<Exception>(() => line.SetEntityLayer(doc, "没有"));
            Assert.Equal(DocumentLockMode.NotLocked, doc.LockMode());
        }

        // a block of the given entities and a reference to it, inserted at (100,0) and turned by the given angle
        static ObjectId AddBlockReference(string name, double rotation, params Entity[] entities)
        {
            // The block is created in the working database and the reference is inserted at
            // (100,0) with the given rotation.
            Database db = HostApplicationServices.WorkingDatabase;
            var block = new BlockTableRecord { Name = name };
            using (Transaction tr = db.TransactionManager.StartTransaction())
            {
                ((BlockTable)tr.GetObject(db.BlockTableId, OpenMode.ForWrite)).Add(block);
                tr.AddNewlyCreatedDBObject(block, true);
                foreach (Entity e in entities) { block.AppendEntity(e); tr.AddNewlyCreatedDBObject(e, true); }
                tr.Commit();
            }
            // The block has its id once the transaction commits, so the reference can point to it.
            return Add(new BlockReference(new Point3d(100, 0, 0), block.ObjectId) { Rotation = rotation });
        }

        /// <summary>
        /// Reads the extents of an entity in a read-only transaction.
        /// </summary>
        static Extents3d ExtentsOf(ObjectId id)
        {
            using (Transaction tr = HostApplicationServices.WorkingDatabase.TransactionManager.StartTransaction())
                return ((Entity)tr.GetObject(id, OpenMode.ForRead)).GeometricExtents;
        }

        [Fact]
        public void RecenterBlockDefinitionsKeepsARotatedReferenceAndItsAttributeInPlace()
        {
            NewDrawing();
            ObjectId id = AddBlockReference("B", Math.PI / 2, new Line(new Point3d(10, 10, 0), new Point3d(20, 10, 0)));
            using (Transaction tr = HostApplicationServices.WorkingDatabase.TransactionManager.StartTransaction())
            {
                // The attribute at (80,40) is part of the reference's extents, so recentering must
                // leave it in place too.
                var attribute = new AttributeReference { Position = new Point3d(80, 40, 0), TextString = "B1" };
                ((BlockReference)tr.GetObject(id, OpenMode.ForWrite)).AttributeCollection.AppendAttribute(attribute);
                tr.AddNewlyCreatedDBObject(attribute, true);
                tr.Commit();
            }
            Extents3d before = ExtentsOf(id);
            CadTools.AcadHelpers.RecenterBlockDefinitions();
            // Recentering moves block contents around a new origin; the reference, turned by π/2,
            // must cover the same extents before and after.
            Assert.Equal(new[] { before.MinPoint, before.MaxPoint }, new[] { ExtentsOf(id).MinPoint, ExtentsOf(id).MaxPoint });
        }

        [Fact]
        public void RecenterBlockDefinitionsChangesNothingWhenABlockFails()
        {
            NewDrawing();
            var line = new Line(new Point3d(10, 10, 0), new Point3d(20, 10, 0));
            AddBlockReference("A", 0, line);
            // A block with no members cannot be recentered; block A must then keep its line at
            // (10,10).
            AddBlockReference("Empty", 0);
            CadTools.AcadHelpers.RecenterBlockDefinitions();
            Assert.Equal(new Point3d(10, 10, 0), line.StartPoint);
        }

        [Fact]
        public void LayerModelsAndSourceLayerNamesAreSavedApartAndReadBackWhole()
        {
            NewDrawing();
            var model = new CadLayerModel("roads", "Roads", "Traffic");
            model.AddDetailedFeature(OgcGeometryType.LineString, "centre line", "roads", "red");
            // Layer models and source layer names are saved by separate calls and must come back
            // whole through their own loaders.
            CadLayerModel.SaveLayerModels(new List<CadLayerModel> { model });
            CadLayerModel.SaveLayerNames(new List<string> { "parks" });

            CadLayerModel loaded = CadLayerModel.LoadLayerModels().Single();
            Assert.Equal("roads", loaded.GetLayerName());
            Assert.Equal("Traffic", loaded.GetCategory());
            LayerFeature feature = loaded.GetFeatures().Single();
            Assert.Equal(OgcGeometryType.LineString, feature.GetGeometryType());
            Assert.Equal("centre line", feature.GetName());
            Assert.Equal(new[] { "parks" }, CadLayerModel.LoadLayerNames());
        }
    }
}
