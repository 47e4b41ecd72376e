using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using VelleVioBase;

namespace VellaNia
{
    /// <summary>
    /// Extensions
    /// </summary>
    public static class Extensions
    {
        /// <summary>
        /// Transforms the specified [points] using [matrix].
        /// </summary>
        /// <param name="matrix">The matrix.</param>
        /// <param name="inkPoints">The Ink points.</param>
        /// <returns></returns>
        public static Point[] Transform(this Matrix matrix, List<InkPoint> inkPoints)
        {
            // Returns null when the list is null or empty, so callers must check the result before
            // using it.
            Point[] lstPoint = null;
            if (inkPoints != null)
            {

                // ToPointArray returns null for an empty list; the check below skips the transform
                // in that case.
                lstPoint = inkPoints.ToPointArray();

                if (lstPoint != null)
                {
                    // Matrix.Transform on an array rewrites the elements in place, so the
                    // transformed array is the one returned.
                    matrix.Transform(lstPoint);
                }
            }
            return lstPoint;
        }

        /// <summary>
        /// Transforms the specified WPF point using [matrix].
        /// </summary>
        /// <param name="matrix">The matrix.</param>
        /// <param name="inkPoint">The Ink point.</param>
        /// <returns></returns>
        public static Point Transform(this Matrix matrix, InkPoint inkPoint)
        {
            // Uses PointData rather than X and Y, so the result matches what ToPoints and the
            // other overloads read.
            return matrix.Transform(inkPoint.PointData);
        }

        /// <summary>
        /// Transforms the ink points to array of points.
        /// </summary>
        /// <param name="points">The Ink points.</param>
        /// <returns></returns>
        public static Point[] ToPointArray(this List<InkPoint> points)
        {
            Point[] pArray = null;
            // An empty list gives null rather than an empty array, and a null list throws here.
            if (points.Count > 0)
            {
                pArray = points.ToPoints().ToArray();
            }

            return pArray;
        }

        /// <summary>
        /// Transforms ink points to list of points.
        /// </summary>
        /// <param name="inkPoints">The Ink points.</param>
        /// <returns></returns>
        public static List<Point> ToPoints(this List<InkPoint> inkPoints)
        {
            List<Point> lstPoint = new List<Point>();
            foreach (InkPoint lPoint in inkPoints)
            {
                lstPoint.Add(lPoint.PointData);
            }
            return lstPoint;
        }

        /// <summary>
        /// Clones the specified list.
        /// </summary>
        /// <param name="list">The list.</param>
        /// <returns></returns>
        public static List<InkBase> Clone(this List<InkBase> list)
        {
            // Shallow copy: the new list shares the same InkBase instances, so changing a stroke
            // through either list affects both.
            return new List<InkBase>(list);
        }


        /// <summary>
        /// Transforms the particular array of points to another array of points with input multiply values.
        /// </summary>
        /// <param name="points">The points.</param>
        /// <param name="xVal">The x val.</param>
        /// <param name="yVal">The y val.</param>
        /// <returns></returns>
        public static IEnumerable<Point> ToPointsWithMultiply(this Point[] points, double xVal, double yVal)
        {
            foreach (Point p in points)
            {
                // Evaluated lazily; the scaling runs only when the result is enumerated.
                yield return new Point(p.X * xVal, p.Y * yVal);
            }
        }

        /// <summary>
        /// Transforms the ink points to points with multiply.
        /// </summary>
        /// <param name="inkPoints">The Ink points.</param>
        /// <param name="xVal">The x val.</param>
        /// <param name="yVal">The y val.</param>
        /// <returns></returns>
        public static IEnumerable<Point> ToPointsWithMultiply(this List<InkPoint> inkPoints, double xVal, double yVal)
        {
            foreach (InkPoint p in inkPoints)
            {
                yield return new Point(p.X * xVal, p.Y * yVal);
            }
        }

        /// <summary>
        /// Transforms the Points to Ink points with divide.
        /// </summary>
        /// <param name="points">The points.</param>
        /// <param name="xVal">The x val.</param>
        /// <param name="yVal">The y val.</param>
        /// <returns></returns>
        public static IEnumerable<InkPoint> ToInkPointsWithDivide(this List<Point> points, double xVal, double yVal)
        {


            // A zero divisor is treated as 1, so that axis passes through unscaled instead of
            // producing infinity or NaN.
            double x = xVal != 0 ? xVal : 1;
            double y = yVal != 0 ? yVal : 1;

            foreach (Point p in points)
            {
                yield return new InkPoint(p.X / x, p.Y / y);
            }
        }

        /// <summary>
        /// Centers the point with a rectangular bounds.
        /// </summary>
        /// <param name="rect">The rect.</param>
        /// <returns></returns>
        public static Point CenterPoint(this Rect rect)
        {
            // Midpoint of the bounds; for Left 10 and Right 30 the X is 20.
            return new Point((rect.Left + rect.Right) / 2,
                              (rect.Top + rect.Bottom) / 2);
        }

        /// <summary>
        /// Averages the points.
        /// </summary>
        /// <param name="pts">The PTS.</param>
        /// <returns></returns>
        public static Point AveragePoint(this IEnumerable<Point> pts)
        {
            double ptX = 0;
            double ptY = 0;
            int i = 0;
            foreach (Point pt in pts) //internal points
            {
                ptX += pt.X;
                ptY += pt.Y;
                i++;
            }
            // An empty sequence gives the origin (0,0) instead of dividing by zero, so callers
            // cannot tell "no points" from a real average at the origin.
            if (i == 0)
            {
                return new Point();
            }

            // For (0,0), (2,4) and (4,8) the average is (2,4).
            return new Point(ptX / i, ptY / i);
        }


    }
}
