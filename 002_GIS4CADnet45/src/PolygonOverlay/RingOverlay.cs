/*
 * Computes a Boolean overlay of two polygon rings by finding where the subject ring's segments
 * cross the clip ring's segments and tracing result rings through those crossings. Both rings are
 * stored as clockwise copies, segment lists are built lazily and cached, and SetOperation clears
 * the caches because the clip ring's orientation depends on the operation. Compute runs
 * FindIntersections, orders the crossings with SortIntersections, then either answers by
 * containment or starts a TraceFrom walk at each unvisited crossing. TraceFrom, WalkSubject and
 * WalkClip recurse into each other and share the visited flags on the crossing nodes.
 */
using System;
using System.Linq;
using NetTopologySuite.Geometries;

namespace PolygonOverlay
{
    /// <summary>
    /// Boolean overlay of two polygon rings.
    /// </summary>
    internal class RingOverlay
    {
        /// <summary>
        /// Subject ring.
        /// </summary>
        private CoordinateList subjectRing;

        /// <summary>
        /// Clip ring.
        /// </summary>
        private CoordinateList clipRing;

        /// <summary>
        /// Overlay operation.
        /// </summary>
        private Geometry.Boolean.BooleanOperation operation;

        /// <summary>
        /// Segments of the subject ring.
        /// </summary>
        private System.Collections.Generic.List<Geometry.Segments.Segment> subjectSegments;

        /// <summary>
        /// Segments of the clip ring.
        /// </summary>
        private System.Collections.Generic.List<Geometry.Segments.Segment> clipSegments;

        /// <summary>
        /// Creates an overlay with the default operation.
        /// </summary>
        /// <param name="subject">Subject ring.</param>
        /// <param name="clip">Clip ring.</param>
        public RingOverlay(CoordinateList subject, CoordinateList clip)
            : this(subject, clip, Geometry.Boolean.BooleanOperation.Union)
        {
        }

        /// <summary>
        /// Creates an overlay.
        /// </summary>
        /// <param name="subject">Subject ring.</param>
        /// <param name="clip">Clip ring.</param>
        /// <param name="operation">Operation.</param>
        public RingOverlay(CoordinateList subject, CoordinateList clip, Geometry.Boolean.BooleanOperation operation)
        {
            // SetRings runs first and works on new CoordinateList instances built from the
            // arguments, so the reversals it and GetClipSegments perform act on those instances.
            this.SetRings(subject, clip);
            this.operation = operation;
            // Null segment caches mean not yet built; GetSubjectSegments and GetClipSegments fill
            // them on first use.
            this.subjectSegments = null;
            this.clipSegments = null;
        }

        /// <summary>
        /// Copies both rings and brings them into clockwise order.
        /// </summary>
        /// <param name="subject">Subject ring.</param>
        /// <param name="clip">Clip ring.</param>
        private void SetRings(CoordinateList subject, CoordinateList clip)
        {
            CoordinateList subjectRing = new CoordinateList(subject);
            CoordinateList clipRing = new CoordinateList(clip);
            // Only a ring that IsClockwise reports as not clockwise is reversed, so both stored
            // rings start out clockwise by that test; GetClipSegments relies on this starting
            // orientation of the clip ring.
            if (!SpatialAlgorithms.GeometryAlgorithms.IsClockwise(subjectRing))
            {
                SpatialAlgorithms.GeometryAlgorithms.ReverseCoordinates(ref subjectRing);
            }

            if (!SpatialAlgorithms.GeometryAlgorithms.IsClockwise(clipRing))
            {
                SpatialAlgorithms.GeometryAlgorithms.ReverseCoordinates(ref clipRing);
            }

            this.subjectRing = subjectRing;
            this.clipRing = clipRing;
        }

        /// <summary>
        /// Subject ring.
        /// </summary>
        /// <returns>The subject ring.</returns>
        private CoordinateList GetSubjectRing()
        {
            return this.subjectRing;
        }

        /// <summary>
        /// Clip ring.
        /// </summary>
        /// <returns>The clip ring.</returns>
        private CoordinateList GetClipRing()
        {
            // Returns the clip ring as last oriented by GetClipSegments, which for Difference is
            // the reversed copy, so once segments exist callers see that orientation.
            return this.clipRing;
        }

        /// <summary>
        /// Gets the operation.
        /// </summary>
        /// <returns>The operation.</returns>
        public Geometry.Boolean.BooleanOperation GetOperation()
        {
            return this.operation;
        }

        /// <summary>
        /// Sets the operation.
        /// </summary>
        public void SetOperation(Geometry.Boolean.BooleanOperation operation)
        {
            // Changing the operation discards both segment caches; the next GetClipSegments call
            // re-checks the clip ring's orientation against the new operation and both lists are
            // rebuilt.
            this.operation = operation;
            this.subjectSegments = null;
            this.clipSegments = null;
        }

