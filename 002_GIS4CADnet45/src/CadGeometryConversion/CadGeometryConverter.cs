/*
 * Converts AutoCAD entities into NetTopologySuite geometries. Text, inserts, attributes and point
 * objects become points; open linear and curved entities become line strings; solids, faces,
 * meshes, hatches and closed curves (when requested) become polygons. ToGeometry picks a per-type
 * coordinate reader, and ToGeometries also expands block references into their transformed
 * contents. Curved entities are densified by SampleCurve, with a point count from GetSegmentCount,
 * and then simplified with a tolerance that depends on whether the endpoints fall in
 * longitude/latitude ranges. Every geometry is built through the shared static GeometryFactory, so
 * a precision change must be made before the conversions it should affect.
 */
using System;
using System.Collections.Generic;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Runtime;
using NetTopologySuite.Geometries;
using NetTopologySuite.GeometryExtension;
using NetTopologySuite.Simplify;

namespace CadGeometryConversion
{
  internal static partial class CadGeometryConverter
  {
    /// <summary>
    /// Shared by every conversion in the class and replaced wholesale by the two methods below;
    /// geometries already created keep the factory they were built with, and later calls from any
    /// caller see the replacement.
    /// </summary>
    public static GeometryFactory GeometryFactory = new GeometryFactory();

    /// <summary>
    /// The scale builds a fixed precision model whose grid size is 1/scale, so a scale of 1000
    /// corresponds to a grid of 0.001 units.
    /// </summary>
    public static void SetPrecisionScale(int scale)
    {
      CadGeometryConverter.GeometryFactory = new GeometryFactory(new PrecisionModel(scale));
    }

    /// <summary>
    /// Chooses between the plugin's geographic and projected scales using a single sample
    /// coordinate, so it should be called with a point that is representative of the data about to
    /// be converted.
    /// </summary>
    public static void ConfigureFactoryForCoordinate(Coordinate coordinate)
    {
      if (GisClientUtilities.ClientHelpers.IsValidCoordinate(coordinate.X, coordinate.Y))
      {
        CadGeometryConverter.GeometryFactory = new GeometryFactory(new PrecisionModel(Host.PluginSettings.GeographicScale));
      }
      else
      {
        CadGeometryConverter.GeometryFactory = new GeometryFactory(new PrecisionModel(Host.PluginSettings.ProjectedScale));
      }
    }

