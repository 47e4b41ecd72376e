/*
 * xUnit tests for erasing: a round eraser through EraseByCircle.Erase, a rectangle built by
 * Utils.FindAreaToErase and handed to EraseByPolygon.Erase, the segment-against-rectangle test
 * Utils.IntersectPolygon, and Utils.PurgeEraserStrokes. Each erase takes the stroke's points with
 * its bounding rect, and the result is checked by positions and by the IsConnectedToNext flags
 * that mark where one piece ends.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using VellaNia.Eraser;
using VelleVioBase;
using Xunit;

namespace VellaNia.Tests
{
    public class EraserTests
    {
        /// <summary>
        /// The bounding rect passed with the stroke that runs along y = 0 from x = 0 to x = 100.
        /// </summary>
        private static readonly Rect LineBounds = new Rect(0, 0, 100, 1);

        /// <summary>
        /// Reads the numbers as x, y pairs; an odd count makes xy[i + 1] run past the end and
        /// throw. Every point comes out connected to the next.
        /// </summary>
        private static List<InkPoint> Stroke(params double[] xy)
        {
            List<InkPoint> points = new List<InkPoint>();
            for (int i = 0; i < xy.Length; i += 2)
                points.Add(new InkPoint(xy[i], xy[i + 1]));
            return points;
        }

        /// <summary>
        /// A radius of 10 around x = 50 removes x 40 to 60. That leaves the pieces 0 to 40 and 60
        /// to 100, so the point at 40 is the only one not connected to the next.
        /// </summary>
        private static void AssertCutAt40And60(EraseResult result)
        {
            Assert.True(result.IsModified);
            Assert.Equal(new[] { new Point(0, 0), new Point(40, 0), new Point(60, 0), new Point(100, 0) },
                result.Result.ToPoints());
            Assert.True(result.Result[0].IsConnectedToNext);
            Assert.False(result.Result[1].IsConnectedToNext);
            Assert.True(result.Result[2].IsConnectedToNext);
        }

        [Fact]
        public void CircleThroughTheMiddleCutsTheStrokeInTwo()
        {
            // The circle meets the line at 50 - 10 and 50 + 10.
            AssertCutAt40And60(EraseByCircle.Erase(Stroke(0, 0, 100, 0), new Point(50, 0), 10, LineBounds));
        }

        [Fact]
        public void CircleRemovesASegmentWhollyInsideAndMovesTheStartOfTheNext()
        {
            // Both ends of the first segment lie 5 from the centre, inside radius 8, so the
            // segment goes. The second segment leaves the circle where 5² + y² = 8², so y = √39 ≈
            // 6.24.
            EraseResult result = EraseByCircle.Erase(Stroke(0, 0, 10, 0, 10, 100), new Point(5, 0), 8,
                new Rect(0, 0, 10, 100));

            Assert.True(result.IsModified);
            Assert.Equal(new[] { new Point(10, Math.Sqrt(39)), new Point(10, 100) }, result.Result.ToPoints());
        }

        [Fact]
        public void CircleThatMissesLeavesTheStrokeAlone()
        {
            List<InkPoint> points = Stroke(0, 0, 100, 100);
            Rect bounds = new Rect(0, 0, 100, 100);

            // The boxes overlap, but the line passes about 14 units from the centre.
            Assert.False(EraseByCircle.Erase(points, new Point(60, 40), 10, bounds).IsModified);
            // The circle's box lies far from the stroke's box.
            Assert.False(EraseByCircle.Erase(points, new Point(500, 500), 10, bounds).IsModified);
            // A radius of 0 erases nothing, even with the centre on the line.
            Assert.False(EraseByCircle.Erase(points, new Point(50, 50), 0, bounds).IsModified);
            // The list passed in still holds its two points after the three calls.
            Assert.Equal(2, points.Count);
        }

        [Fact]
        public void CircleErasesAOnePointStrokeInsideItsSquare()
        {
            // (8,8) is outside the circle but inside its bounding square.
            EraseResult result = EraseByCircle.Erase(Stroke(8, 8), new Point(0, 0), 10, new Rect(8, 8, 1, 1));
            Assert.True(result.IsModified);
            // The only point is erased, so nothing is left.
            Assert.Empty(result.Result);

            // (12, 0) lies outside the square from -10 to 10, so it is kept.
            Assert.False(EraseByCircle.Erase(Stroke(12, 0), new Point(0, 0), 10, new Rect(12, 0, 1, 1)).IsModified);
        }

        [Fact]
        public void EraserPathCutsTheStrokeInTwo()
        {
            // A width of 10 puts the rectangle's sides 10 to each side of the path, at x 40 and
            // 60. Its ends stay at the path's ends, y -10 and 10.
            List<Point> area = Utils.FindAreaToErase(new Point(50, -10), new Point(50, 10), 10);

            Assert.Equal(new[] { new Point(40, -10), new Point(60, -10), new Point(60, 10), new Point(40, 10) }, area);
            // The polygon removes the same span as the circle in the first test.
            AssertCutAt40And60(EraseByPolygon.Erase(Stroke(0, 0, 100, 0), area, LineBounds));
        }

        [Fact]
        public void IntersectPolygonClassifiesSegments()
        {
            // The corners run in order around the square x 40..60, y -10..10.
            Point p1 = new Point(40, -10), p2 = new Point(60, -10), p3 = new Point(60, 10), p4 = new Point(40, 10);
            Point one = new Point(), two = new Point();

            // Both ends lie inside, so no crossing point is checked.
            Assert.Equal(Utils.IntersectCode.BOTH_INSIDE,
                Utils.IntersectPolygon(p1, p2, p3, p4, new Point(45, 0), new Point(55, 0), ref one, ref two));

            Assert.Equal(Utils.IntersectCode.START_INSIDE,
                Utils.IntersectPolygon(p1, p2, p3, p4, new Point(50, 0), new Point(100, 0), ref one, ref two));
            // The segment leaves through the right side, x = 60.
            Assert.Equal(new Point(60, 0), one);

            Assert.Equal(Utils.IntersectCode.END_INSIDE,
                Utils.IntersectPolygon(p1, p2, p3, p4, new Point(0, 5), new Point(50, 5), ref one, ref two));
            // The segment enters through the left side, x = 40.
            Assert.Equal(new Point(40, 5), one);
            // The start is level with the top edge but left of it, so it is no crossing.
            Assert.Equal(Utils.IntersectCode.END_INSIDE,
                Utils.IntersectPolygon(p1, p2, p3, p4, new Point(30, -10), new Point(50, 0), ref one, ref two));
            // Along (30,-10)-(50,0), y rises 0.5 for each unit of x, so it crosses x = 40 at y =
            // -5.
            Assert.Equal(new Point(40, -5), one);

            // Crossing from the right: the first crossing returned is the one nearer the start.
            Assert.Equal(Utils.IntersectCode.INTERSECT_TWICE,
                Utils.IntersectPolygon(p1, p2, p3, p4, new Point(100, 0), new Point(0, 0), ref one, ref two));
            Assert.Equal(new Point(60, 0), one);
            Assert.Equal(new Point(40, 0), two);

            // The whole segment lies above the square, at y = 20.
            Assert.Equal(Utils.IntersectCode.NO_INTERSECT,
                Utils.IntersectPolygon(p1, p2, p3, p4, new Point(0, 20), new Point(100, 20), ref one, ref two));
        }

        [Fact]
        public void PurgeDropsLonePointsAndALeftoverPoint()
        {
            List<InkPoint> points = Stroke(0, 0, 10, 0, 20, 0, 30, 0, 40, 0, 50, 0);
            // This splits the stroke into the pieces [0], [1, 2], [3] and [4, 5]; the expected
            // result drops the two one-point pieces, at x 0 and 30.
            foreach (int lone in new[] { 0, 2, 3 })
            {
                // InkPoint is a struct, so the changed copy has to be written back into the list.
                InkPoint point = points[lone];
                point.IsConnectedToNext = false;
                points[lone] = point;
            }

            Utils.PurgeEraserStrokes(points);

            Assert.Equal(new[] { new Point(10, 0), new Point(20, 0), new Point(40, 0), new Point(50, 0) }, points.ToPoints());

            // With its first point not connected, this stroke is two one-point pieces, and both
            // go.
            List<InkPoint> leftover = Stroke(0, 0, 10, 0);
            InkPoint first = leftover[0];
            first.IsConnectedToNext = false;
            leftover[0] = first;
            Utils.PurgeEraserStrokes(leftover);
            Assert.Empty(leftover);
        }
    }
}