        /// <summary>
        /// Segments of the subject ring.
        /// </summary>
        /// <returns>The segments.</returns>
        private System.Collections.Generic.List<Geometry.Segments.Segment> GetSubjectSegments()
        {
            // Built once and kept until SetOperation clears it; a ring of n points gives n
            // segments, the last closing back to the first point, so points A, B, C, D give AB,
            // BC, CD and DA.
            if (this.subjectSegments == null)
            {
                this.subjectSegments = new System.Collections.Generic.List<Geometry.Segments.Segment>();
                int legth = this.GetSubjectRing().Count;
                for (int i = 1; i < legth; i++)
                {
                    this.subjectSegments.Add(new Geometry.Segments.Segment(this.GetSubjectRing()[i - 1], this.GetSubjectRing()[i]));
                }

                // Closing segment from the last point to the first. For an empty ring the index
                // here is -1 and the list indexer throws, so an empty ring never reaches the
                // segment-count check in FindIntersections.
                this.subjectSegments.Add(new Geometry.Segments.Segment(this.GetSubjectRing()[legth - 1], this.GetSubjectRing()[0]));
            }

            return this.subjectSegments;
        }

        /// <summary>
        /// Segments of the clip ring.
        /// </summary>
        /// <returns>The segments.</returns>
        private System.Collections.Generic.List<Geometry.Segments.Segment> GetClipSegments()
        {
            if (this.clipSegments == null)
            {
                this.clipSegments = new System.Collections.Generic.List<Geometry.Segments.Segment>();
                CoordinateList clip = new CoordinateList(this.clipRing);
                // The clip ring is clockwise after SetRings. For Difference the test reads true ==
                // true and the copy is reversed; for any other operation it reads true == false
                // and the copy stays. A copy left reversed by an earlier Difference build is
                // turned back on the next build for another operation, because false == false then
                // holds.
                if (SpatialAlgorithms.GeometryAlgorithms.IsClockwise(clip) == (this.GetOperation() == Geometry.Boolean.BooleanOperation.Difference))
                {
                    SpatialAlgorithms.GeometryAlgorithms.ReverseCoordinates(ref clip);
                }

                // The reoriented copy replaces the stored clip ring, so GetClipRing and the
                // containment branches in Compute see the same orientation as the clip segments.
                this.clipRing = clip;
                int legth = this.GetClipRing().Count;
                for (int i = 1; i < legth; i++)
                {
                    this.clipSegments.Add(new Geometry.Segments.Segment(this.GetClipRing()[i - 1], this.GetClipRing()[i]));
                }

                // Closing segment of the clip ring, built the same way as for the subject ring.
                this.clipSegments.Add(new Geometry.Segments.Segment(this.GetClipRing()[legth - 1], this.GetClipRing()[0]));
            }

            return this.clipSegments;
        }