    /// <summary>
    /// Returns null for entity types not handled below. The order of the type tests matters where
    /// types derive from one another; for example, AttributeReference derives from DBText and is
    /// therefore tested before it.
    /// </summary>
    public static NetTopologySuite.Geometries.Geometry ToGeometry(
      this Entity entity,
      Database database = null,
      bool closedAsPolygon = false,
      double? SimplifyTolerance = null)
    {
      // Only a true argument is honoured directly; passing false still falls back to the user
      // setting, so a caller cannot force line output while that setting is on.
      if (!closedAsPolygon)
        closedAsPolygon = GIS4CAD.Settings.Default.IsClosedPolylineAsPolygon;
      if (database == null)
        database = Host.PluginSettings.GetWorkingDatabase();
      if (entity is Hatch)
        return CadGeometryConverter.HatchToGeometry(entity, database);
      if (entity is DBPoint)
        return CadGeometryConverter.GeometryFactory.CreatePoint(CadGeometryConverter.DBPointToCoordinate(entity as DBPoint));
      // Here a block insert is reduced to its insertion point; ToGeometries is the path that
      // expands it into its contents.
      if (entity is BlockReference)
        return CadGeometryConverter.GeometryFactory.CreatePoint(CadGeometryConverter.BlockReferenceToCoordinate(entity as BlockReference));
      if (entity is AttributeReference)
        return CadGeometryConverter.GeometryFactory.CreatePoint(CadGeometryConverter.AttributeToCoordinate(entity as AttributeReference));
      if (entity is DBText)
        return CadGeometryConverter.GeometryFactory.CreatePoint(CadGeometryConverter.DBTextToCoordinate(entity as DBText));
      if (entity is MText)
        return CadGeometryConverter.GeometryFactory.CreatePoint(CadGeometryConverter.MTextToCoordinate(entity as MText));
      if (entity is Mline)
        return CadGeometryConverter.GeometryFactory.CreateLineString(CadGeometryConverter.MlineToCoordinates(entity as Mline));
      if (entity is Leader)
        return CadGeometryConverter.GeometryFactory.CreateLineString(CadGeometryConverter.LeaderToCoordinates(entity as Leader));
      if (entity is Solid)
        return CadGeometryConverter.GeometryFactory.CreatePolygon(CadGeometryConverter.GeometryFactory.CreateLinearRing(CadGeometryConverter.SolidToCoordinates(entity as Solid)));
      if (entity is Face)
        return CadGeometryConverter.GeometryFactory.CreatePolygon(CadGeometryConverter.GeometryFactory.CreateLinearRing(CadGeometryConverter.FaceToCoordinates(entity as Face)));
      if (entity is PolygonMesh)
        return CadGeometryConverter.GeometryFactory.CreatePolygon(CadGeometryConverter.GeometryFactory.CreateLinearRing(CadGeometryConverter.PolygonMeshToCoordinates(entity as PolygonMesh)));
      if (entity is Line)
        return CadGeometryConverter.GeometryFactory.CreateLineString(CadGeometryConverter.CurveEndpointsToCoordinates(entity as Line));
      // Xline and Ray are unbounded, so each is represented by its base point and SecondPoint
      // only, giving a finite two-point line.
      if (entity is Xline)
        return CadGeometryConverter.GeometryFactory.CreateLineString(CadGeometryConverter.XlineToCoordinates(entity as Xline));
      if (entity is Ray)
        return CadGeometryConverter.GeometryFactory.CreateLineString(CadGeometryConverter.RayToCoordinates(entity as Ray));
      if (entity is Polyline)
      {
        if (closedAsPolygon && (entity as Polyline).Closed)
          return CadGeometryConverter.GeometryFactory.CreatePolygon(CadGeometryConverter.GeometryFactory.CreateLinearRing(CadGeometryConverter.PolylineToCoordinates(entity as Polyline, false)));
        return CadGeometryConverter.GeometryFactory.CreateLineString(CadGeometryConverter.PolylineToCoordinates(entity as Polyline, false));
      }
      if (entity is Polyline2d)
      {
        if (closedAsPolygon && (entity as Polyline2d).Closed)
          return CadGeometryConverter.GeometryFactory.CreatePolygon(CadGeometryConverter.GeometryFactory.CreateLinearRing(CadGeometryConverter.Polyline2dToCoordinates(entity as Polyline2d, database)));
        return CadGeometryConverter.GeometryFactory.CreateLineString(CadGeometryConverter.Polyline2dToCoordinates(entity as Polyline2d, database));
      }
      if (entity is Polyline3d)
      {
        if (closedAsPolygon && (entity as Polyline3d).Closed)
          return CadGeometryConverter.GeometryFactory.CreatePolygon(CadGeometryConverter.GeometryFactory.CreateLinearRing(CadGeometryConverter.Polyline3dToCoordinates(entity as Polyline3d, database)));
        return CadGeometryConverter.GeometryFactory.CreateLineString(CadGeometryConverter.Polyline3dToCoordinates(entity as Polyline3d, database));
      }
      // Every remaining supported type is a Curve whose shape is curved, so it is sampled rather
      // than read vertex by vertex.
      if (!(entity is Circle) && !(entity is Ellipse) && !(entity is Arc) && !(entity is Spline))
        return null;
      // A closed curve's sampled coordinates end on the start point (see SampleCurve), which lets
      // them form a linear ring.
      if (closedAsPolygon && (entity as Curve).Closed)
        return CadGeometryConverter.GeometryFactory.CreatePolygon(CadGeometryConverter.GeometryFactory.CreateLinearRing(CadGeometryConverter.CurveToCoordinates(entity as Curve, SimplifyTolerance)));
      return CadGeometryConverter.GeometryFactory.CreateLineString(CadGeometryConverter.CurveToCoordinates(entity as Curve, SimplifyTolerance));
    }

    /// <summary>
    /// Always returns a list. For a convertible entity other than an expanded block it holds one
    /// item, and that item may be null when ToGeometry does not handle the type.
    /// </summary>
    public static List<NetTopologySuite.Geometries.Geometry> ToGeometries(
      this Entity entity,
      Database database = null,
      bool closedAsPolygon = false,
      double? SimplifyTolerance = null)
    {
      if (database == null)
        database = Host.PluginSettings.GetWorkingDatabase();
      // Unless the setting asks for inserts as points, a block reference yields one geometry per
      // entity in its block definition, each mapped into the insert's position, scale and
      // rotation.
      if (entity is BlockReference && !GIS4CAD.Settings.Default.ReadInsertAsPoint)
        return CadGeometryConverter.BlockReferenceToGeometries(entity as BlockReference, database);
      return new List<NetTopologySuite.Geometries.Geometry>()
      {
        entity.ToGeometry(database, closedAsPolygon, SimplifyTolerance)
      };
    }

    /// <summary>
    /// Keeps Z. ToCoordinate2D below drops it, so hatch-loop edges built from 2D curves carry no
    /// elevation.
    /// </summary>
    public static Coordinate ToCoordinate(this Point3d point)
    {
      return new CoordinateZ(point.X, point.Y, point.Z);
    }

    public static Coordinate ToCoordinate2D(this Point2d point)
    {
      return new Coordinate(point.X, point.Y);
    }

