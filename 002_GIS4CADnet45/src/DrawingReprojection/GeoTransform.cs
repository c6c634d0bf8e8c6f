/*
 * Reprojects AutoCAD drawing entities from one coordinate system to another, moving each point
 * through a CoordTrans and resizing lengths such as radii, text heights and block scales by one
 * uniform factor. The constructor measures that factor once: it zooms to the drawing extents,
 * transforms the view corners and compares the widths. ReprojectEntity is the single public entry
 * point and picks a per-type routine. Every routine funnels its points through the private
 * TransCoord overloads. Those overloads can first lift a point out of block-local coordinates with
 * TransPoint when an insertion position and scale are supplied.
 */
using System;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using GISSaaS.Coord;
using Autodesk.AutoCAD.Runtime;
using CadTools;

namespace DrawingReprojection
{
    /// <summary>
    /// Holds one CoordTrans and the two length factors derived from it; all Transform routines read
    /// these fields and never change them after construction.
    /// </summary>
    class EntityReprojector
    {
        /// <summary>
        /// Performs the actual point conversion in both TransCoord overloads and in ComputeScale;
        /// its IsProjToGeo and IsGeoToProj flags decide which factor the routines apply.
        /// </summary>
        private CoordTrans trans;
        /// <summary>
        /// Factor applied to lengths when IsProjToGeo is set; keeps this initial value unless the
        /// constructor recomputes it.
        /// </summary>
        private double p2g_scale = 0.00001;
        /// <summary>
        /// Factor applied to lengths when IsGeoToProj is set; it is the reciprocal of the initial
        /// p2g_scale and likewise stays unchanged unless recomputed.
        /// </summary>
        private double g2p_scale = 100000;

        /// <summary>
        /// Only the factor for the active direction is measured; the other keeps its field
        /// initializer. If neither flag is set, no measurement runs and the length-scaling branches
        /// in the routines do nothing.
        /// </summary>
        public EntityReprojector(CoordTrans trans)
        {
            this.trans = trans;
            if (trans.IsProjToGeo)
            {
                this.p2g_scale = ComputeScale(trans);
            }
            else if (trans.IsGeoToProj)
            {
                this.g2p_scale = ComputeScale(trans);
            }
        }

        /// <summary>
        /// Derives the length factor as transformed width over original width of the visible area.
        /// For example, a view 2000 units wide whose corners map to x values 10 and 4010 gives 4000
        /// / 2000 = 2. Only the X span is used, so the factor assumes the transform stretches both
        /// axes about equally. A zero-width view makes the double division return Infinity or NaN
        /// rather than throw.
        /// </summary>
        private double ComputeScale(CoordTrans trans)
        {
            // Zooming to extents first means the screen extents cover the whole drawing, so the
            // factor is measured across all content. As a side effect, the user's view changes.
            AcadHelpers.ZoomExtents();
            Extents2d ext = AcadHelpers.GetScreenExtents();
            double w0 = ext.MaxPoint.X - ext.MinPoint.X;
            double x0 = 0, y0 = 0, z = 0;
            double x1 = 0, y1 = 0;
            // Both corners share the same z output variable; only the x results feed the width.
            trans.TransCoord(ext.MinPoint.X, ext.MinPoint.Y, 0, ref x0, ref y0, ref z);
            trans.TransCoord(ext.MaxPoint.X, ext.MaxPoint.Y, 0, ref x1, ref y1, ref z);
            double w1 = x1 - x0;
            return w1 / w0;
        }

