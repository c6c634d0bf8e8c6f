// GISSaaS.Coord, the vendor's coordinate library: a point compared by value
namespace GISSaaS.Coord
{
    /// <summary>
    /// Immutable point compared by exact X, Y and Z, which lets it serve as a SamePoints key.
    /// </summary>
    public class Point
    {
        public Point(double x, double y) : this(x, y, 0)
        {
        }

        public Point(double x, double y, double z)
        {
            X = x;
            Y = y;
            Z = z;
        }

        public double X { get; private set; }

        public double Y { get; private set; }

        public double Z { get; private set; }

        /// <summary>
        /// Z takes part, so (1, 2) equals (1, 2, 0) but not (1, 2, 0.001).
        /// </summary>
        public override bool Equals(object obj)
        {
            Point other = obj as Point;
            return other != null && other.X == X && other.Y == Y && other.Z == Z;
        }

        /// <summary>
        /// Built from the same three values as Equals, so points that are equal there hash alike.
        /// </summary>
        public override int GetHashCode()
        {
            return X.GetHashCode() ^ (Y.GetHashCode() * 31) ^ (Z.GetHashCode() * 17);
        }
    }
}