    /// <summary>
    /// Builds polygons from the hatch loops and then arranges them into shells and holes. A polygon
    /// is treated as an outer shell when no other polygon contains it, and each shell is paired
    /// with the polygons it contains.
    /// </summary>
    public static NetTopologySuite.Geometries.Geometry HatchToGeometry(Entity entity, Database database)
    {
      List<Coordinate[]> coordinatesList = CadGeometryConverter.GetHatchLoopCoordinates(entity as Hatch, database);
      List<Polygon> polygons = new List<Polygon>();
      foreach (Coordinate[] coordinates in coordinatesList)
      {
        // A closed ring needs at least four coordinates (three distinct points plus the repeated
        // first point), so shorter loops are dropped.
        if (coordinates.Length > 3)
          polygons.Add(CadGeometryConverter.GeometryFactory.CreatePolygon(CadGeometryConverter.GeometryFactory.CreateLinearRing(coordinates)));
      }
      if (polygons.Count == 1)
        return polygons[0];
      // Keeps the polygons that lie inside no other polygon. This is quadratic in the number of
      // loops.
      List<Polygon> polygonList = new List<Polygon>();
      foreach (Polygon polygon1 in polygons)
      {
        bool flag = true;
        foreach (Polygon polygon2 in polygons)
        {
          if (polygon1 != polygon2 && polygon2.Contains(polygon1))
          {
            flag = false;
            break;
          }
        }
        if (flag)
          polygonList.Add(polygon1);
      }
      // This happens when there are no usable loops, or when every polygon lies inside another, as
      // with two identical loops that each contain the other.
      if (polygonList.Count == 0)
        return new MultiPolygon(polygons.ToArray());
      // With a single shell, the whole polygon list is passed, including the shell itself, rather
      // than only the contained polygons.
      if (polygonList.Count == 1)
        return CadGeometryConverter.BuildPolygonWithHoles(polygonList[0], polygons);
      // With several shells, each one is given only the polygons it contains. A loop nested two
      // levels deep is therefore passed to its outermost shell as well as to any shell between
      // them.
      List<Polygon> polygonsWithHoles = new List<Polygon>();
      foreach (Polygon polygon1 in polygonList)
      {
        List<Polygon> containedPolygons = new List<Polygon>();
        foreach (Polygon polygon in polygons)
        {
          if (polygon1 != polygon && polygon1.Contains(polygon))
            containedPolygons.Add(polygon);
        }
        polygonsWithHoles.Add(CadGeometryConverter.BuildPolygonWithHoles(polygon1, containedPolygons));
      }
      return new MultiPolygon(polygonsWithHoles.ToArray());
    }

    /// <summary>
    /// Looks for one polygon that contains every other loop and uses it as the single shell. When
    /// no such polygon exists, all loops are returned side by side as a multipolygon with no holes.
    /// </summary>
    public static NetTopologySuite.Geometries.Geometry HatchToOuterGeometry(Entity entity, Database database)
    {
      List<Coordinate[]> coordinatesList = CadGeometryConverter.GetHatchLoopCoordinates(entity as Hatch, database);
      List<Polygon> polygons = new List<Polygon>();
      foreach (Coordinate[] coordinates in coordinatesList)
      {
        if (coordinates.Length > 3)
          polygons.Add(CadGeometryConverter.GeometryFactory.CreatePolygon(CadGeometryConverter.GeometryFactory.CreateLinearRing(coordinates)));
      }
      if (polygons.Count == 1)
        return polygons[0];
      Polygon polygon1 = null;
      foreach (Polygon polygon2 in polygons)
      {
        bool flag = true;
        foreach (Polygon polygon3 in polygons)
        {
          // The flag is cleared as soon as any other polygon falls outside the candidate. The
          // first candidate that contains all the others wins.
          if (polygon2 != polygon3 && !polygon2.Contains(polygon3))
            flag = false;
        }
        if (flag)
        {
          polygon1 = polygon2;
          break;
        }
      }
      if (polygon1 != null)
        return CadGeometryConverter.BuildPolygonWithHoles(polygon1, polygons);
      return new MultiPolygon(polygons.ToArray());
    }

    public static Coordinate DBPointToCoordinate(DBPoint point)
    {
      return new CoordinateZ(point.Position.X, point.Position.Y, point.Position.Z);
    }

    public static Coordinate BlockReferenceToCoordinate(BlockReference blockReference)
    {
      return new CoordinateZ(blockReference.Position.X, blockReference.Position.Y, blockReference.Position.Z);
    }

