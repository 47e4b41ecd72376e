// Stand-in for the shape recognition engine, an outside product that these machines lack. It is
// not that engine: it recognises one ellipse, rectangle or line from the strokes' own points, in
// the result format that HWRUtils documents. The example hands it to HWRUtils.
namespace VellaNia.Stubs
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Linq;
    using System.Windows;

    /// <summary>
    /// Plain shape recognition engine: an ellipse for a closed stroke whose points lie near the
    /// ellipse inscribed in their bounding box, that box for any other closed stroke, and a line
    /// from first to last point for an open one.
    /// </summary>
    public class ShapeRecognitionEngine : IShapeRecognitionEngine
    {
        /// <summary>
        /// Share of the bounding box's larger side within which a stroke counts as closed, and
        /// share of the radius by which a point may lie outside the ellipse.
        /// </summary>
        private const double Tolerance = 0.2;

        private readonly List<Point> _points = new List<Point>();

        public bool IsAvailable()
        {
            return true;
        }

        public bool StartSession()
        {
            _points.Clear();
            return true;
        }

        public bool AddStrokes(List<InkBase> strokes)
        {
            foreach (InkBase stroke in strokes)
            {
                Point[] points = stroke.TransformedPoints;
                if (points != null)
                    _points.AddRange(points);
            }
            return true;
        }

        public string GetResult()
        {
            if (_points.Count < 2)
                return string.Empty;

            Point first = _points[0];
            Point last = _points[_points.Count - 1];
            double left = _points.Min(p => p.X), right = _points.Max(p => p.X);
            double top = _points.Min(p => p.Y), bottom = _points.Max(p => p.Y);
            double halfWidth = (right - left) / 2, halfHeight = (bottom - top) / 2;
            double centerX = left + halfWidth, centerY = top + halfHeight;

            if ((last - first).Length > Tolerance * 2 * Math.Max(halfWidth, halfHeight))
                return Format("polyline", first.X, first.Y, last.X, last.Y);

            // A flat box gives NaN here, which fails the test and makes the stroke a rectangle.
            bool nearEllipse = _points.All(p =>
                Math.Sqrt(Math.Pow((p.X - centerX) / halfWidth, 2) + Math.Pow((p.Y - centerY) / halfHeight, 2)) <= 1 + Tolerance);
            if (nearEllipse)
            {
                return Format("ellipse", centerX, centerY, Math.Max(halfWidth, halfHeight), Math.Min(halfWidth, halfHeight),
                    halfWidth > halfHeight ? 0 : Math.PI / 2, 0, 2 * Math.PI);
            }
            return Format("polyline", left, top, right, top, right, bottom, left, bottom, left, top);
        }

        public void EndSession()
        {
            _points.Clear();
        }

        public void Uninitialize()
        {
            _points.Clear();
        }

        private static string Format(string shape, params double[] values)
        {
            return shape + " " + string.Join(" ", values.Select(v => v.ToString("R", CultureInfo.InvariantCulture)));
        }
    }
}
