/*
 * Tests of the Matrix and point-list extension methods. They cover transforming points, dividing
 * coordinates while turning Points into InkPoints, and averaging points.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using VelleVioBase;
using Xunit;

namespace VellaNia.Tests
{
    public class ExtensionsTests
    {
        [Fact]
        public void TransformAppliesTheMatrixToEachPoint()
        {
            // Scale by 2 and shift x by 10: (1,1) becomes (12,2) and (2,3) becomes (14,6).
            Matrix matrix = new Matrix(2, 0, 0, 2, 10, 0);
            List<InkPoint> points = new List<InkPoint> { new InkPoint(1, 1), new InkPoint(2, 3) };

            Assert.Equal(new[] { new Point(12, 2), new Point(14, 6) }, matrix.Transform(points));
            // An empty list gives null, not an empty array.
            Assert.Null(matrix.Transform(new List<InkPoint>()));
        }

        [Fact]
        public void ToInkPointsWithDivideLeavesAZeroDivisorAxisUnscaled()
        {
            // x has divisor 0 and stays 10, while y becomes 20 / 4 = 5.
            List<InkPoint> result = new List<Point> { new Point(10, 20) }.ToInkPointsWithDivide(0, 4).ToList();

            Assert.Equal(new Point(10, 5), result.Single().PointData);
        }

        [Fact]
        public void AveragePointOfNoPointsIsTheOrigin()
        {
            Assert.Equal(new Point(0, 0), new Point[0].AveragePoint());
            // (0 + 2 + 4) / 3 = 2 and (0 + 4 + 8) / 3 = 4.
            Assert.Equal(new Point(2, 4), new[] { new Point(0, 0), new Point(2, 4), new Point(4, 8) }.AveragePoint());
        }
    }
}