    /// <summary>
    /// The depth argument is not read in the body. Nested inserts are handled because each inner
    /// entity goes through ToGeometries again, which expands inner block references relative to
    /// their own definitions before the outer transform is applied.
    /// </summary>
    public static List<NetTopologySuite.Geometries.Geometry> BlockReferenceToGeometries(BlockReference blockReference, Database database, int depth = 7)
    {
      List<NetTopologySuite.Geometries.Geometry> geometries = new List<NetTopologySuite.Geometries.Geometry>();
      List<Entity> entityList = new List<Entity>();
      // The definition's entities are opened and converted inside this one read transaction, so
      // they stay valid throughout the conversion loop.
      using (Transaction transaction = database.TransactionManager.StartTransaction())
      {
        BlockTableRecord blockTableRecord = transaction.GetObject(blockReference.BlockTableRecord, OpenMode.ForRead) as BlockTableRecord;
        foreach (ObjectId entityId in blockTableRecord)
          entityList.Add(transaction.GetObject(entityId, OpenMode.ForRead) as Entity);
        foreach (Entity entity in entityList)
        {
          // copies, whose rings close on a point of their own, so that no point is moved twice
          List<NetTopologySuite.Geometries.Geometry> entityGeometries = entity.ToGeometries(null, false, null).ConvertAll(geometry => geometry?.Copy());
          foreach (NetTopologySuite.Geometries.Geometry geometry in entityGeometries)
          {
            if (geometry == null)
              continue;
            foreach (Coordinate coordinate in geometry.Coordinates)
            {
              // Each point is shifted from the block origin, scaled per axis and moved to the
              // insert position; Z is left unchanged. Example: origin (0,0), scale (2,2), position
              // (10,5) maps (1,1) to (12,7) before rotation.
              coordinate.X = blockReference.Position.X + (coordinate.X - blockTableRecord.Origin.X) * blockReference.ScaleFactors.X;
              coordinate.Y = blockReference.Position.Y + (coordinate.Y - blockTableRecord.Origin.Y) * blockReference.ScaleFactors.Y;
              // Rotation is applied about the insert position after scaling, using the negated
              // block rotation angle.
              Coordinate rotated = GeometryMath.TrigHelpers.RotatePoint(blockReference.Position, coordinate, -blockReference.Rotation);
              coordinate.X = rotated.X;
              coordinate.Y = rotated.Y;
            }
            // Coordinates were edited in place, so the geometry is told that it changed, which
            // clears its cached envelope.
            geometry.GeometryChanged();
          }
          geometries.AddRange(entityGeometries);
        }
      }
      return geometries;
    }

    public static Coordinate AttributeToCoordinate(AttributeReference attribute)
    {
      return new CoordinateZ(attribute.Position.X, attribute.Position.Y, attribute.Position.Z);
    }

    public static Coordinate DBTextToCoordinate(DBText text)
    {
      return new CoordinateZ(text.Position.X, text.Position.Y, text.Position.Z);
    }

    public static Coordinate MTextToCoordinate(MText text)
    {
      return new CoordinateZ(text.Location.X, text.Location.Y, text.Location.Z);
    }

    public static Coordinate[] XlineToCoordinates(Xline xline)
    {
      Point3d secondPoint = xline.SecondPoint;
      return new Coordinate[]
      {
        new CoordinateZ(xline.BasePoint.X, xline.BasePoint.Y, xline.BasePoint.Z),
        new CoordinateZ(secondPoint.X, secondPoint.Y, secondPoint.Z)
      };
    }

    public static Coordinate[] RayToCoordinates(Ray ray)
    {
      Point3d secondPoint = ray.SecondPoint;
      return new Coordinate[]
      {
        new CoordinateZ(ray.BasePoint.X, ray.BasePoint.Y, ray.BasePoint.Z),
        new CoordinateZ(secondPoint.X, secondPoint.Y, secondPoint.Z)
      };
    }

    /// <summary>
    /// Used for Line, so only the two ends are read.
    /// </summary>
    public static Coordinate[] CurveEndpointsToCoordinates(Curve curve)
    {
      return new Coordinate[]
      {
        new CoordinateZ(curve.StartPoint.X, curve.StartPoint.Y, curve.StartPoint.Z),
        new CoordinateZ(curve.EndPoint.X, curve.EndPoint.Y, curve.EndPoint.Z)
      };
    }

