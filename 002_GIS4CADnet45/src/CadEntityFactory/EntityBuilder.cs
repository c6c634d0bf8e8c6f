/*
 * Builds AutoCAD drawing entities through static helpers. Each helper turns plain geometry
 * (points, radii, angles, text) into a line, circle, ellipse, polyline, text, hatch, region, solid
 * or dimension, hands it to CadUtilities.CadToolkit.AddToModelSpace, and returns the ObjectId it
 * gets back. The helpers share no state: the hatch, region-from-ids and boolean methods open their
 * own transaction on HostApplicationServices.WorkingDatabase, and each "Measured" dimension
 * variant reads the current dimension style and decimal settings from that database to compose its
 * own text. Many helpers catch every exception and report failure as ObjectId.Null, or as a
 * collection holding one Null id, while the others let exceptions reach the caller.
 */
using System;
using System.Runtime.CompilerServices;

using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;

using Acad = Autodesk.AutoCAD;

namespace CadEntityFactory
{
    class EntityBuilder
    {
        #region 插入标注（点线面）
        /// <summary>
        /// The attribute sits before a region directive, but directives are not declarations, so it
        /// binds to DrawLine, the next method declared; the same holds for each later NoInlining
        /// line in this class.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)] //不要内联此方法，测试使用
        #region 直线
        public static ObjectId DrawLine(Acad.Geometry.Point3d startPoint, Acad.Geometry.Point3d endPoint)
        {
            // The two points become the endpoints as given, Z included, so the segment can leave
            // the XY plane.
            Acad.DatabaseServices.Line line = new Acad.DatabaseServices.Line(startPoint, endPoint);
            return CadUtilities.CadToolkit.AddToModelSpace(line);
        }
        #endregion

        #region 圆
        public static ObjectId DrawCircle(Acad.Geometry.Point3d center, double radius)
        {
            // The normal is fixed to the world Z axis, so the circle always lies in a plane
            // parallel to XY at the centre's Z; the radius is passed through unchecked.
            Acad.DatabaseServices.Circle circle = new Acad.DatabaseServices.Circle(center, Vector3d.ZAxis, radius);
            return CadUtilities.CadToolkit.AddToModelSpace(circle);
        }
        #endregion

        #region 三点画圆
        public static ObjectId DrawCircleThroughThreePoints(Point2d first, Point2d second, Point2d third)
        {
            // Both vectors start at the first point, so comparing their angle tells whether the
            // three points lie on one line.
            Vector2d vec1 = first.GetVectorTo(second);
            Vector2d vec2 = first.GetVectorTo(third);

            // An angle of 0 or π between the vectors means the points are collinear and no circle
            // passes through them, e.g. (0,0),(1,0),(2,0) gives vectors (1,0) and (2,0) at angle 0
            // and the method returns ObjectId.Null without adding anything.
            if ((vec1.GetAngleTo(vec2) == 0) ||
                (vec1.GetAngleTo(vec2) == Math.PI))
            {
                return ObjectId.Null;
            }

            // CircularArc2d finds the unique circle through the three points, e.g.
            // (0,0),(2,0),(0,2) gives centre (1,1) and radius √2 ≈ 1.414.
            CircularArc2d arc = new CircularArc2d(first, second, third);

            // The 2D centre is lifted to Z = 0, so the circle is always drawn in the world XY
            // plane whatever the caller's elevation.
            Point3d center = new Point3d(arc.Center.X, arc.Center.Y, 0);
            double radius = arc.Radius;
            return CadUtilities.CadToolkit.AddToModelSpace(new Circle(center, Vector3d.ZAxis, radius));
        }
        #endregion

        #region 弧线
        public static ObjectId DrawArc(Point3d center, double radius, double startAngle, double endAngle)
        {
            // The start and end angles go straight to the Arc constructor, so they are in radians;
            // the arc's plane comes from that constructor's defaults, as no normal is passed.
            return CadUtilities.CadToolkit.AddToModelSpace(new Arc(center, radius, startAngle, endAngle));
        }
        #endregion

        #region 椭圆
        public static ObjectId DrawEllipse(Point3d center, Vector3d majorAxis, double radiusRatio)
        {
            // The major axis vector carries both direction and semi-major length, and radiusRatio
            // is minor over major, e.g. majorAxis (10,0,0) with ratio 0.5 gives a minor radius of
            // 5; parameters 0 to 2π make the ellipse closed.
            return CadUtilities.CadToolkit.AddToModelSpace(new Ellipse(center, Vector3d.ZAxis, majorAxis, radiusRatio, 0, 2 * Math.PI));
        }
        #endregion
        