        /// <summary>
        /// Finds the intersection points of both rings.
        /// </summary>
        /// <returns>The intersection points, or null if a ring has fewer than three segments.</returns>
        private System.Collections.Generic.IList<RingNode> FindIntersections()
        {
            // Subject segments are requested before clip segments; on the first call this builds
            // both caches and orients the clip ring for the current operation.
            int legth = this.GetSubjectSegments().Count;
            int legth2 = this.GetClipSegments().Count;
            // A ring with fewer than three segments is rejected with null, which Compute passes
            // straight on to its caller.
            if (legth < 3 || legth2 < 3)
            {
                return null;
            }

            Geometry.Segments.Segment st = null;
            Geometry.Segments.Segment dP = null;
            // startNode and endNode are reused scratch nodes that only carry the location codes of
            // the current subject segment's end points against the clip ring; they are never added
            // to the result list.
            RingNode startNode = new RingNode();
            RingNode endNode = new RingNode();
            NetTopologySuite.Geometries.Coordinate op = new NetTopologySuite.Geometries.Coordinate();
            double num1 = 0, num2 = 0;
            System.Collections.Generic.List<RingNode> iss = new System.Collections.Generic.List<RingNode>();
            // Every pair of subject and clip segments is tested, so the work grows with the
            // product of the two segment counts, and nodes are found in ascending subject segment
            // order.
            for (int i = 0; i < legth; i++)
            {
                st = this.GetSubjectSegments()[i];
                startNode.SetCoordinate(this.GetSubjectSegments()[i].Start);
                // ClassifyPointInRing returns an integer location code; the only value tested
                // later is 2, in the crossing branch.
                startNode.SetLocation(SpatialAlgorithms.GeometryAlgorithms.ClassifyPointInRing(this.GetSubjectSegments()[i].Start, this.GetClipRing()));
                endNode.SetCoordinate(this.GetSubjectSegments()[i].End);
                endNode.SetLocation(SpatialAlgorithms.GeometryAlgorithms.ClassifyPointInRing(this.GetSubjectSegments()[i].End, this.GetClipRing()));
                for (int j = 0; j < legth2; j++)
                {
                    dP = this.GetClipSegments()[j];

                    // Pairs that SegmentsIntersect rejects add nothing.
                    if (SpatialAlgorithms.GeometryAlgorithms.SegmentsIntersect(st.Start, st.End, dP.Start, dP.End))
                    {
                        // When LinesDoNotIntersect reports true no crossing point is computed;
                        // clip segment end points become nodes instead, depending on how many
                        // subject end points lie within 1E-05 of the clip segment.
                        if (SpatialAlgorithms.GeometryAlgorithms.LinesDoNotIntersect(st.Start, st.End, dP.Start, dP.End))
                        {
                            // Exactly one subject end point lies on the clip segment. The first
                            // clip end point, End tested before Start, that falls strictly inside
                            // the subject segment's extent is recorded, so this pair adds at most
                            // one node.
                            if (!SpatialAlgorithms.GeometryAlgorithms.IsPointNearSegment(st.Start, dP.Start, dP.End, 1E-05) && SpatialAlgorithms.GeometryAlgorithms.IsPointNearSegment(st.End, dP.Start, dP.End, 1E-05)
                                ||
                                SpatialAlgorithms.GeometryAlgorithms.IsPointNearSegment(st.Start, dP.Start, dP.End, 1E-05) && !SpatialAlgorithms.GeometryAlgorithms.IsPointNearSegment(st.End, dP.Start, dP.End, 1E-05))
                            {
                                // A subject segment whose X values differ by less than 1E-05
                                // counts as vertical and is compared on Y, any other on X. For
                                // example subject (3,0)-(3,8) with clip End at (3,5) passes 0 < 5
                                // < 8 and is recorded.
                                if (Math.Abs(st.Start.X - st.End.X) < 1E-05)
                                {
                                    // Each pair of tests covers one direction of the subject
                                    // segment; the strict comparisons reject a clip end point
                                    // equal to a subject end point.
                                    if (dP.End.Y > st.Start.Y && dP.End.Y < st.End.Y)
                                    {
                                        this.AddIntersection(1, dP.End, iss, i, j);
                                    }
                                    else if (dP.End.Y < st.Start.Y && dP.End.Y > st.End.Y)
                                    {
                                        this.AddIntersection(-1, dP.End, iss, i, j);
                                    }
                                    else if (dP.Start.Y > st.Start.Y && dP.Start.Y < st.End.Y)
                                    {
                                        this.AddIntersection(1, dP.Start, iss, i, j);
                                    }
                                    else if (dP.Start.Y < st.Start.Y && dP.Start.Y > st.End.Y)
                                    {
                                        this.AddIntersection(-1, dP.Start, iss, i, j);
                                    }
                                }
                                else
                                {
                                    if (dP.End.X > st.Start.X && dP.End.X < st.End.X)
                                    {
                                        this.AddIntersection(1, dP.End, iss, i, j);
                                    }
                                    else if (dP.End.X < st.Start.X && dP.End.X > st.End.X)
                                    {
                                        this.AddIntersection(-1, dP.End, iss, i, j);
                                    }
                                    else if (dP.Start.X > st.Start.X && dP.Start.X < st.End.X)
                                    {
                                        this.AddIntersection(1, dP.Start, iss, i, j);
                                    }
                                    else if (dP.Start.X < st.Start.X && dP.Start.X > st.End.X)
                                    {
                                        this.AddIntersection(-1, dP.Start, iss, i, j);
                                    }
                                }
                            }
                            else if (SpatialAlgorithms.GeometryAlgorithms.IsPointNearSegment(st.Start, dP.Start, dP.End, 1E-05) && SpatialAlgorithms.GeometryAlgorithms.IsPointNearSegment(st.End, dP.Start, dP.End, 1E-05))
                            {
                                // 两条线段存在相同的两个端点
                                if (Math.Abs(st.Start.X - st.End.X) < 1E-05)
                                {
                                    // Both subject end points lie on the clip segment, so both
                                    // clip end points are recorded, End first and then Start,
                                    // whichever way the subject segment runs.
                                    if (st.Start.Y < st.End.Y)
                                    {
                                        this.AddIntersection(1, dP.End, iss, i, j);
                                        this.AddIntersection(1, dP.Start, iss, i, j);
                                    }
                                    else
                                    {
                                        this.AddIntersection(-1, dP.End, iss, i, j);
                                        this.AddIntersection(-1, dP.Start, iss, i, j);
                                    }
                                }
                                else
                                {
                                    if (st.Start.X < st.End.X)
                                    {
                                        this.AddIntersection(1, dP.End, iss, i, j);
                                        this.AddIntersection(1, dP.Start, iss, i, j);
                                    }
                                    else
                                    {
                                        this.AddIntersection(-1, dP.End, iss, i, j);
                                        this.AddIntersection(-1, dP.Start, iss, i, j);
                                    }
                                }
                            }
                        }
                        else
                        {
                            // Crossing case: skipped only when both end points of the subject
                            // segment carry location code 2; if either differs, the crossing point
                            // is computed.
                            if (startNode.GetLocation() != 2 ||
                                endNode.GetLocation() != 2)
                            {
                                // ComputeLineIntersection writes the crossing coordinates into
                                // num1 and num2 through ref; the point is then kept only if it
                                // lies within the subject segment's extent.
                                SpatialAlgorithms.GeometryAlgorithms.ComputeLineIntersection(st.Start, st.End, dP.Start, dP.End, ref num1, ref num2, false, false);
                                op = new NetTopologySuite.Geometries.Coordinate(num1, num2);
                                // The vertical test here uses 0.0001 instead of 1E-05. The range
                                // checks are inclusive, so a crossing exactly at a subject end
                                // point is kept; for subject (0,0)-(4,0) a computed point (2,0)
                                // passes 0 <= 2 <= 4 and is recorded with indices i and j.
                                if (Math.Abs(st.Start.X - st.End.X) < 0.0001)
                                {
                                    if (op.Y >= st.Start.Y && op.Y <= st.End.Y)
                                    {
                                        this.AddIntersection(1, op, iss, i, j);
                                    }
                                    else if (op.Y <= st.Start.Y && op.Y >= st.End.Y)
                                    {
                                        this.AddIntersection(-1, op, iss, i, j);
                                    }
                                }
                                else if (op.X >= st.Start.X && op.X <= st.End.X)
                                {
                                    this.AddIntersection(1, op, iss, i, j);
                                }
                                else if (op.X <= st.Start.X && op.X >= st.End.X)
                                {
                                    this.AddIntersection(-1, op, iss, i, j);
                                }
                            }
                        }
                    }
                }
            }

            // The list is in discovery order, which is ascending subject segment index;
            // SortIntersections then orders the nodes within each segment.
            return iss;
        }