    /// <summary>
    /// The database is used only for Polyline2d and Polyline3d vertex reads; ToGeometry never
    /// passes one, and Polyline2dToCoordinates does.
    /// </summary>
    public static Coordinate[] CurveToCoordinates(Curve curve, double? simplifyTolerance = null, Database database = null)
    {
      // A tolerance is always chosen here, so SampleCurve always runs simplification when reached
      // through this method. The default is 0.0001 when both ends look geographic and 0.01
      // otherwise.
      if (!simplifyTolerance.HasValue)
        simplifyTolerance = CadGeometryConverter.GetDefaultTolerance(curve.StartPoint.ToCoordinate(), curve.EndPoint.ToCoordinate());
      int segmentCount = CadGeometryConverter.GetSegmentCount(curve);
      Coordinate[] coordinates = CadGeometryConverter.SampleCurve(curve, segmentCount, simplifyTolerance);
      // After sampling and simplification, the entity's own defining points are handed to
      // LineStringEx.InsertPoint with the sampled line, so that known points take part in the
      // result.
      if (curve is Spline)
      {
        Spline spline = curve as Spline;
        List<Coordinate> fitPoints = new List<Coordinate>();
        // The first and last fit points are skipped, because the sampled line already starts and
        // ends at the curve's ends.
        for (int i = 1; i < spline.NumFitPoints - 1; i++)
          fitPoints.Add(spline.GetFitPointAt(i).ToCoordinate());
        coordinates = LineStringEx.InsertPoint(CadGeometryConverter.GeometryFactory.CreateLineString(coordinates), fitPoints).Coordinates;
      }
      else if (curve is Polyline)
      {
        Polyline polyline = curve as Polyline;
        List<Coordinate> vertices = new List<Coordinate>();
        for (int i = 0; i < polyline.NumberOfVertices; i++)
          vertices.Add(polyline.GetPoint3dAt(i).ToCoordinate());
        coordinates = LineStringEx.InsertPoint(CadGeometryConverter.GeometryFactory.CreateLineString(coordinates), vertices).Coordinates;
      }
      else if (curve is Polyline2d)
      {
        if (database != null)
        {
          Polyline2d polyline2d = curve as Polyline2d;
          List<Coordinate> vertices = new List<Coordinate>();
          using (Transaction transaction = database.TransactionManager.StartTransaction())
          {
            foreach (object item in polyline2d)
            {
              // A polyline's vertex enumeration may yield vertex objects or ObjectIds, so both
              // forms are accepted; anything that is not a Vertex2d is skipped.
              Vertex2d vertex = item is Vertex2d ? item as Vertex2d : transaction.GetObject((ObjectId) item, OpenMode.ForRead) as Vertex2d;
              if (vertex != null)
                vertices.Add(vertex.Position.ToCoordinate());
            }
            coordinates = LineStringEx.InsertPoint(CadGeometryConverter.GeometryFactory.CreateLineString(coordinates), vertices).Coordinates;
          }
        }
      }
      else if (curve is Polyline3d && database != null)
      {
        Polyline3d polyline3d = curve as Polyline3d;
        List<Coordinate> vertices = new List<Coordinate>();
        using (Transaction transaction = database.TransactionManager.StartTransaction())
        {
          foreach (object item in polyline3d)
          {
            PolylineVertex3d vertex = item is PolylineVertex3d ? item as PolylineVertex3d : transaction.GetObject((ObjectId) item, OpenMode.ForRead) as PolylineVertex3d;
            if (vertex != null)
              vertices.Add(vertex.Position.ToCoordinate());
          }
          coordinates = LineStringEx.InsertPoint(CadGeometryConverter.GeometryFactory.CreateLineString(coordinates), vertices).Coordinates;
        }
      }
      return coordinates;
    }

    /// <summary>
    /// Chooses how many pieces SampleCurve divides a curve into: a fixed 120 for circles and
    /// ellipses, half a step per degree of sweep for arcs, and a length-based count for anything
    /// else.
    /// </summary>
    private static int GetSegmentCount(Curve curve)
    {
      if (curve is Circle || curve is Ellipse)
        return 120;
      if (curve is Arc)
      {
        Arc arc = curve as Arc;
        // A negative difference means the arc crosses zero degrees. Example: start 350°, end 10°
        // gives −340, which becomes 20 after adding 360, so 10 segments; a 90° arc gives 45.
        // Convert.ToInt32 rounds half to even.
        double sweep = GeometryMath.TrigHelpers.RadiansToDegrees(arc.EndAngle) - GeometryMath.TrigHelpers.RadiansToDegrees(arc.StartAngle);
        return Math.Max(2, Convert.ToInt32((sweep < 0.0 ? sweep + 360.0 : sweep) * 0.5));
      }
      // Curves up to 40 units long get 120 segments; longer ones get three per unit, truncated, so
      // a length of 100 gives 300.
      double unit = 1.0;
      double length = curve.GetDistanceAtParameter(curve.EndParam);
      if (length <= unit * 40.0)
        return 120;
      return (int) (length * 3.0);
    }