        #region 样条线
        public static ObjectId DrawSpline(Point3dCollection points)
        {
            // The constructor's integer argument is fixed at 4 and its tolerance at 0.0, so
            // callers cannot change either.
            return CadUtilities.CadToolkit.AddToModelSpace(new Spline(points, 4, 0.0));
        }
        #endregion

        #region 生成二维多义线
        public static ObjectId DrawPolyline(Point2dCollection points, double width)
        {
            try
            {
                // Vertices are added in collection order, each at the next index, so the polyline
                // runs from points[0] to the last point.
                int num = points.Count;
                Polyline poly = new Polyline();
                for (int i = 0; i < num; i++)
                {
                    // Each vertex gets bulge 0, which makes every segment straight, and the same
                    // start and end width, so the polyline has one uniform width.
                    poly.AddVertexAt(i, points[i], 0, width, width);
                }
                return CadUtilities.CadToolkit.AddToModelSpace(poly);
            }
            catch
            {
                // Any exception while building or adding the polyline is swallowed and reported
                // only as ObjectId.Null.
                return ObjectId.Null;
            }
        }
        #endregion

        #region 生成三维多义线
        public static ObjectId DrawPolyline3d(Point3dCollection points)
        {
            try
            {
                // SimplePoly with closed set to false gives an open 3D polyline through the points
                // in collection order; any failure returns ObjectId.Null.
                return CadUtilities.CadToolkit.AddToModelSpace(new Polyline3d(Poly3dType.SimplePoly, points, false));
            }
            catch
            {
                return ObjectId.Null;
            }
        }
        #endregion

        #region 文本标注（输入文字）
        public static ObjectId DrawText(Point3d position, string content, double height, double oblique, double rotation)
        {
            try
            {
                // Oblique and Rotation are AutoCAD angle properties in radians; no text style is
                // set here, unlike DrawTextWithStyle.
                DBText text = new DBText
                {
                    Position = position,
                    TextString = content,
                    Height = height,
                    Oblique = oblique,
                    Rotation = rotation
                };
                return CadUtilities.CadToolkit.AddToModelSpace(text);
            }
            catch
            {
                return ObjectId.Null;
            }
        }
        #endregion

        #region 文本标注（线选文字）
        public static ObjectId DrawTextWithStyle(Point3d position, string content, ObjectId textStyleId, 
            double height, double oblique, double rotation)
        {
            try
            {
                // Identical to DrawText except that TextStyleId is also applied, so the text takes
                // the caller's style.
                var text = new DBText
                {
                    Position = position,
                    TextString = content,
                    Height = height,
                    Oblique=oblique,
                    Rotation = rotation,
                    TextStyleId = textStyleId
                };
                return CadUtilities.CadToolkit.AddToModelSpace(text);
            }
            catch
            {
                return ObjectId.Null;
            }
        }
        #endregion

        #region 多行文本标注（输入文字）
        public static ObjectId DrawMText(Point3d location, string contents, double textHeight, double width)
        {
            try
            {
                // Width is the width of the text box used for wrapping; no attachment point or
                // style is set here, unlike DrawMTextWithAttachment.
                MText mtext = new MText()
                {
                    Location = location,
                    Contents = contents,
                    TextHeight = textHeight,
                    Width = width
                };
                return CadUtilities.CadToolkit.AddToModelSpace(mtext);
            }
            catch
            {
                return ObjectId.Null;
            }
        }
        #endregion

        #region 多行文本标注（线选文字）
        public static ObjectId DrawMTextWithAttachment(Point3d location, string contents, ObjectId textStyleId, 
            AttachmentPoint attachment, double textHeight, double width)
        {
            try
            {
                // Attachment chooses which point of the text box is placed at Location, e.g. a
                // middle-centre attachment centres the text box on that point.
                MText mtext = new MText()
                {
                    Location = location,
                    Contents = contents,
                    Attachment = attachment,
                    TextHeight = textHeight,
                    Width = width,
                    TextStyleId = textStyleId
                };
                return CadUtilities.CadToolkit.AddToModelSpace(mtext);
            }
            catch
            {
                return ObjectId.Null;
            }
        }
        #endregion