        /// <summary>Adds an intersection point.</summary>
        /// <param name="a">线段交点在测试线段上的位置.</param>
        /// <param name="b">Intersection coordinate.</param>
        /// <param name="ls">Target list.</param>
        /// <param name="e">Index of the subject segment.</param>
        /// <param name="m">Index of the clip segment.</param>
        private void AddIntersection(int a, NetTopologySuite.Geometries.Coordinate b, System.Collections.Generic.IList<RingNode> ls, int e, int m)
        {
            // Each call creates a fresh node with its own Coordinate built from b's X and Y,
            // location code 3, both segment indices and a cleared visited flag; the indices are
            // what lets the walks find nodes by segment.
            RingNode node = new RingNode();
            node.SetCoordinate(new NetTopologySuite.Geometries.Coordinate(b.X, b.Y));
            node.SetLocation(3);
            node.SetSubjectIndex(e);
            node.SetClipIndex(m);
            node.SetVisited(false);
            ls.Add(node);
        }

        /// <summary>
        /// Orders the intersection points along the subject ring.
        /// </summary>
        /// <param name="a">Intersection points.</param>
        private void SortIntersections(ref System.Collections.Generic.List<RingNode> a)
        {
            // The comparer never returns 0, so nodes with the same subject index end up in no
            // fixed relative order; the grouping below orders them along their segment anyway.
            a.Sort((A, B) => A.GetSubjectIndex() < B.GetSubjectIndex() ? -1 : 1);

            // Groups nodes by subject segment index; since the list was just sorted, groups are
            // created in ascending index order.
            System.Collections.Generic.Dictionary<int, System.Collections.Generic.List<RingNode>> dir = new System.Collections.Generic.Dictionary<int, System.Collections.Generic.List<RingNode>>();
            foreach (RingNode va in a)
            {
                if (dir.ContainsKey(va.GetSubjectIndex()))
                {
                    dir[va.GetSubjectIndex()].Add(va);
                }
                else
                {
                    dir.Add(va.GetSubjectIndex(), new System.Collections.Generic.List<RingNode>() { va });
                }
            }

            var tempI = new System.Collections.Generic.List<RingNode>();
            double num, num2;
            // Groups are appended to the new list in the order the dictionary enumerates them.
            foreach (var va in dir)
            {
                // A lone node on its segment needs no ordering.
                if (va.Value.Count == 1)
                {
                    tempI.Add(va.Value[0]);
                }

                if (va.Value.Count > 1)
                {
                    // num is the subject segment's direction angle; each further node is
                    // insertion-sorted into tempJ by comparing the angle from an already placed
                    // node to the new node with that direction.
                    num = SpatialAlgorithms.GeometryAlgorithms.AngleBetweenDegrees(this.GetSubjectSegments()[va.Key].Start, this.GetSubjectSegments()[va.Key].End);
                    System.Collections.Generic.List<RingNode> tempJ = new System.Collections.Generic.List<RingNode>();
                    tempJ.Add(va.Value[0]);
                    for (int j = 1; j < va.Value.Count; j++)
                    {
                        for (int qq = 0; qq < tempJ.Count; qq++)
                        {
                            num2 = SpatialAlgorithms.GeometryAlgorithms.AngleBetweenDegrees(tempJ[qq].GetCoordinate(), va.Value[j].GetCoordinate());
                            // A matching angle, within 0.01 degrees after % 360, means the new
                            // node lies further along the segment than tempJ[qq], so the scan
                            // moves on, appending if tempJ[qq] was last; any other angle inserts
                            // it before tempJ[qq]. On (0,0)-(10,0) with nodes at x = 2 and 8
                            // placed, a node at x = 5 is ahead of 2, then behind 8, so it lands
                            // between them.
                            if (Math.Abs((num - num2) % 360) < 0.01)
                            {
                                if (qq == tempJ.Count - 1)
                                {
                                    tempJ.Add(va.Value[j]);
                                    break;
                                }

                                continue;
                            }
                            else
                            {
                                tempJ.Insert(qq, va.Value[j]);
                                break;
                            }
                        }
                    }

                    foreach (RingNode aa in tempJ)
                    {
                        tempI.Add(aa);
                    }
                }
            }

            // The caller's variable now refers to the new ordered list, which holds the same node
            // objects.
            a = tempI;
        }