    /// <summary>
    /// The asPolygon argument is not read in the body.
    /// </summary>
    public static Coordinate[] PolylineToCoordinates(Polyline polyline, bool asPolygon = false, double? SimplifyTolerance = null)
    {
      // A polyline without bulges has only straight segments, so its vertices are enough and no
      // sampling is needed.
      if (!polyline.HasBulges)
      {
        List<Coordinate> coordinates = new List<Coordinate>();
        for (int i = 0; i < polyline.NumberOfVertices; i++)
        {
          Point3d point = polyline.GetPoint3dAt(i);
          coordinates.Add(new CoordinateZ(point.X, point.Y, point.Z));
        }
        // The ring is closed by reusing the first coordinate object rather than a copy, which is
        // why BlockReferenceToGeometries converts copies before moving points.
        if (polyline.Closed && !coordinates[0].Equals2D(coordinates[coordinates.Count - 1]))
          coordinates.Add(coordinates[0]);
        return coordinates.ToArray();
      }
      // With bulges, the polyline is walked segment by segment. Line segments add both their
      // endpoints, so each shared vertex appears twice in a row.
      bool hasOtherSegments = false;
      List<Coordinate> segmentCoordinates = new List<Coordinate>();
      for (int i = 0; i < polyline.NumberOfVertices; i++)
      {
        SegmentType segmentType = polyline.GetSegmentType(i);
        if (segmentType == SegmentType.Line)
        {
          LineSegment3d segment = polyline.GetLineSegmentAt(i);
          segmentCoordinates.Add(segment.StartPoint.ToCoordinate());
          segmentCoordinates.Add(segment.EndPoint.ToCoordinate());
        }
        else if (segmentType == SegmentType.Arc)
        {
          CircularArc3d arcSegment = polyline.GetArcSegmentAt(i);
          // A temporary Arc is built only to reuse the arc rule in GetSegmentCount; the samples
          // themselves come from the polyline's own arc segment.
          int sampleCount = CadGeometryConverter.GetSegmentCount(new Arc(arcSegment.Center, arcSegment.Radius, arcSegment.StartAngle, arcSegment.EndAngle));
          Curve3d arcCurve = polyline.GetArcSegmentAt(i);
          foreach (PointOnCurve3d samplePoint in arcCurve.GetSamplePoints(sampleCount))
            segmentCoordinates.Add(samplePoint.Point.ToCoordinate());
        }
        else
        {
          // Any segment type other than line or arc stops the walk, and the whole polyline is then
          // densified as a generic curve instead.
          hasOtherSegments = true;
          break;
        }
      }
      if (hasOtherSegments)
        return CadGeometryConverter.CurveToCoordinates(polyline, SimplifyTolerance);
      if (polyline.Closed && !segmentCoordinates[0].Equals2D(segmentCoordinates[segmentCoordinates.Count - 1]))
        segmentCoordinates.Add(segmentCoordinates[0]);
      return segmentCoordinates.ToArray();
    }

    /// <summary>
    /// Only simple 2D polylines are read vertex by vertex. Fit and spline types go through
    /// CurveToCoordinates with the database, so their vertices can be inserted after sampling.
    /// </summary>
    public static Coordinate[] Polyline2dToCoordinates(Polyline2d polyline, Database database, bool asPolygon = false, double? SimplifyTolerance = null)
    {
      if (polyline.PolyType != Poly2dType.SimplePoly)
        return CadGeometryConverter.CurveToCoordinates(polyline, SimplifyTolerance, database);
      // The vertices and bulges are copied into an in-memory lightweight polyline so that bulge
      // arcs are densified by PolylineToCoordinates. Vertex Z is dropped because Point2d is used,
      // and widths are fixed at 1.0.
      Polyline lightweightPolyline = new Polyline();
      lightweightPolyline.Closed = polyline.Closed;
      using (Transaction transaction = database.TransactionManager.StartTransaction())
      {
        int index = 0;
        // The index advances for every enumerated item, including those skipped as non-vertices.
        foreach (object item in polyline)
        {
          Vertex2d vertex = item is Vertex2d ? item as Vertex2d : transaction.GetObject((ObjectId) item, OpenMode.ForRead) as Vertex2d;
          if (vertex != null)
            lightweightPolyline.AddVertexAt(index, new Point2d(vertex.Position.X, vertex.Position.Y), vertex.Bulge, 1.0, 1.0);
          index++;
        }
        return CadGeometryConverter.PolylineToCoordinates(lightweightPolyline, false, null);
      }
    }

    public static Coordinate[] Polyline3dToCoordinates(Polyline3d polyline, Database database, bool asPolygon = false, double? SimplifyTolerance = null)
    {
      // Without a database the vertices cannot be opened here, so the polyline is sampled as a
      // curve instead; in that case CurveToCoordinates also skips vertex insertion.
      if (polyline.PolyType != Poly3dType.SimplePoly || database == null)
        return CadGeometryConverter.CurveToCoordinates(polyline, SimplifyTolerance, database);
      using (Transaction transaction = database.TransactionManager.StartTransaction())
      {
        List<Coordinate> coordinates = new List<Coordinate>();
        foreach (object item in polyline)
        {
          PolylineVertex3d vertex = item is PolylineVertex3d ? item as PolylineVertex3d : transaction.GetObject((ObjectId) item, OpenMode.ForRead) as PolylineVertex3d;
          if (vertex != null)
            coordinates.Add(new CoordinateZ(vertex.Position.X, vertex.Position.Y, vertex.Position.Z));
        }
        if (polyline.Closed && !coordinates[0].Equals2D(coordinates[coordinates.Count - 1]))
          coordinates.Add(coordinates[0]);
        return coordinates.ToArray();
      }
    }

    public static Coordinate[] MlineToCoordinates(Mline mline)
    {
      List<Coordinate> coordinates = new List<Coordinate>();
      for (int i = 0; i < mline.NumberOfVertices; i++)
      {
        Point3d vertex = mline.VertexAt(i);
        coordinates.Add(new CoordinateZ(vertex.X, vertex.Y, vertex.Z));
      }
      return coordinates.ToArray();
    }