        #region 生成填充
        public static ObjectId CreateHatch(ObjectIdCollection[] loops, HatchPatternType patternType, string patternName, double patternAngle, double patternScale)
        {
            try
            {
                // The hatch is appended to model space directly in this method's own transaction
                // rather than through AddToModelSpace.
                Hatch hatch = new Hatch();
                hatch.HatchObjectType = HatchObjectType.HatchObject;
                Database db = HostApplicationServices.WorkingDatabase;

                using (Transaction trans = db.TransactionManager.StartTransaction())
                {
                    BlockTable bt = (BlockTable)trans.GetObject(db.BlockTableId, OpenMode.ForRead);
                    // The hatch is appended and registered with the transaction before its
                    // pattern, associativity and loops are set, so all of those are applied to a
                    // database-resident object.
                    ObjectId id = ((BlockTableRecord)trans.GetObject(bt[BlockTableRecord.ModelSpace],
                        OpenMode.ForWrite)).AppendEntity(hatch);
                    trans.AddNewlyCreatedDBObject(hatch, true);
                    hatch.PatternAngle = patternAngle;
                    hatch.PatternScale = patternScale;
                    // Angle and scale are assigned before SetHatchPattern, so the pattern is
                    // generated with those values.
                    hatch.SetHatchPattern(patternType, patternName);
                    hatch.Associative = true;

                    // Each ObjectIdCollection in loops becomes one boundary loop at the matching
                    // index; the curves it names must already be in the database.
                    for (int i = 0; i < loops.Length; i++)
                    {
                        hatch.InsertLoopAt(i, HatchLoopTypes.Default, loops[i]);
                    }
                    // Commit makes the hatch permanent; if any step throws, the catch returns
                    // ObjectId.Null and disposing the uncommitted transaction discards the
                    // half-built hatch.
                    trans.Commit();
                    return id;
                }
            }
            catch
            {
                return ObjectId.Null;
            }
        }
        #endregion
        #endregion

        #region 插入实体（体、面域）
        [MethodImpl(MethodImplOptions.NoInlining)] //不要内联此方法，测试使用

        #region 生成区域
        public static ObjectIdCollection CreateRegionsFromCurves(DBObjectCollection curves)
        {
            try
            {
                // CreateFromCurves builds new, not yet database-resident regions from the given
                // curves; each one is then added on its own.
                DBObjectCollection regions = Region.CreateFromCurves(curves);
                ObjectIdCollection result = new ObjectIdCollection();
                for (int i = 0; i < regions.Count; i++)
                {
                    // Regions are added one by one, so if one addition throws, those already added
                    // stay in the drawing while the caller still gets the failure collection.
                    ObjectId id = CadUtilities.CadToolkit.AddToModelSpace((Entity)regions[i]);
                    result.Add(id);
                }

                return result;
            }
            catch
            {
                // On failure the result is not empty but holds a single ObjectId.Null, so callers
                // must test the first element rather than the count.
                ObjectId nullId = ObjectId.Null;
                ObjectIdCollection result = new ObjectIdCollection();
                result.Add(nullId);
                return result;
            }
        }

        public static ObjectIdCollection CreateRegionsFromObjectIds(ObjectIdCollection curveIds)
        {
            try
            {
                Database db = HostApplicationServices.WorkingDatabase;
                Entity ent;

                DBObjectCollection curves = new DBObjectCollection();
                DBObjectCollection regions;
                using (Transaction trans = db.TransactionManager.StartTransaction())
                {
                    for (int i = 0; i < curveIds.Count; i++)
                    {
                        // Each curve is opened inside this transaction only so it can be
                        // collected; the curves themselves are not changed.
                        ent = (Entity)trans.GetObject(curveIds[i], OpenMode.ForWrite);
                        curves.Add(ent);
                    }
                    // Regions are created while the curves are still open, because the transaction
                    // ends at the close of this block.
                    regions = Region.CreateFromCurves(curves);
                }

                // The transaction was never committed, so its end simply closes the curves; the
                // new regions are added afterwards outside it.
                ObjectIdCollection result = new ObjectIdCollection();
                for (int i = 0; i < regions.Count; i++)
                {
                    ObjectId id = CadUtilities.CadToolkit.AddToModelSpace((Entity)regions[i]);
                    result.Add(id);
                }

                return result;
            }
            catch
            {
                // As in CreateRegionsFromCurves, failure yields a one-element collection holding
                // ObjectId.Null.
                ObjectId nullId = ObjectId.Null;
                ObjectIdCollection result = new ObjectIdCollection();
                result.Add(nullId);
                return result;
            }
        }
        #endregion