        /// <summary>
        /// Computes the result rings of the overlay.
        /// </summary>
        /// <returns>The result rings.</returns>
        public System.Collections.Generic.IList<CoordinateList> Compute()
        {
            // arr is returned empty rather than null when the operation leaves nothing, for
            // example Difference with the first containment case.
            System.Collections.Generic.List<CoordinateList> arr = new System.Collections.Generic.List<CoordinateList>();
            System.Collections.Generic.IList<RingNode> found = this.FindIntersections();
            // Null here means a ring had fewer than three segments.
            if (found == null)
            {
                return null;
            }

            System.Collections.Generic.List<RingNode> ipS = new System.Collections.Generic.List<RingNode>(found);
            this.SortIntersections(ref ipS);
            if (ipS == null)
            {
                return null;
            }

            // With zero or one crossing the answer comes from containment tests alone, with no
            // tracing.
            if (ipS.Count <= 1)
            {
                // First case: IsRingInsideRing holds with the subject as first argument. Union
                // yields the clip ring, Intersection the subject ring, and Difference nothing.
                if (SpatialAlgorithms.GeometryAlgorithms.IsRingInsideRing(this.GetSubjectRing(), this.GetClipRing()))
                {
                    if (this.GetOperation() == Geometry.Boolean.BooleanOperation.Union)
                    {
                        arr.Add(this.GetClipRing());
                    }

                    if (this.GetOperation() == Geometry.Boolean.BooleanOperation.Difference)
                    {
                        // The clip covers the whole subject: nothing is left.
                    }

                    if (this.GetOperation() == Geometry.Boolean.BooleanOperation.Intersection)
                    {
                        arr.Add(this.GetSubjectRing());
                    }
                }
                else if (SpatialAlgorithms.GeometryAlgorithms.IsRingInsideRing(this.GetClipRing(), this.GetSubjectRing()))
                {
                    // Second case: the test holds with the arguments swapped. Intersection yields
                    // the clip ring, Union the subject ring, and Difference both rings, the clip
                    // in the reversed orientation GetClipSegments gave it for Difference.
                    if (this.GetOperation() == Geometry.Boolean.BooleanOperation.Intersection)
                    {
                        arr.Add(this.GetClipRing());
                    }

                    if (this.GetOperation() == Geometry.Boolean.BooleanOperation.Difference)
                    {
                        arr.Add(this.GetSubjectRing());
                        arr.Add(this.GetClipRing());
                    }

                    if (this.GetOperation() == Geometry.Boolean.BooleanOperation.Union)
                    {
                        arr.Add(this.GetSubjectRing());
                    }
                }
                else
                {
                    // Neither test holds: Union returns both rings, Difference the subject ring
                    // alone, and Intersection an empty list.
                    if (this.GetOperation() == Geometry.Boolean.BooleanOperation.Union)
                    {
                        arr.Add(this.GetClipRing());
                        arr.Add(this.GetSubjectRing());
                    }

                    if (this.GetOperation() == Geometry.Boolean.BooleanOperation.Difference)
                    {
                        arr.Add(this.GetSubjectRing());
                    }
                }

                return arr;
            }

            // Two or more crossings: each crossing not yet consumed by an earlier trace starts a
            // new result ring, taken in sorted order.
            if (ipS.Count >= 2)
            {
                int count = ipS.Count;

                for (int i = 0; i < count; i++)
                {
                    // Not visited yet.
                    if (ipS[i].IsVisited() == false)
                    {
                        CoordinateList ring = new CoordinateList();
                        // The walk starts as if arriving on the subject ring (false) and uses the
                        // start node as its closing target; every node it passes is marked
                        // visited, so this loop skips those. No reset is needed between calls
                        // because FindIntersections builds new nodes each time.
                        this.TraceFrom(ipS[i], ipS, ref  ring, false, ipS[i]);
                        arr.Add(ring);
                    }
                }

                return arr;
            }

            return null;
        }