        /// <summary>
        /// Dispatches on runtime type; the first matching check wins and returns, and an entity
        /// matching no check is left untouched. Order matters because AttributeReference derives
        /// from DBText in the AutoCAD API, so its check must come before DBText. The optional
        /// position and scale describe an enclosing block insertion and are passed unchanged to
        /// every routine.
        /// </summary>
        public void ReprojectEntity(Entity ent, Transaction tr, 
            Point3d? blockReferencePosition = null, Scale3d? blockReferenceScale = null)
        {
            if(ent is Hatch) { this.TransformHatch(ent as Hatch, tr, blockReferencePosition, blockReferenceScale); return; }
            if (ent is DBPoint) { this.TransformPoint(ent as DBPoint, blockReferencePosition, blockReferenceScale); return; }
            if (ent is BlockReference) { this.TransformBlock(ent as BlockReference, tr, blockReferencePosition, blockReferenceScale); return; }
            if (ent is AttributeReference) { this.TransformAttributeReference(ent as AttributeReference, blockReferencePosition, blockReferenceScale); return; }
            if (ent is DBText) { this.TransformText(ent as DBText, blockReferencePosition, blockReferenceScale); return; }
            if (ent is MText) { this.TransformMText(ent as MText, blockReferencePosition, blockReferenceScale); return; }
            if (ent is Mline) { this.TransformMline(ent as Mline, blockReferencePosition, blockReferenceScale); return; }
            if (ent is Leader) { this.TransformLeader(ent as Leader, blockReferencePosition, blockReferenceScale); return; }
            if (ent is Solid) { this.TransformSolid(ent as Solid, blockReferencePosition, blockReferenceScale); return; }
            if (ent is Face) { this.TransformFace(ent as Face, blockReferencePosition, blockReferenceScale); return; }
            if (ent is PolygonMesh) { this.TransformPolygonMesh(ent as PolygonMesh, blockReferencePosition, blockReferenceScale); return; }
            if (ent is PolyFaceMesh) { this.TransformPolyFaceMesh(ent as PolyFaceMesh, blockReferencePosition, blockReferenceScale); return; }
            if (ent is Line) { this.TransformLine(ent as Line, blockReferencePosition, blockReferenceScale); return; }
            if (ent is Ray) { this.TransformRay(ent as Ray, blockReferencePosition, blockReferenceScale); return; }
            if (ent is Xline) { this.TransformXline(ent as Xline, blockReferencePosition, blockReferenceScale); return; }
            if (ent is Polyline) { this.TransformPolyline(ent as Polyline, blockReferencePosition, blockReferenceScale); return; }
            if (ent is Polyline2d) { this.TransformPolyline2d(ent as Polyline2d, tr, blockReferencePosition, blockReferenceScale); return; }
            if (ent is Polyline3d) { this.TransformPolyline3d(ent as Polyline3d, tr, blockReferencePosition, blockReferenceScale); return; }
            if (ent is Circle) { this.TransformCircle(ent as Circle, blockReferencePosition, blockReferenceScale); return; }
            if (ent is Ellipse) { this.TransformEllipse(ent as Ellipse, blockReferencePosition, blockReferenceScale); return; }
            if (ent is Arc) { this.TransformArc(ent as Arc, blockReferencePosition, blockReferenceScale); return; }
            if (ent is Spline) { this.TransformSpline(ent as Spline, blockReferencePosition, blockReferenceScale); return; }
        }

