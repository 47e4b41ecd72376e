namespace VelleVioBase
{
    using System;
    using System.Windows;

    /// <summary>
    /// One input point of a stroke: its position, when it was taken and whether a segment runs
    /// from it to the next point.
    /// </summary>
    public struct InkPoint
    {
        /// <summary>
        /// The "no point yet" value; IsEmpty tells it apart from a real point.
        /// </summary>
        public static readonly InkPoint Empty = new InkPoint();

        private bool _isSet;

        /// <summary>
        /// A point stamped with DateTime.Now.Ticks, the clock and unit that Ink compares its first point with.
        /// </summary>
        public InkPoint(double x, double y)
            : this(x, y, DateTime.Now.Ticks, 0)
        {
        }

        /// <summary>
        /// A point stamped with DateTime.Now.Ticks, as InkPoint(double, double).
        /// </summary>
        public InkPoint(Point point)
            : this(point.X, point.Y)
        {
        }

        /// <param name="timestamp">Time of the point as given: the ink layer's event time, which PointRemover takes in milliseconds.</param>
        /// <param name="pressure">Pen pressure; it is not kept.</param>
        public InkPoint(double x, double y, long timestamp, int pressure)
            : this()
        {
            X = x;
            Y = y;
            Timestamp = timestamp;
            IsConnectedToNext = true;
            _isSet = true;
        }

        public double X { get; set; }

        public double Y { get; set; }

        public long Timestamp { get; set; }

        /// <summary>
        /// True when a segment runs from this point to the next one; false ends a piece.
        /// </summary>
        public bool IsConnectedToNext { get; set; }

        public Point PointData
        {
            get { return new Point(X, Y); }
        }

        public bool IsEmpty()
        {
            return !_isSet;
        }

        public static implicit operator Point(InkPoint point)
        {
            return point.PointData;
        }

        public static bool operator ==(InkPoint a, InkPoint b)
        {
            return a.Equals(b);
        }

        public static bool operator !=(InkPoint a, InkPoint b)
        {
            return !a.Equals(b);
        }

        public override bool Equals(object obj)
        {
            if (!(obj is InkPoint))
                return false;
            InkPoint other = (InkPoint)obj;
            return X == other.X && Y == other.Y && Timestamp == other.Timestamp
                && IsConnectedToNext == other.IsConnectedToNext
                && _isSet == other._isSet;
        }

        public override int GetHashCode()
        {
            return X.GetHashCode() ^ (Y.GetHashCode() * 31) ^ Timestamp.GetHashCode();
        }
    }
}