        /// <summary>
        /// Computes and orders the intersection points without building a result.
        /// </summary>
        /// <returns>Always null.</returns>
        public CoordinateList ComputeSingle()
        {
            // Runs the same intersection and ordering steps as Compute and returns null on every
            // path; a call still builds the segment caches and orients the clip ring for the
            // current operation.
            System.Collections.Generic.IList<RingNode> found = this.FindIntersections();
            if (found == null)
            {
                return null;
            }

            System.Collections.Generic.List<RingNode> ipS = new System.Collections.Generic.List<RingNode>(found);
            this.SortIntersections(ref ipS);
            if (ipS == null)
            {
                return null;
            }

            return null;
        }

        /// <summary>
        /// Continues a result ring from an intersection point.
        /// </summary>
        /// <param name="a">Current intersection point.</param>
        /// <param name="IntersectPoints">All intersection points.</param>
        /// <param name="b">Result ring being built.</param>
        /// <param name="e">True when coming from the clip ring.</param>
        /// <param name="m">Intersection point the ring started at.</param>
        private void TraceFrom(RingNode a, System.Collections.Generic.IList<RingNode> IntersectPoints, ref CoordinateList b, bool e, RingNode m)
        {
            // Ends the recursion when a node is reached a second time.
            if (a.IsVisited())
            {
                return;
            }

            a.SetVisited(true);
            // IsEntering also sets the visited flag; the node's coordinate is appended before
            // walking on, so each crossing enters the ring once.
            bool entering = this.IsEntering(a, e);
            b.Add(a.GetCoordinate());
            // For Intersection and Difference the walk switches rings when IsEntering is false and
            // stays on the ring it came from when true; e is false for the subject ring. Every
            // other operation, Union included, does the opposite. Arriving from the subject with
            // IsEntering false, Intersection walks the clip ring while Union keeps to the subject
            // ring.
            if (this.GetOperation() == Geometry.Boolean.BooleanOperation.Intersection || this.GetOperation() == Geometry.Boolean.BooleanOperation.Difference)
            {
                if (!entering)
                {
                    if (!e)
                    {
                        this.WalkClip(a, IntersectPoints, ref b, m);
                    }
                    else
                    {
                        this.WalkSubject(a, IntersectPoints, ref b, m);
                    }
                }
                else
                {
                    if (!e)
                    {
                        this.WalkSubject(a, IntersectPoints, ref b, m);
                    }
                    else
                    {
                        this.WalkClip(a, IntersectPoints, ref b, m);
                    }
                }
            }
            else
            {
                if (entering)
                {
                    if (!e)
                    {
                        this.WalkClip(a, IntersectPoints, ref b, m);
                    }
                    else
                    {
                        this.WalkSubject(a, IntersectPoints, ref b, m);
                    }
                }
                else
                {
                    if (!e)
                    {
                        this.WalkSubject(a, IntersectPoints, ref b, m);
                    }
                    else
                    {
                        this.WalkClip(a, IntersectPoints, ref b, m);
                    }
                }
            }
        }