        /// <summary>
        /// Moves every boundary loop vertex or curve, then asks AutoCAD to rebuild the fill.
        /// Associativity is turned off first so the hatch no longer follows its boundary objects,
        /// which this routine does not move.
        /// </summary>
        private void TransformHatch(Hatch hatch, Transaction tr = null, 
            Point3d? blockReferencePosition = null, Scale3d? blockReferenceScale = null)
        {
            hatch.Associative = false;
            for (int i = 0; i < hatch.NumberOfLoops; i++)
            {
                HatchLoop loop = hatch.GetLoopAt(i);
                // Polyline loops store bulged 2D vertices; only the vertex positions change,
                // bulges are kept.
                if (loop.IsPolyline)
                {
                    for (int j = 0; j < loop.Polyline.Count; j++)
                    {
                        Point2d p = loop.Polyline[j].Vertex;
                        loop.Polyline[j].Vertex = TransCoord(p, blockReferencePosition, blockReferenceScale);
                    }
                }
                else
                {
                    for (int j = 0; j < loop.Curves.Count; j++)
                    {
                        Curve2d curve = loop.Curves[j];
                        // For arcs the center is moved and radii are scaled, but start and end
                        // angles are kept. With neither direction flag set, only the center moves.
                        if (curve is EllipticalArc2d)
                        {
                            EllipticalArc2d eac = curve as EllipticalArc2d;
                            eac.Center = TransCoord(eac.Center, blockReferencePosition, blockReferenceScale);
                            if (this.trans.IsProjToGeo)
                            {
                                eac.MajorRadius *= p2g_scale;
                                eac.MinorRadius *= p2g_scale;
                            }
                            else if (this.trans.IsGeoToProj)
                            {
                                eac.MajorRadius *= g2p_scale;
                                eac.MinorRadius *= g2p_scale;
                            }
                            loop.Curves[j] = eac as Curve2d;
                        }
                        else if (curve is CircularArc2d)
                        {
                            CircularArc2d cac = curve as CircularArc2d;
                            cac.Center = TransCoord(cac.Center, blockReferencePosition, blockReferenceScale);
                            if (this.trans.IsProjToGeo)
                            {
                                cac.Radius *= p2g_scale;
                            }
                            else if (this.trans.IsGeoToProj)
                            {
                                cac.Radius *= g2p_scale;
                            }
                            loop.Curves[j] = cac as Curve2d;
                        }
                        else if (curve is SplineEntity2d)
                        {
                            SplineEntity2d sec = curve as SplineEntity2d;
                            for (int k = 0; k < sec.NumControlPoints; k++)
                            {
                                Point2d p = sec.GetControlPointAt(k);
                                sec.SetControlPointAt(k, TransCoord(p, blockReferencePosition, blockReferenceScale));
                            }
                            loop.Curves[j] = sec as Curve2d;
                        }
                        else if (curve is LineSegment2d)
                        {
                            LineSegment2d lsg = curve as LineSegment2d;
                            // A segment lacking either endpoint is skipped and stays as it was.
                            // Otherwise it is rebuilt from the two transformed endpoints.
                            if (lsg.HasStartPoint && lsg.HasEndPoint)
                            {
                                Point2d p0 = lsg.StartPoint;
                                Point2d p1 = lsg.EndPoint;
                                loop.Curves[j] = new LineSegment2d(TransCoord(p0, blockReferencePosition, blockReferenceScale), 
                                    TransCoord(p1, blockReferencePosition, blockReferenceScale));
                            }
                        }
                    }
                }
                // Writes the edited loop back by removing the loop at i and inserting the new one
                // at the same index, so loop count and order stay the same.
                hatch.RemoveLoopAt(i);
                hatch.InsertLoopAt(i, loop);
            }
            // Any failure while re-evaluating is swallowed, leaving the loops moved but the fill
            // possibly not recomputed.
            try
            {
                hatch.EvaluateHatch(true);
            }
            catch (System.Exception) { }
        }

        private void TransformPoint(DBPoint point, Point3d? blockReferencePosition = null, Scale3d? blockReferenceScale = null)
        {
            point.Position = this.TransCoord(point.Position, blockReferencePosition, blockReferenceScale);
        }

        /// <summary>
        /// Scales the insertion and its attribute heights by the active factor, then moves the
        /// insertion point and each attribute. tr must be non-null whenever the reference has
        /// attributes, because each attribute id is opened through it. The block definition's own
        /// entities are not visited here.
        /// </summary>
        private void TransformBlock(BlockReference blk, Transaction tr = null, 
            Point3d? blockReferencePosition = null, Scale3d? blockReferenceScale = null)
        {
            if (this.trans.IsProjToGeo)
            {
                blk.ScaleFactors *= this.p2g_scale;
                foreach (ObjectId id in blk.AttributeCollection)
                {
                    AttributeReference aref = tr.GetObject(id, OpenMode.ForWrite) as AttributeReference;
                    if (aref != null)
                    {
                        aref.Height *= this.p2g_scale;
                    }
                }
            }
            else if (this.trans.IsGeoToProj)
            {
                blk.ScaleFactors *= this.g2p_scale;
                foreach (ObjectId id in blk.AttributeCollection)
                {
                    AttributeReference aref = tr.GetObject(id, OpenMode.ForWrite) as AttributeReference;
                    if (aref != null)
                    {
                        aref.Height *= this.g2p_scale;
                    }
                }
            }
            blk.Position = this.TransCoord(blk.Position, blockReferencePosition, blockReferenceScale);
            foreach (ObjectId id in blk.AttributeCollection)
            {
                AttributeReference aref = tr.GetObject(id, OpenMode.ForWrite) as AttributeReference;
                if (aref != null)
                {
                    // An alignment point is transformed only when both X and Y are nonzero; if
                    // either coordinate is exactly 0.0 it is left as is.
                    if (aref.AlignmentPoint.X != 0.0 && aref.AlignmentPoint.Y != 0.0)
                    {
                        aref.AlignmentPoint = this.TransCoord(aref.AlignmentPoint, 
                            blockReferencePosition, blockReferenceScale);
                    }
                    aref.Position = this.TransCoord(aref.Position, blockReferencePosition, blockReferenceScale);
                }
            }
        }