        #region 生成长方体
        public static ObjectId CreateSolidBox(Point3d position, double length, double width, double height)
        {
            // The primitive is built about the world origin; the displacement by the vector from
            // the origin to position then moves it to the requested place.
            Solid3d solid = new Solid3d();
            solid.CreateBox(length, width, height);

            Matrix3d mat = Matrix3d.Displacement(position - Point3d.Origin);
            solid.TransformBy(mat);
            return CadUtilities.CadToolkit.AddToModelSpace(solid);
        }
        #endregion

        #region 生成圆柱体
        public static ObjectId CreateSolidCylinder(Point3d position, double radius, double height)
        {
            Solid3d solid = new Solid3d();
            // A frustum whose top radius equals the base radius is a cylinder, e.g. radius 2 and
            // height 10 gives a straight cylinder of diameter 4.
            solid.CreateFrustum(height, radius, radius, radius);

            Matrix3d mat = Matrix3d.Displacement(position - Point3d.Origin);
            solid.TransformBy(mat);
            return CadUtilities.CadToolkit.AddToModelSpace(solid);
        }
        #endregion

        #region 生成圆锥体
        public static ObjectId CreateSolidCone(Point3d position, double radius, double height)
        {
            Solid3d solid = new Solid3d();
            // A frustum with top radius 0 is a cone, so this shares the cylinder's code path
            // except for the last argument.
            solid.CreateFrustum(height, radius, radius, 0);

            Matrix3d mat = Matrix3d.Displacement(position - Point3d.Origin);
            solid.TransformBy(mat);
            return CadUtilities.CadToolkit.AddToModelSpace(solid);
        }
        #endregion

        #region 生成球体
        public static ObjectId CreateSolidSphere(Point3d position, double radius)
        {
            Solid3d solid = new Solid3d();
            // Only the radius is given; the displacement below puts the sphere's centre at
            // position.
            solid.CreateSphere(radius);

            Matrix3d mat = Matrix3d.Displacement(position - Point3d.Origin);
            solid.TransformBy(mat);
            return CadUtilities.CadToolkit.AddToModelSpace(solid);
        }
        #endregion

        #region 生成圆环体
        public static ObjectId CreateSolidTorus(Point3d position, double majorRadius, double minorRadius)
        {
            Solid3d solid = new Solid3d();
            // majorRadius is the ring's radius and minorRadius the tube's, and both go to
            // CreateTorus unchecked.
            solid.CreateTorus(majorRadius, minorRadius);

            Matrix3d mat = Matrix3d.Displacement(position - Point3d.Origin);
            solid.TransformBy(mat);
            return CadUtilities.CadToolkit.AddToModelSpace(solid);
        }
        #endregion

        #region 生成楔体
        public static ObjectId CreateSolidWedge(Point3d position, double length, double width, double height)
        {
            Solid3d solid = new Solid3d();
            // Built like the box: created at the origin, then displaced so its reference point
            // lands at position.
            solid.CreateWedge(length, width, height);

            Matrix3d mat = Matrix3d.Displacement(position - Point3d.Origin);
            solid.TransformBy(mat);
            return CadUtilities.CadToolkit.AddToModelSpace(solid);
        }
        #endregion
        #endregion

        #region 实体创建（拉伸、放样、旋转）
        [MethodImpl(MethodImplOptions.NoInlining)] //不要内联此方法，测试使用

        #region 拉伸创建实体（拉伸生成体）
        public static ObjectId ExtrudeRegion(Region region, double height, double taperAngle)
        {
            try
            {
                Solid3d solid = new Solid3d();
                // Extrude sweeps the region by the height, narrowing or widening it by the taper
                // angle; the source region is not added or erased here, only the new solid is
                // added.
                solid.Extrude(region, height, taperAngle);
                return CadUtilities.CadToolkit.AddToModelSpace(solid);
            }
            catch
            {
                return ObjectId.Null;
            }
        }
        #endregion