        /// <summary>Walks along the subject ring.</summary>
        /// <param name="a">Current intersection point.</param>
        /// <param name="IntersectPoints">All intersection points.</param>
        /// <param name="b">Result ring being built.</param>
        /// <param name="e">Intersection point the ring started at.</param>
        private void WalkSubject(RingNode a, System.Collections.Generic.IList<RingNode> IntersectPoints, ref CoordinateList b, RingNode e)
        {
            // Walks subject segments forward from the current node's segment, appending segment
            // end points until a usable crossing hands control to TraceFrom or the start node is
            // reached; the recursion depth grows with the number of crossings in one result ring.
            var currentPt = a;

            int count = this.GetSubjectSegments().Count;
            int index = 0;
            System.Collections.Generic.IEnumerable<RingNode> dd = null;
            // The bound lets the index wrap: i runs from the current index to the start node's
            // index plus two laps, and i % count picks the segment. With 6 segments, start at
            // index 4 and current at 5, i runs 5 through 15, visiting 5, 0, 1, 2, 3, 4 and then a
            // second round.
            for (int i = currentPt.GetSubjectIndex(); i < e.GetSubjectIndex() + 2 * count; i++)
            {
                index = i % count;
                // Crossings on this segment other than the current node, compared by reference;
                // the query is evaluated again each time it is enumerated.
                dd = IntersectPoints.Where(o => o.GetSubjectIndex() == index && o != currentPt);
                if (dd == null || dd.Count() == 0)
                {
                    // Closing test: the ring closes when the start node lies within 0.1 of the
                    // stretch from the last appended point to this segment's end, and nothing more
                    // is added. It is skipped when this walk itself began at the start node, so
                    // the first walk never closes at once.
                    if (currentPt != e && SpatialAlgorithms.GeometryAlgorithms.IsPointNearSegment(e.GetCoordinate(), b[b.Count - 1], this.GetSubjectSegments()[index].End, 1E-01) == true)
                    {
                        break;
                    }

                    // No crossing here, so the segment's end vertex joins the ring and the walk
                    // moves on to the next segment.
                    b.Add(this.GetSubjectSegments()[index].End);
                    continue;
                }
                else
                {
                    // num is this segment's direction; a node counts as ahead only when the angle
                    // from the last appended point to it matches num within 0.01 degrees. On
                    // (0,0)-(10,0) with last point (2,0), a node at (5,0) is ahead, while one at
                    // (1,0) points the other way and is passed over.
                    var num = SpatialAlgorithms.GeometryAlgorithms.AngleBetweenDegrees(this.GetSubjectSegments()[index].Start, this.GetSubjectSegments()[index].End);

                    bool same = false;
                    foreach (RingNode node in dd)
                    {
                        // Nodes are tried in list order, which on a subject segment is the
                        // along-segment order from SortIntersections, so the nearest unvisited
                        // node ahead is the one taken.
                        if (Math.Abs((SpatialAlgorithms.GeometryAlgorithms.AngleBetweenDegrees(b[b.Count - 1], node.GetCoordinate()) - num) % 360) < 0.01)
                        {
                            // 未访问的获取相同角度或相同方向
                            if (node.IsVisited() == false)
                            {
                                // If that crossing would close the ring the walk stops without
                                // visiting it; otherwise the ring is handed on at that crossing,
                                // as arriving from the subject ring.
                                if (currentPt != e && SpatialAlgorithms.GeometryAlgorithms.IsPointNearSegment(e.GetCoordinate(), b[b.Count - 1], node.GetCoordinate(), 1E-01) == true)
                                {
                                    // Ring closed.
                                    same = true;
                                    break;
                                }

                                this.TraceFrom(node, IntersectPoints, ref b, false, e);
                                same = true;
                                break;
                            }
                        }
                    }

                    // Every crossing here is behind or already visited, so the segment is treated
                    // like one without crossings.
                    if (!same)
                    {
                        if (currentPt != e && SpatialAlgorithms.GeometryAlgorithms.IsPointNearSegment(e.GetCoordinate(), b[b.Count - 1], this.GetSubjectSegments()[index].End, 1E-01) == true)
                        {
                            break;
                        }

                        b.Add(this.GetSubjectSegments()[index].End);
                        continue;
                    }
                    else
                    {
                        // After a hand-off or a closure the walk ends; the recursive call has
                        // already extended the ring.
                        break;
                    }
                }
            }
        }