        /// <summary>
        /// Handles an attribute reached on its own rather than through TransformBlock. It applies
        /// the same alignment rule, moves the position, and scales the height.
        /// </summary>
        private void TransformAttributeReference(AttributeReference atr,
            Point3d? blockReferencePosition = null, Scale3d? blockReferenceScale = null)
        {
            if (atr.AlignmentPoint.X != 0.0 && atr.AlignmentPoint.Y != 0.0)
            {
                atr.AlignmentPoint = this.TransCoord(atr.AlignmentPoint, 
                    blockReferencePosition, blockReferenceScale);
            }
            atr.Position = this.TransCoord(atr.Position, blockReferencePosition, blockReferenceScale);
            if (this.trans.IsProjToGeo)
            {
                atr.Height *= this.p2g_scale;
            }
            else if (this.trans.IsGeoToProj)
            {
                atr.Height *= this.g2p_scale;
            }
        }

        /// <summary>
        /// The alignment point is moved only when both of its coordinates are nonzero, then the
        /// insertion position is moved and the height is scaled. Width factor and rotation are left
        /// unchanged.
        /// </summary>
        private void TransformText(DBText text,
            Point3d? blockReferencePosition = null, Scale3d? blockReferenceScale = null)
        {
            if(text.AlignmentPoint.X != 0.0 && text.AlignmentPoint.Y != 0.0)
            {
                text.AlignmentPoint = this.TransCoord(text.AlignmentPoint, 
                    blockReferencePosition, blockReferenceScale);
            }
            text.Position = this.TransCoord(text.Position, blockReferencePosition, blockReferenceScale);
            if (this.trans.IsProjToGeo)
            {
                text.Height *= this.p2g_scale;
            }
            else if (this.trans.IsGeoToProj)
            {
                text.Height *= this.g2p_scale;
            }
        }

        /// <summary>
        /// Moves the insertion location and scales both the frame height and the character height,
        /// so the text block keeps its proportions.
        /// </summary>
        private void TransformMText(MText mtext,
            Point3d? blockReferencePosition = null, Scale3d? blockReferenceScale = null)
        {
            mtext.Location = this.TransCoord(mtext.Location, blockReferencePosition, blockReferenceScale);
            if (this.trans.IsProjToGeo)
            {
                mtext.Height *= this.p2g_scale;
                mtext.TextHeight *= this.p2g_scale;
            }
            else if (this.trans.IsGeoToProj)
            {
                mtext.Height *= this.g2p_scale;
                mtext.TextHeight *= this.g2p_scale;
            }
        }

        /// <summary>
        /// Each vertex is converted independently and written back with MoveVertexAt.
        /// </summary>
        private void TransformMline(Mline polyline,
            Point3d? blockReferencePosition = null, Scale3d? blockReferenceScale = null)
        {
            for (int i = 0; i < polyline.NumberOfVertices; i++)
            {
                Point3d p = polyline.VertexAt(i);
                polyline.MoveVertexAt(i, this.TransCoord(p, blockReferencePosition, blockReferenceScale));
            }
        }

        private void TransformLeader(Leader leader,
            Point3d? blockReferencePosition = null, Scale3d? blockReferenceScale = null)
        {
            for (int i = 0; i < leader.NumVertices; i++)
            {
                Point3d p = leader.VertexAt(i);
                leader.SetVertexAt(i, this.TransCoord(p, blockReferencePosition, blockReferenceScale));
            }
        }