        #region 路径创建实体（沿路径拉伸生成体）
        public static ObjectId ExtrudeRegionAlongPath(Region region, Curve path, double taperAngle)
        {
            try
            {
                Solid3d solid = new Solid3d();
                // The region is swept along the path curve; as with ExtrudeRegion, neither region
                // nor path is added, and any failure returns ObjectId.Null.
                solid.ExtrudeAlongPath(region, path, taperAngle);
                return CadUtilities.CadToolkit.AddToModelSpace(solid);
            }
            catch
            {
                return ObjectId.Null;
            }
        }
        #endregion

        #region 旋转创建实体
        public static ObjectId RevolveRegion(Region region, Point3d axisStart, Point3d axisEnd, double angle)
        {
            try
            {
                Solid3d solid = new Solid3d();
                // The axis is given as a base point and the direction vector axisEnd − axisStart,
                // e.g. (0,0,0) to (0,0,5) revolves about world Z; angle is in radians, so 2π makes
                // a full turn.
                solid.Revolve(region, axisStart, axisEnd - axisStart, angle);
                return CadUtilities.CadToolkit.AddToModelSpace(solid);
            }
            catch
            {
                return ObjectId.Null;
            }
        }
        #endregion
        #endregion

        #region 布尔操作
        [MethodImpl(MethodImplOptions.NoInlining)] //不要内联此方法，测试使用

        #region 生成区域/体
        public static void PerformBooleanOperation(BooleanOperationType operation, ObjectId targetId, ObjectId toolId)
        {
            using (Transaction trans = HostApplicationServices.WorkingDatabase.TransactionManager.StartTransaction())
            {
                try
                {
                    // Both entities are opened for write because the target is reshaped and the
                    // tool is erased.
                    Entity ent1 = (Entity)trans.GetObject(targetId, OpenMode.ForWrite);
                    Entity ent2 = (Entity)trans.GetObject(toolId, OpenMode.ForWrite);

                    // The operation runs only when both ids are solids or both are regions; any
                    // other mix falls through both checks and changes nothing.
                    if (ent1 is Solid3d && ent2 is Solid3d)
                    {
                        Solid3d solid1 = (Solid3d)ent1;
                        Solid3d solid2 = (Solid3d)ent2;

                        // The target keeps the result of union, intersection or subtraction, and
                        // the tool entity is erased from the drawing afterwards.
                        solid1.BooleanOperation(operation, solid2);
                        ent2.Erase();
                    }

                    if (ent1 is Region && ent2 is Region)
                    {
                        Region region1 = (Region)ent1;
                        Region region2 = (Region)ent2;

                        region1.BooleanOperation(operation, region2);
                        ent2.Erase();
                    }
                }
                catch
                {
                }
                
                // Commit runs whether or not an exception was caught above, so any change
                // completed before an exception is kept.
                trans.Commit();
            } 
        }
        #endregion
        #endregion

        #region 插入标注（点线面等几何图形）
        [MethodImpl(MethodImplOptions.NoInlining)] //不要内联此方法，测试使用
        #region 线一点画圆弧标注（旋转标注）
        public static ObjectId DrawRotatedDimensionMeasured(double rotation, Point3d line1Point, Point3d line2Point, Point3d dimLinePoint)
        {
            // The dimension uses the database's current dimension style, and its text is computed
            // here rather than by the dimension itself.
            Database db = HostApplicationServices.WorkingDatabase;
            ObjectId id = db.Dimstyle;
            Point2d p1 = new Point2d(line1Point.X, line1Point.Y);
            Point2d p2 = new Point2d(line2Point.X, line2Point.Y);
            Vector2d vec = p2 - p1;
            // The text is the point-to-point vector's projection onto the rotation direction, e.g.
            // points (0,0) and (3,4) with rotation 0 give 5·cos(0.927) = 3, and rotation π/2 gives
            // 4; only X and Y are used, and the value is rounded to Dimdec decimals.
            string text = Math.Round(Math.Abs((vec.Length) * Math.Cos(vec.Angle - rotation)),
                db.Dimdec).ToString();
            return CadUtilities.CadToolkit.AddToModelSpace(new RotatedDimension(rotation, line1Point, line2Point, dimLinePoint, text, id));
        }

        public static ObjectId DrawRotatedDimension(double rotation, Point3d line1Point, Point3d line2Point, Point3d dimLinePoint, string dimText, ObjectId dimStyleId)
        {
            // Caller-supplied text and style are passed through with no computation.
            return CadUtilities.CadToolkit.AddToModelSpace(new RotatedDimension(rotation, line1Point, line2Point, dimLinePoint, dimText, dimStyleId));
        }
        #endregion