        /// <summary>Walks along the clip ring.</summary>
        /// <param name="a">Current intersection point.</param>
        /// <param name="IntersectPoints">All intersection points.</param>
        /// <param name="b">Result ring being built.</param>
        /// <param name="e">Intersection point the ring started at.</param>
        private void WalkClip(RingNode a, System.Collections.Generic.IList<RingNode> IntersectPoints, ref CoordinateList b, RingNode e)
        {
            // Mirror of WalkSubject on the clip segments and clip indices; it hands on with true,
            // so the next TraceFrom decision knows it arrived from the clip ring.
            var currentPt = a;

            int count = this.GetClipSegments().Count;
            bool same = false;
            int index = 0;
            System.Collections.Generic.IEnumerable<RingNode> dd = null;
            // Same wrap-around bound as in WalkSubject, based on clip indices: up to the start
            // node's clip index plus two laps.
            for (int i = currentPt.GetClipIndex(); i < e.GetClipIndex() + 2 * count; i++)
            {
                index = i % count;
                dd = IntersectPoints.Where(o => o.GetClipIndex() == index && o != currentPt);
                if (dd == null || dd.Count() == 0)
                {
                    if (currentPt != e && SpatialAlgorithms.GeometryAlgorithms.IsPointNearSegment(e.GetCoordinate(), b[b.Count - 1], this.GetClipSegments()[index].End, 1E-01) == true)
                    {
                        break;
                    }

                    b.Add(this.GetClipSegments()[index].End);
                    continue;
                }
                else
                {
                    var num = SpatialAlgorithms.GeometryAlgorithms.AngleBetweenDegrees(this.GetClipSegments()[index].Start, this.GetClipSegments()[index].End);
                    foreach (RingNode node in dd)
                    {
                        // Nodes on a clip segment are tried in the list's subject-based order,
                        // since SortIntersections only orders along subject segments; the first
                        // node ahead and unvisited is taken.
                        if (Math.Abs((SpatialAlgorithms.GeometryAlgorithms.AngleBetweenDegrees(b[b.Count - 1], node.GetCoordinate()) - num) % 360) < 0.01)
                        {
                            // 未访问的获取相同角度或相同方向
                            if (node.IsVisited() == false)
                            {
                                if (currentPt != e && SpatialAlgorithms.GeometryAlgorithms.IsPointNearSegment(e.GetCoordinate(), b[b.Count - 1], node.GetCoordinate(), 1E-01) == true)
                                {
                                    // Ring closed.
                                    same = true;
                                    break;
                                }

                                this.TraceFrom(node, IntersectPoints, ref b, true, e);
                                same = true;
                                break;
                            }
                        }
                    }

                    // A true value here is always followed by the break below, so it never carries
                    // over to a later segment.
                    if (!same)
                    {
                        if (currentPt != e && SpatialAlgorithms.GeometryAlgorithms.IsPointNearSegment(e.GetCoordinate(), b[b.Count - 1], this.GetClipSegments()[index].End, 1E-01) == true)
                        {
                            break;
                        }

                        b.Add(this.GetClipSegments()[index].End);
                        continue;
                    }
                    else
                    {
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Decides from the angles of the two crossing segments which ring to follow.
        /// </summary>
        /// <param name="node">Intersection point.</param>
        /// <param name="fromClip">True when coming from the clip ring.</param>
        private bool IsEntering(RingNode node, bool fromClip)
        {
            // Marks the node visited as well, so a node tested here is never traced again.
            node.SetVisited(true);
            Geometry.Segments.Segment clipSegment = this.GetClipSegments()[node.GetClipIndex()];
            Geometry.Segments.Segment subjectSegment = this.GetSubjectSegments()[node.GetSubjectIndex()];
            // Direction angles of the two segments crossing at the node; the difference is taken
            // from the side the walk arrived on, subject minus clip from the subject and clip
            // minus subject from the clip.
            double num1 = SpatialAlgorithms.GeometryAlgorithms.AngleBetweenDegrees(clipSegment.Start, clipSegment.End);
            double num2 = SpatialAlgorithms.GeometryAlgorithms.AngleBetweenDegrees(subjectSegment.Start, subjectSegment.End);
            double num3 = 0;
            if (fromClip == false)
            {
                // C# % keeps the dividend's sign, so num3 lies strictly between -360 and 360.
                num3 = (num2 - num1) % 360;
            }
            else
            {
                num3 = (num1 - num2) % 360;
            }

            // The two intervals are the same directions modulo 360, namely (0, 180], so false
            // means the arriving segment's angle exceeds the other's by more than 0 and at most
            // 180 degrees, and true covers the rest, parallel segments included. From the subject,
            // subject 90 and clip 0 give 90, so false; from the clip the same pair gives -90, so
            // true.
            if ((num3 <= 180 && num3 > 0) || (num3 > -360 && num3 <= -180))
            {
                return false;
            }

            return true;
        }

        /// <summary>Intersection point of both rings.</summary>
        private class RingNode
        {
            /// <summary>Coordinate.</summary>
            private NetTopologySuite.Geometries.Coordinate coordinate;

            /// <summary>Location relative to the other ring.</summary>
            private int location;

            /// <summary>Index of the subject segment.</summary>
            private int subjectIndex;

            /// <summary>Index of the clip segment.</summary>
            private int clipIndex;

            /// <summary>Whether the point was visited.</summary>
            private bool visited;

            /// <summary>
            /// Gets the coordinate.
            /// </summary>
            /// <returns>The coordinate.</returns>
            public NetTopologySuite.Geometries.Coordinate GetCoordinate()
            {
                return this.coordinate;
            }

            /// <summary>
            /// Sets the coordinate.
            /// </summary>
            public void SetCoordinate(NetTopologySuite.Geometries.Coordinate a)
            {
                // Stores the reference as given: crossing nodes hold the fresh Coordinate from
                // AddIntersection, while the scratch nodes in FindIntersections hold the subject
                // segment's own end points.
                this.coordinate = a;
            }

            /// <summary>
            /// Gets the location.
            /// </summary>
            /// <returns>The location.</returns>
            public int GetLocation()
            {
                return this.location;
            }

            /// <summary>
            /// Sets the location.
            /// </summary>
            public void SetLocation(int a)
            {
                // Crossing nodes always get 3 here; the scratch nodes get whatever
                // ClassifyPointInRing returns.
                this.location = a;
            }

            /// <summary>
            /// Gets the subject segment index.
            /// </summary>
            /// <returns>The index.</returns>
            public int GetSubjectIndex()
            {
                return this.subjectIndex;
            }

            /// <summary>
            /// Sets the subject segment index.
            /// </summary>
            public void SetSubjectIndex(int a)
            {
                this.subjectIndex = a;
            }

            /// <summary>
            /// Gets the clip segment index.
            /// </summary>
            /// <returns>The index.</returns>
            public int GetClipIndex()
            {
                return this.clipIndex;
            }

            /// <summary>
            /// Sets the clip segment index.
            /// </summary>
            public void SetClipIndex(int a)
            {
                this.clipIndex = a;
            }

            /// <summary>
            /// Whether the point was visited.
            /// </summary>
            /// <returns>True if visited.</returns>
            public bool IsVisited()
            {
                return this.visited;
            }

            /// <summary>
            /// Marks the point as visited or not.
            /// </summary>
            public void SetVisited(bool a)
            {
                // The visited flag is the state shared by Compute's loop, TraceFrom, IsEntering
                // and both walks; the walks compare nodes by reference, as RingNode defines no
                // equality of its own.
                this.visited = a;
            }
        }
    }
}