        /// <summary>
        /// A Solid always has four corner points, indices 0 to 3; a triangular solid repeats a
        /// corner, so that corner is simply converted twice to the same result.
        /// </summary>
        private void TransformSolid(Solid solid,
            Point3d? blockReferencePosition = null, Scale3d? blockReferenceScale = null)
        {
            for (short i = 0; i < 4; i++)
            {
                Point3d p = solid.GetPointAt(i);
                solid.SetPointAt(i, this.TransCoord(p, blockReferencePosition, blockReferenceScale));
            }
        }

        /// <summary>
        /// Face vertices are read and written by short index; all four are converted.
        /// </summary>
        private void TransformFace(Face face,
            Point3d? blockReferencePosition = null, Scale3d? blockReferenceScale = null)
        {
            for (short i = 0; i < 4; i++)
            {
                Point3d p = face.GetVertexAt(i);
                face.SetVertexAt(i, this.TransCoord(p, blockReferencePosition, blockReferenceScale));
            }
        }

        /// <summary>
        /// Enumeration yields vertex ObjectIds. Each is opened for write through
        /// ObjectId.GetObject, which relies on a transaction already being active.
        /// </summary>
        private void TransformPolygonMesh(PolygonMesh mesh,
            Point3d? blockReferencePosition = null, Scale3d? blockReferenceScale = null)
        {
            var coll = mesh.GetEnumerator();
            while(coll.MoveNext())
            {
                ObjectId id = (ObjectId)coll.Current;
                PolygonMeshVertex p = id.GetObject(OpenMode.ForWrite) as PolygonMeshVertex;
                p.Position = this.TransCoord(p.Position, blockReferencePosition, blockReferenceScale);
            }
        }

        /// <summary>
        /// A polyface mesh enumerates both vertices and face records. The null check after the cast
        /// skips anything that is not a PolyFaceMeshVertex, so face records keep their vertex
        /// indices.
        /// </summary>
        private void TransformPolyFaceMesh(PolyFaceMesh mesh,
            Point3d? blockReferencePosition = null, Scale3d? blockReferenceScale = null)
        {
            var coll = mesh.GetEnumerator();
            while (coll.MoveNext())
            {
                ObjectId id = (ObjectId)coll.Current;
                PolyFaceMeshVertex p = id.GetObject(OpenMode.ForWrite) as PolyFaceMeshVertex;
                if (p != null)
                {
                    p.Position = this.TransCoord(p.Position, blockReferencePosition, blockReferenceScale);
                }
            }
        }

        /// <summary>
        /// Typed as Curve, but ReprojectEntity routes only Line here; just the two endpoints are
        /// converted.
        /// </summary>
        private void TransformLine(Curve line,
            Point3d? blockReferencePosition = null, Scale3d? blockReferenceScale = null)
        {
            line.StartPoint = this.TransCoord(line.StartPoint, blockReferencePosition, blockReferenceScale);
            line.EndPoint = this.TransCoord(line.EndPoint, blockReferencePosition, blockReferenceScale);
        }

        private void TransformXline(Xline xline,
            Point3d? blockReferencePosition = null, Scale3d? blockReferenceScale = null)
        {
            // SecondPoint is saved before BasePoint is assigned, so the point converted is the one
            // the entity had on entry, whatever assigning BasePoint does to it.
            Point3d secondPoint = xline.SecondPoint;
            xline.BasePoint = this.TransCoord(xline.BasePoint, blockReferencePosition, blockReferenceScale);
            xline.SecondPoint = this.TransCoord(secondPoint, blockReferencePosition, blockReferenceScale);
        }

        private void TransformRay(Ray ray,
            Point3d? blockReferencePosition = null, Scale3d? blockReferenceScale = null)
        {
            // Same ordering as for Xline: the second point is captured before the base point is
            // replaced.
            Point3d secondPoint = ray.SecondPoint;
            ray.BasePoint = this.TransCoord(ray.BasePoint, blockReferencePosition, blockReferenceScale);
            ray.SecondPoint = this.TransCoord(secondPoint, blockReferencePosition, blockReferenceScale);
        }