        #region 点-点画圆弧标注（对齐标注）
        public static ObjectId DrawAlignedDimensionMeasured(Point3d line1Point, Point3d line2Point, Point3d dimLinePoint)
        {
            Database db = HostApplicationServices.WorkingDatabase;
            ObjectId id = db.Dimstyle;
            // The text is the full 3D distance between the two points, e.g. (0,0,0) to (3,4,0)
            // gives 5, rounded to the database's Dimdec.
            string text = Math.Round(line1Point.DistanceTo(line2Point), db.Dimdec).ToString();
            return CadUtilities.CadToolkit.AddToModelSpace(new AlignedDimension(line1Point, line2Point, dimLinePoint, text, id));
        }

        public static ObjectId DrawAlignedDimension(Point3d line1Point, Point3d line2Point, Point3d dimLinePoint, string dimText, ObjectId dimStyleId)
        {
            return CadUtilities.CadToolkit.AddToModelSpace(new AlignedDimension(line1Point, line2Point, dimLinePoint, dimText, dimStyleId));
        }
        #endregion

        #region 弧线半径标注
        public static ObjectId DrawRadialDimensionMeasured(Point3d center, Point3d chordPoint, double leaderLength)
        {
            Database db = HostApplicationServices.WorkingDatabase;
            ObjectId id = db.Dimstyle;
            // The text is a prefix string fetched from StringResources followed by the
            // centre-to-chord distance, i.e. the radius, rounded to Dimdec.
            string text = StringResources.StringResources.GetString(15002) + 
                Math.Round(center.DistanceTo(chordPoint), db.Dimdec).ToString();
            return CadUtilities.CadToolkit.AddToModelSpace(new RadialDimension(center, chordPoint, leaderLength, text, id));
        }

        public static ObjectId DrawRadialDimension(Point3d center, Point3d chordPoint, double leaderLength, string dimText, ObjectId dimStyleId)
        {
            return CadUtilities.CadToolkit.AddToModelSpace(new RadialDimension(center, chordPoint, leaderLength, dimText, dimStyleId));
        }
        #endregion

        #region 弧线直径标注
        public static ObjectId DrawDiametricDimensionMeasured(Point3d chordPoint, Point3d farChordPoint, double leaderLength)
        {
            Database db = HostApplicationServices.WorkingDatabase;
            ObjectId id = db.Dimstyle;
            // The distance between the two chord points is the diameter, placed after a resource
            // prefix and rounded to Dimdec.
            string text = StringResources.StringResources.GetString(15008) + 
                Math.Round(chordPoint.DistanceTo(farChordPoint), db.Dimdec).ToString();
            return CadUtilities.CadToolkit.AddToModelSpace(new DiametricDimension(chordPoint, farChordPoint, leaderLength, text, id));
        }

        public static ObjectId DrawDiametricDimension(Point3d chordPoint, Point3d farChordPoint, double leaderLength, string dimText, ObjectId dimStyleId)
        {
            return CadUtilities.CadToolkit.AddToModelSpace(new DiametricDimension(chordPoint, farChordPoint, leaderLength, dimText, dimStyleId));
        }
        #endregion

        #region 两线角度标注
        public static ObjectId DrawLineAngularDimensionMeasured(Point3d line1Start, Point3d line1End, Point3d line2Start, Point3d line2End, Point3d arcPoint)
        {
            Database db = HostApplicationServices.WorkingDatabase;
            ObjectId id = db.Dimstyle;
            // The vectors follow each line from start to end, so reversing one line changes the
            // measured angle from θ to 180° − θ.
            Vector3d v1 = line1End - line1Start;
            Vector3d v2 = line2End - line2Start;
            // The angle between the vectors lies between 0 and π and is turned into degrees, e.g.
            // (1,0,0) and (0,1,0) give 90; it is rounded with Dimadec, the angular precision, and
            // a resource suffix string is appended.
            string text = Math.Round((v1.GetAngleTo(v2)) * 180 / Math.PI, db.Dimadec)
                .ToString() + StringResources.StringResources.GetString(15018);
            return CadUtilities.CadToolkit.AddToModelSpace(
                new LineAngularDimension2(line1Start, line1End, line2Start, line2End, arcPoint, text, id));
        }

