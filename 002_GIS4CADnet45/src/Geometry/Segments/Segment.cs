/*
 * Pairs a start and end Coordinate as two public, mutable fields.
 */
using NetTopologySuite.Geometries;

namespace Geometry.Segments
{
	internal class Segment
	{
		public Coordinate Start;

		public Coordinate End;

		public Segment(Coordinate start, Coordinate end)
		{
			this.Start = start;
			this.End = end;
		}
	}
}