        /// <summary>
        /// Converts each lightweight polyline vertex and clears its start and end widths to 0.0.
        /// Only ConstantWidth is then scaled, and only in the IsProjToGeo direction. Bulges are
        /// kept.
        /// </summary>
        private void TransformPolyline(Polyline polyline,
            Point3d? blockReferencePosition = null, Scale3d? blockReferenceScale = null)
        {
            for (int i = 0; i < polyline.NumberOfVertices; i++)
            {
                Point2d p = polyline.GetPoint2dAt(i);
                polyline.SetPointAt(i, this.TransCoord(p, blockReferencePosition, blockReferenceScale));
                polyline.SetStartWidthAt(i, 0.0);
                polyline.SetEndWidthAt(i, 0.0);
            }
            if (this.trans.IsProjToGeo)
            {
                // Reading or setting ConstantWidth can fail, for example when widths vary. The
                // exception is swallowed so the vertex changes still stand.
                try
                {
                    polyline.ConstantWidth *= this.p2g_scale;
                }
                catch (System.Exception) { }
            }
        }

        /// <summary>
        /// Enumerating a Polyline2d can yield either Vertex2d objects or ObjectIds. Ids are opened
        /// for write through tr, so tr must be non-null in that case. Vertex widths are scaled only
        /// for IsProjToGeo.
        /// </summary>
        private void TransformPolyline2d(Polyline2d line, Transaction tr = null, 
            Point3d? blockReferencePosition = null, Scale3d? blockReferenceScale = null)
        {
            foreach (var o in line)
            {
                Vertex2d v = null;
                if (o is Vertex2d)
                {
                    v = o as Vertex2d;
                }
                else
                {
                    v = tr.GetObject((ObjectId)o, OpenMode.ForWrite) as Vertex2d;
                }
                if(v != null)
                {
                    v.Position = this.TransCoord(v.Position, blockReferencePosition, blockReferenceScale);
                    if (this.trans.IsProjToGeo)
                    {
                        v.StartWidth *= this.p2g_scale;
                        v.EndWidth *= this.p2g_scale;
                    }
                }
            }
            if (this.trans.IsProjToGeo)
            {
                try
                {
                    line.ConstantWidth *= this.p2g_scale;
                }
                catch (System.Exception) { }
            }
        }

        /// <summary>
        /// Same enumeration pattern as Polyline2d. Only positions change, because 3D polyline
        /// vertices carry no widths.
        /// </summary>
        private void TransformPolyline3d(Polyline3d line, Transaction tr = null, 
            Point3d? blockReferencePosition = null, Scale3d? blockReferenceScale = null)
        {
            foreach (var o in line)
            {
                PolylineVertex3d v = null;
                if (o is PolylineVertex3d)
                {
                    v = o as PolylineVertex3d;
                }
                else
                {
                    v = tr.GetObject((ObjectId)o, OpenMode.ForWrite) as PolylineVertex3d;
                }
                if (v != null)
                {
                    v.Position = this.TransCoord(v.Position, blockReferencePosition, blockReferenceScale);
                }
            }
        }

        /// <summary>
        /// A circle is moved by its center and resized by the active factor. For example, a radius
        /// of 50 with a factor of 2 becomes 100.
        /// </summary>
        private void TransformCircle(Circle circle,
            Point3d? blockReferencePosition = null, Scale3d? blockReferenceScale = null)
        {
            circle.Center = this.TransCoord(circle.Center, blockReferencePosition, blockReferenceScale);
            if(this.trans.IsProjToGeo)
            {
                circle.Radius *= this.p2g_scale;
            }
            else if (this.trans.IsGeoToProj)
            {
                circle.Radius *= this.g2p_scale;
            }
        }

        private void TransformEllipse(Ellipse ellipse,
            Point3d? blockReferencePosition = null, Scale3d? blockReferenceScale = null)
        {
            // Center is assigned first, so the Set call below reads the already converted center.
            ellipse.Center = this.TransCoord(ellipse.Center, blockReferencePosition, blockReferenceScale);
            if (this.trans.IsProjToGeo)
            {
                // Scaling the major axis vector while keeping RadiusRatio shrinks or grows the
                // minor axis by the same factor. Normal and start and end angles are reused
                // unchanged.
                ellipse.Set(ellipse.Center, ellipse.Normal, ellipse.MajorAxis * p2g_scale, 
                    ellipse.RadiusRatio, ellipse.StartAngle, ellipse.EndAngle);
            }
            else if (this.trans.IsGeoToProj)
            {
                ellipse.Set(ellipse.Center, ellipse.Normal, ellipse.MajorAxis * g2p_scale,
                    ellipse.RadiusRatio, ellipse.StartAngle, ellipse.EndAngle);
            }
        }