    public static Coordinate[] LeaderToCoordinates(Leader leader)
    {
      List<Coordinate> coordinates = new List<Coordinate>();
      for (int i = 0; i < leader.NumVertices; i++)
      {
        Point3d vertex = leader.VertexAt(i);
        coordinates.Add(new CoordinateZ(vertex.X, vertex.Y, vertex.Z));
      }
      return coordinates.ToArray();
    }

    public static Coordinate[] SolidToCoordinates(Solid solid)
    {
      List<Coordinate> coordinates = new List<Coordinate>();
      for (short i = 0; i < 4; i++)
      {
        // Reads the solid's points in the order 0, 1, 3, 2 (for i = 2, 5 − 2 = 3), following the
        // order in which a solid stores its third and fourth points, so the ring follows the
        // outline. With the closing point this yields five coordinates.
        Point3d point = solid.GetPointAt(i < 2 ? i : (short) (5 - i));
        coordinates.Add(new CoordinateZ(point.X, point.Y, point.Z));
      }
      if (!coordinates[0].Equals2D(coordinates[coordinates.Count - 1]))
        coordinates.Add(coordinates[0]);
      return coordinates.ToArray();
    }

    public static Coordinate[] FaceToCoordinates(Face face)
    {
      List<Coordinate> coordinates = new List<Coordinate>();
      for (short i = 0; i < 4; i++)
      {
        Point3d vertex = face.GetVertexAt(i);
        coordinates.Add(new CoordinateZ(vertex.X, vertex.Y, vertex.Z));
      }
      if (!coordinates[0].Equals2D(coordinates[coordinates.Count - 1]))
        coordinates.Add(coordinates[0]);
      return coordinates.ToArray();
    }

    /// <summary>
    /// Every mesh vertex is put into one ring in enumeration order.
    /// </summary>
    public static Coordinate[] PolygonMeshToCoordinates(PolygonMesh mesh)
    {
      List<Coordinate> coordinates = new List<Coordinate>();
      foreach (ObjectId vertexId in mesh)
      {
        // ObjectId.GetObject uses the database's top transaction, so a transaction must already be
        // open when this runs.
        PolygonMeshVertex vertex = vertexId.GetObject(OpenMode.ForRead) as PolygonMeshVertex;
        coordinates.Add(new CoordinateZ(vertex.Position.X, vertex.Position.Y, vertex.Position.Z));
      }
      if (!coordinates[0].Equals2D(coordinates[coordinates.Count - 1]))
        coordinates.Add(coordinates[0]);
      return coordinates.ToArray();
    }

    /// <summary>
    /// Returns one coordinate array per usable loop. Loops with three or fewer coordinates are left
    /// out on the associative and edge paths, but not on the polyline-loop path. The tolerance
    /// argument is not read.
    /// </summary>
    public static List<Coordinate[]> GetHatchLoopCoordinates(Hatch hatch, Database database, double? SimplifyTolerance = null)
    {
      List<Coordinate[]> loops = new List<Coordinate[]>();
      bool useAssociatedObjects = false;
      // The hatch's associated boundary objects are used only if at least one loop actually has
      // any; otherwise the hatch's own stored loop geometry is read.
      if (hatch.Associative)
      {
        int associatedCount = 0;
        for (int i = 0; i < hatch.NumberOfLoops; i++)
          associatedCount += hatch.GetAssociatedObjectIdsAt(i).Count;
        if (associatedCount > 0)
          useAssociatedObjects = true;
      }
      if (useAssociatedObjects)
      {
        for (int i = 0; i < hatch.NumberOfLoops; i++)
        {
          List<Coordinate> loopCoordinates = new List<Coordinate>();
          foreach (ObjectId objectId in hatch.GetAssociatedObjectIdsAt(i))
          {
            // Each boundary object is opened in its own short transaction and converted there, and
            // the coordinates of all of a loop's objects are joined in id order.
            using (Transaction transaction = database.TransactionManager.StartTransaction())
            {
              NetTopologySuite.Geometries.Geometry geometry = (transaction.GetObject(objectId, OpenMode.ForRead) as Entity).ToGeometry(null, false, null);
              // Points and multipart results are ignored; only single line strings and polygons
              // contribute coordinates.
              if (geometry is LineString || geometry is Polygon)
                loopCoordinates.AddRange(geometry.Coordinates);
            }
          }
          if (loopCoordinates.Count > 3)
          {
            if (!loopCoordinates[0].Equals2D(loopCoordinates[loopCoordinates.Count - 1]))
              loopCoordinates.Add(loopCoordinates[0]);
            loops.Add(loopCoordinates.ToArray());
          }
        }
      }
      else
      {
        for (int i = 0; i < hatch.NumberOfLoops; i++)
        {
          HatchLoop loop = hatch.GetLoopAt(i);
          if (loop.IsPolyline)
          {
            if (loop.Polyline.Count > 0)
            {
              BulgeVertexCollection bulgeVertices = loop.Polyline;
              // A polyline loop is rebuilt as a closed in-memory polyline, so bulge arcs are
              // densified and the ring is closed by PolylineToCoordinates.
              Polyline loopPolyline = new Polyline(bulgeVertices.Count);
              loopPolyline.Closed = true;
              for (int j = 0; j < bulgeVertices.Count; j++)
              {
                BulgeVertex bulgeVertex = bulgeVertices[j];
                loopPolyline.AddVertexAt(j, bulgeVertex.Vertex, bulgeVertex.Bulge, 1.0, 1.0);
              }
              NetTopologySuite.Geometries.Geometry geometry = loopPolyline.ToGeometry(null, false, null);
              loops.Add(geometry.Coordinates);
            }
          }
          else
          {
            List<Coordinate> loopCoordinates = new List<Coordinate>();
            for (int j = 0; j < loop.Curves.Count; j++)
            {
              // Straight edges add both ends, so each shared corner is repeated. Any other edge
              // curve is sampled at 120 points regardless of its size.
              if (loop.Curves[j] is LineSegment2d)
              {
                LineSegment2d segment = loop.Curves[j] as LineSegment2d;
                loopCoordinates.Add(segment.StartPoint.ToCoordinate2D());
                loopCoordinates.Add(segment.EndPoint.ToCoordinate2D());
              }
              else
              {
                Point2d[] samplePoints = loop.Curves[j].GetSamplePoints(120);
                for (int k = 0; k < samplePoints.Length; k++)
                  loopCoordinates.Add(samplePoints[k].ToCoordinate2D());
              }
            }
            if (loopCoordinates.Count > 3)
            {
              if (!loopCoordinates[0].Equals2D(loopCoordinates[loopCoordinates.Count - 1]))
                loopCoordinates.Add(loopCoordinates[0]);
              loops.Add(loopCoordinates.ToArray());
            }
          }
        }
      }
      return loops;
    }