        public static ObjectId DrawLineAngularDimension(Point3d line1Start, Point3d line1End, Point3d line2Start, Point3d line2End, Point3d arcPoint, 
            string dimText, ObjectId dimStyleId)
        {
            return CadUtilities.CadToolkit.AddToModelSpace(
                new LineAngularDimension2(line1Start, line1End, line2Start, line2End, arcPoint, dimText, dimStyleId));
        }
        #endregion

        #region 三点角度标注
        public static ObjectId DrawPoint3AngularDimensionMeasured(Point3d center, Point3d line1Point, Point3d line2Point, Point3d arcPoint)
        {
            Database db = HostApplicationServices.WorkingDatabase;
            ObjectId id = db.Dimstyle;
            // Both vectors start at the vertex point, so the text is the angle at the centre in
            // degrees, rounded to Dimadec, with a resource suffix.
            Vector3d v1 = line1Point - center;
            Vector3d v2 = line2Point - center;
            string text = Math.Round((v1.GetAngleTo(v2)) * 180 / Math.PI, db.Dimadec)
                .ToString() + StringResources.StringResources.GetString(15028);
            return CadUtilities.CadToolkit.AddToModelSpace(
                new Point3AngularDimension(center, line1Point, line2Point, arcPoint, text, id));
        }

        public static ObjectId DrawPoint3AngularDimension(Point3d center, Point3d line1Point, Point3d line2Point, Point3d arcPoint, string dimText,
            ObjectId dimStyleId)
        {
            return CadUtilities.CadToolkit.AddToModelSpace(
                new Point3AngularDimension(center, line1Point, line2Point, arcPoint, dimText, dimStyleId));
        }
        #endregion

        #region 弧线角度标注
        public static ObjectId DrawArcDimensionMeasured(Point3d center, Point3d line1Point, Point3d line2Point, Point3d arcPoint)
        {
            Database db = HostApplicationServices.WorkingDatabase;
            ObjectId id = db.Dimstyle;
            // The arc's radius is taken from line1Point only, and its length is angle × radius,
            // e.g. radius 10 and 90° give 15.70796…, which Dimdec 2 rounds to 15.71.
            Vector3d v1 = center.GetVectorTo(line1Point);
            Vector3d v2 = center.GetVectorTo(line2Point);
            double angle = v1.GetAngleTo(v2);
            double distance = center.DistanceTo(line1Point);
            string text = Math.Round(angle * distance, db.Dimdec).ToString();
            return CadUtilities.CadToolkit.AddToModelSpace(new ArcDimension(center, line1Point, line2Point, arcPoint, text, id));
        }

        public static ObjectId DrawArcDimension(Point3d center, Point3d line1Point, Point3d line2Point, Point3d arcPoint, string dimText, ObjectId dimStyleId)
        {
            return CadUtilities.CadToolkit.AddToModelSpace(new ArcDimension(center, line1Point, line2Point, arcPoint, dimText, dimStyleId));
        }
        #endregion

        #region X/Y基准标注
        public static ObjectId DrawOrdinateDimensionMeasured(bool useXAxis, Point3d definingPoint, Point3d leaderEndPoint)
        {
            Database db = HostApplicationServices.WorkingDatabase;
            ObjectId id = db.Dimstyle;
            string text;
            // The text is the defining point's world X or Y coordinate, matching the axis flag
            // passed to the dimension, rounded to Dimdec.
            if(useXAxis)
            {
                text = Math.Round(definingPoint.X, db.Dimdec).ToString();
            }
            else
            {
                text = Math.Round(definingPoint.Y, db.Dimdec).ToString();
            }
            return CadUtilities.CadToolkit.AddToModelSpace(new OrdinateDimension(useXAxis, definingPoint, leaderEndPoint, text, id));
        }

        public static ObjectId DrawOrdinateDimension(bool useXAxis, Point3d definingPoint, Point3d leaderEndPoint, string dimText, ObjectId dimStyleId)
        {
            return CadUtilities.CadToolkit.AddToModelSpace(new OrdinateDimension(useXAxis, definingPoint, leaderEndPoint, dimText, dimStyleId));
        }