        /// <summary>
        /// Arc is its own type here, not routed through TransformCircle. Only the center and radius
        /// change, and the angles are kept.
        /// </summary>
        private void TransformArc(Arc arc,
            Point3d? blockReferencePosition = null, Scale3d? blockReferenceScale = null)
        {
            arc.Center = this.TransCoord(arc.Center, blockReferencePosition, blockReferenceScale);
            if (this.trans.IsProjToGeo)
            {
                arc.Radius *= this.p2g_scale;
            }
            else if (this.trans.IsGeoToProj)
            {
                arc.Radius *= this.g2p_scale;
            }
        }

        /// <summary>
        /// Control points and fit points are converted in separate passes. Each point is moved
        /// independently, and knots and weights are not touched.
        /// </summary>
        private void TransformSpline(Spline spline,
            Point3d? blockReferencePosition = null, Scale3d? blockReferenceScale = null)
        {
            for (int i = 0; i < spline.NumControlPoints; i++)
            {
                Point3d p = spline.GetControlPointAt(i);
                spline.SetControlPointAt(i, this.TransCoord(p, blockReferencePosition, blockReferenceScale));
            }
            for (int i = 0; i < spline.NumFitPoints; i++)
            {
                Point3d p = spline.GetFitPointAt(i);
                spline.SetFitPointAt(i, this.TransCoord(p, blockReferencePosition, blockReferenceScale));
            }
        }

        /// <summary>
        /// For 2D points, Z is passed to the transform as 0.0 and the returned z is discarded.
        /// </summary>
        private Point2d TransCoord(Point2d pt, 
            Point3d? blockReferencePosition = null, Scale3d? blockReferenceScale = null)
        {
            // The block offset is applied only when both position and scale are given; with either
            // one null, the point is treated as already in world coordinates.
            if(blockReferencePosition != null && blockReferenceScale != null)
            {
                pt = TransPoint(pt, blockReferencePosition.Value, blockReferenceScale.Value);
            }
            double x = 0, y = 0, z = 0;
            trans.TransCoord(pt.X, pt.Y, 0.0, ref x, ref y, ref z);
            return new Point2d(x, y);
        }

        /// <summary>
        /// The 3D overload passes the point's Z through the transform and keeps the returned z.
        /// </summary>
        private Point3d TransCoord(Point3d pt, 
            Point3d? blockReferencePosition = null, Scale3d? blockReferenceScale = null)
        {
            if (blockReferencePosition != null && blockReferenceScale != null)
            {
                pt = TransPoint(pt, blockReferencePosition.Value, blockReferenceScale.Value);
            }
            double x = 0, y = 0, z = 0;
            trans.TransCoord(pt.X, pt.Y, pt.Z, ref x, ref y, ref z);
            return new Point3d(x, y, z);
        }

        /// <summary>
        /// Maps a block-local point to world space as base plus component-wise scale. For example,
        /// point (2,3) with base (100,200) and scale (10,10) gives (120,230). Z is copied
        /// unchanged, and block rotation is not applied.
        /// </summary>
        private Point3d TransPoint(Point3d pt, Point3d basePoint, Scale3d scale)
        {
            double x = basePoint.X + pt.X * scale.X;
            double y = basePoint.Y + pt.Y * scale.Y;
            return new Point3d(x, y, pt.Z);
        }

        /// <summary>
        /// The 2D version uses the same formula, reading only X and Y from basePoint and scale.
        /// </summary>
        private Point2d TransPoint(Point2d pt, Point3d basePoint, Scale3d scale)
        {
            double x = basePoint.X + pt.X * scale.X;
            double y = basePoint.Y + pt.Y * scale.Y;
            return new Point2d(x, y);
        }
    }
}