    /// <summary>
    /// Walks the curve by equal distance steps. Example: length 10 and 4 segments give step 2.5,
    /// points at 0, 2.5, 5, 7.5 and the end, which is 5 coordinates.
    /// </summary>
    private static Coordinate[] SampleCurve(Curve curve, int segmentCount, double? SimplifyTolerance = null)
    {
      List<Coordinate> coordinates = new List<Coordinate>();
      double length = curve.GetDistanceAtParameter(curve.EndParam);
      double step = length / segmentCount;
      coordinates.Add(new CoordinateZ(curve.StartPoint.X, curve.StartPoint.Y, curve.StartPoint.Z));
      // The loop stops before reaching the length, and the exact end point is added afterwards, so
      // accumulated rounding in the step cannot push a point past the end.
      for (double distance = step; distance < length; distance += step)
      {
        Point3d point = curve.GetPointAtDist(distance);
        coordinates.Add(new CoordinateZ(point.X, point.Y, point.Z));
      }
      coordinates.Add(new CoordinateZ(curve.EndPoint.X, curve.EndPoint.Y, curve.EndPoint.Z));
      // For a closed curve the start is appended after the end. When the end equals the start, as
      // on a circle, the ring therefore ends with that point twice.
      if (curve.Closed)
        coordinates.Add(new CoordinateZ(curve.StartPoint.X, curve.StartPoint.Y, curve.StartPoint.Z));
      Coordinate[] result = coordinates.ToArray();
      // Douglas–Peucker drops points that lie within the tolerance of the simplified line, while
      // keeping the first and last points.
      if (SimplifyTolerance.HasValue)
        result = DouglasPeuckerLineSimplifier.Simplify(result, SimplifyTolerance.Value);
      return result;
    }

    /// <summary>
    /// Accepts both the x=longitude, y=latitude order and the swapped order. For example, (120, 45)
    /// and (45, 120) pass, while (500000, 4000000) does not.
    /// </summary>
    private static bool IsGeographicCoordinate(Coordinate coordinate)
    {
      double x = coordinate.X;
      double y = coordinate.Y;
      return x >= -180.0 && x <= 180.0 && y >= -90.0 && y <= 90.0
        || x >= -90.0 && x <= 90.0 && y >= -180.0 && y <= 180.0;
    }

    /// <summary>
    /// Only the two end points are tested, so a curve whose ends fall in degree ranges but whose
    /// middle does not still gets the finer tolerance.
    /// </summary>
    private static double GetDefaultTolerance(Coordinate start, Coordinate end)
    {
      if (CadGeometryConverter.IsGeographicCoordinate(new Coordinate(start.X, start.Y)) && CadGeometryConverter.IsGeographicCoordinate(new Coordinate(end.X, end.Y)))
        return 0.0001;
      return 0.01;
    }
  }
}