        public static ObjectIdCollection DrawOrdinateDimensionPair(Point3d definingPoint, Point3d xLeaderEndPoint, Point3d yLeaderEndPoint)
        {
            Database db = HostApplicationServices.WorkingDatabase;
            ObjectId id = db.Dimstyle;
            string xText = Math.Round(definingPoint.X, db.Dimdec).ToString();
            string yText = Math.Round(definingPoint.Y, db.Dimdec).ToString();
            // Both dimensions share the same defining point and style; true marks the X-coordinate
            // dimension and false the Y one.
            OrdinateDimension Xdim = new OrdinateDimension(true, definingPoint, xLeaderEndPoint, xText, id);
            OrdinateDimension Ydim = new OrdinateDimension(false, definingPoint, yLeaderEndPoint, yText, id);

            ObjectId lXId;

            //将标注添加到图形中
            lXId=CadUtilities.CadToolkit.AddToModelSpace(Xdim);
            ObjectId lYId =CadUtilities.CadToolkit.AddToModelSpace(Ydim);
            // The returned collection always holds the X dimension's id at index 0 and the Y
            // dimension's id at index 1.
            ObjectIdCollection dimId = new ObjectIdCollection();
            dimId.Add(lXId);
            dimId.Add(lYId);
            return dimId;
        }

        public static ObjectIdCollection DrawOrdinateDimensionPairWithText(Point3d definingPoint, Point3d xLeaderEndPoint, Point3d yLeaderEndPoint, 
            string xText, string yText, ObjectId dimStyleId)
        {
            try
            {
                // The caller supplies both texts and the style; nothing is measured.
                OrdinateDimension Xdim = new OrdinateDimension(true, definingPoint, xLeaderEndPoint, xText, dimStyleId);
                OrdinateDimension Ydim = new OrdinateDimension(false, definingPoint, yLeaderEndPoint, yText, dimStyleId);

                ObjectId lXId = CadUtilities.CadToolkit.AddToModelSpace(Xdim);
                ObjectId lYId = CadUtilities.CadToolkit.AddToModelSpace(Ydim);
                ObjectIdCollection dimId = new ObjectIdCollection();
                dimId.Add(lXId);
                dimId.Add(lYId);
                return dimId;
            }
            catch
            {
                // On failure a one-element collection holding ObjectId.Null replaces the X/Y pair,
                // so callers can tell it apart by its count of one.
                ObjectId nullId = ObjectId.Null;
                ObjectIdCollection result = new ObjectIdCollection();
                result.Add(nullId);
                return result;
            }
        }
        #endregion

        #region 直线多段线标注
        public static ObjectId CreateLeader(Point3dCollection vertices, bool isSplined)
        {
            Leader leader = new Leader();
            // IsSplined is set before any vertex is added, so it applies to the whole leader.
            leader.IsSplined = isSplined;
            // Vertices follow collection order; each is appended and then set at the same index to
            // the same point.
            for (int i=0; i<vertices.Count; i++)
            {
                leader.AppendVertex(vertices[i]);
                leader.SetVertexAt(i, vertices[i]);
            }
            ObjectId id = CadUtilities.CadToolkit.AddToModelSpace(leader);
            return id;
        }
        #endregion

        #region 形位公差标注
        public static ObjectId CreateFeatureControlFrame(string text,Point3d location, Vector3d normal, Vector3d direction)
        {
            // Text, position, normal and direction go straight to the FeatureControlFrame
            // constructor, and the id returned by AddToModelSpace is passed back unchanged.
            ObjectId id = CadUtilities.CadToolkit.AddToModelSpace(
                new FeatureControlFrame(text, location, normal, direction));
            return id;
        }
        #endregion

        #region 角度转弧度
        public static double DegreesToRadians(double degrees)
        {
            // Multiplies by π/180, e.g. 180 gives π and 90 gives about 1.5708; the result suits
            // the radian angles taken by the other helpers.
            return degrees * Math.PI / 180;
        }
        #endregion

        #region AutoCAD坐标转换
        [MethodImpl(MethodImplOptions.NoInlining)] //不要内联此方法，测试使用
        public static Point3d PolarOffsetPoint(Point3d basePoint, double angle, double distance)
        {
            // Moves the point by distance along a direction measured in radians from the X axis in
            // the XY plane, keeping Z, e.g. (1,1,5) with angle π/2 and distance 2 gives about
            // (1,3,5).
            double[] xyzValue = { basePoint[0] + distance * Math.Cos(angle), basePoint[1] + distance * Math.Sin(angle), basePoint[2] };
            return new Point3d(xyzValue[0], xyzValue[1], xyzValue[2]);
        }
        #endregion

        #endregion

    }
}
