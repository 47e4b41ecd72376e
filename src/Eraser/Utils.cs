/*
 * Geometry and list helpers for erasing parts of ink strokes. A stroke is a list of InkPoint in
 * which IsConnectedToNext marks whether a point joins the one after it. The list methods cut, trim
 * or drop points mainly by setting those flags, and PurgeEraserStrokes then removes points that no
 * longer join anything. On the geometry side, FindAreaToErase builds the eraser's swept quad, and
 * IntersectPolygon classifies a segment against that quad using IsInPolygon and
 * PointOfLineSegmentIntersection. Both share the 0.0001 tolerance of Near.
 */
namespace VellaNia.Eraser
{
    using VelleVioBase;
    using System;
    using System.Collections.Generic;
    using System.Windows;

    /// <summary>
    /// Holds no state; the list methods change the caller's list in place.
    /// </summary>
    public static class Utils
    {
        public static bool IsConnected(List<InkPoint> points, int i)
        {
            // The last index also gives false, since it has no next point, whatever its own flag
            // says; out-of-range indices give false rather than throwing.
            if (i < 0 || i >= points.Count - 1)
            {
                return false;
            }
            return (points[i]).IsConnectedToNext;
        }

        public static void RemoveEntireSegment(List<InkPoint> points, int iSegmentStartIndex)
        {
            // Only the one point at the index is removed; later points shift down by one, so
            // indices held past it become stale.
            points.RemoveAt(iSegmentStartIndex);
        }

        public static bool IsBetween(Point ptTest, Point ptOne, Point ptTwo)
        {
            // Accepts ptTest when it is no farther from either end than the ends are from each
            // other, using squared lengths so no square root is taken. The region is lens-shaped,
            // not a line: with ends (0,0) and (4,0), squared length 16, the point (2,3) is 13 from
            // each end and passes.
            double segmentLengthSquared = ((ptOne.X - ptTwo.X) * (ptOne.X - ptTwo.X)) + ((ptOne.Y - ptTwo.Y) * (ptOne.Y - ptTwo.Y));
            if (((ptOne.X - ptTest.X) * (ptOne.X - ptTest.X)) + ((ptOne.Y - ptTest.Y) * (ptOne.Y - ptTest.Y)) > segmentLengthSquared)
            {
                return false;
            }
            return (((ptTwo.X - ptTest.X) * (ptTwo.X - ptTest.X)) + ((ptTwo.Y - ptTest.Y) * (ptTwo.Y - ptTest.Y))) <= segmentLengthSquared;
        }

        public static void SplitSegment(List<InkPoint> points, int iStartPointIndex, Point ptBreak, Point ptEndBreak)
        {
            // Two points go in right after the start: ptBreak ends the kept part with no link
            // onward, and ptEndBreak starts the rest, joined to the old next point. The start's
            // flag is untouched, so only ptBreak to ptEndBreak becomes a gap.
            InkPoint item = new InkPoint(ptBreak.X, ptBreak.Y) {
                IsConnectedToNext = false
            };
            points.Insert(iStartPointIndex + 1, item);
            item = new InkPoint(ptEndBreak.X, ptEndBreak.Y) {
                IsConnectedToNext = true
            };
            // Index +2 relies on the first insert already sitting at +1.
            points.Insert(iStartPointIndex + 2, item);
        }

        public static void ReplaceSegmentStart(List<InkPoint> points, int iSegmentStartIndex, Point ptNewStart)
        {
            InkPoint item = new InkPoint(ptNewStart.X, ptNewStart.Y) {
                IsConnectedToNext = true
            };
            // Overwritten rather than inserted, so the list length is unchanged.
            points[iSegmentStartIndex] = item;
            if (iSegmentStartIndex != 0)
            {
                // Unlinking the previous point opens a gap before the new start; the copy is
                // written back, which matters if InkPoint is a value type.
                InkPoint previous = points[iSegmentStartIndex - 1];
                previous.IsConnectedToNext = false;
                points[iSegmentStartIndex - 1] = previous;
            }
        }

        public static void ReplaceSegmentEnd(List<InkPoint> points, int iSegmentEndIndex, Point ptNewEnd)
        {
            InkPoint item = new InkPoint(ptNewEnd.X, ptNewEnd.Y) {
                IsConnectedToNext = false
            };
            // Removing and reinserting at one index swaps the point in place; the new end has no
            // link onward, so the stroke stops here even if points follow.
            points.RemoveAt(iSegmentEndIndex);
            points.Insert(iSegmentEndIndex, item);
        }

        public static void PurgeEraserStrokes(List<InkPoint> points)
        {
            // Leading points that do not link forward are dropped; a lone remaining point goes
            // too, since IsConnected is false for the last index.
            while ((points.Count > 0) && !IsConnected(points, 0))
            {
                points.RemoveAt(0);
            }
            for (int i = 1; i < points.Count; i++)
            {
                // A point stays only if the previous point links into it or it links onward; i
                // steps back after a removal so the point that slid into slot i is tested.
                // Example: flags F,T,F,F,T,F on A..F remove A first, then D, leaving B-C and E-F.
                if (!IsConnected(points, i - 1) && !IsConnected(points, i))
                {
                    points.RemoveAt(i);
                    i--;
                }
            }
            if (points.Count == 1)
            {
                points.Clear();
            }
        }

        private static Rect GetBounds(List<Point> pointArray, uint strokeWidth)
        {
            double minX = double.MaxValue;
            double maxX = double.MinValue;
            double minY = double.MaxValue;
            double maxY = double.MinValue;
            foreach (Point point in pointArray)
            {
                minX = Math.Min(minX, point.X);
                maxX = Math.Max(maxX, point.X);
                minY = Math.Min(minY, point.Y);
                maxY = Math.Max(maxY, point.Y);
            }
            // Half the stroke width pads each side; strokeWidth / 2 is uint integer division, so
            // odd widths round down.
            return new Rect(minX - (strokeWidth / 2), minY - (strokeWidth / 2), (maxX - minX) + strokeWidth, (maxY - minY) + strokeWidth);
        }

        public static Rect GetBoundForPoints(List<Point> points)
        {
            if ((points == null) || (points.Count == 0))
            {
                return Rect.Empty;
            }
            Rect bounds = GetBounds(points, 0);
            // One point, or points on a single vertical or horizontal line, give a zero size,
            // raised to 1 so the rectangle has area; the single point (3,4) gives (3,4,1,1).
            if (bounds.Width == 0.0)
            {
                bounds.Width = 1.0;
            }
            if (bounds.Height == 0.0)
            {
                bounds.Height = 1.0;
            }
            return bounds;
        }

        public static bool IsInPolygon(Point P1, Point P2, Point P3, Point P4, Point T1, bool bIncludeEdge = false)
        {
            // A point is inside a convex quad when it is on one side of all four edges; accepting
            // all-left or all-right lets either winding work. Edges run P1-P2, P2-P3, P3-P4,
            // P4-P1, so corners must be given in order around the shape.
            bool leftOfFirst = IsToTheLeft(P1, P2, T1);
            bool leftOfSecond = IsToTheLeft(P2, P3, T1);
            bool leftOfThird = IsToTheLeft(P3, P4, T1);
            bool leftOfFourth = IsToTheLeft(P4, P1, T1);
            bool allLeft = leftOfFirst && leftOfSecond && leftOfThird && leftOfFourth;
            bool allRight = !leftOfFirst && !leftOfSecond && !leftOfThird && !leftOfFourth;
            // Mixed sides with bIncludeEdge set fall back to an edge test of thickness 1.
            if (!allLeft && !allRight && bIncludeEdge)
            {
                List<Point> pPolygonPoints = new List<Point>();
                pPolygonPoints.Add(P1);
                pPolygonPoints.Add(P2);
                pPolygonPoints.Add(P3);
                pPolygonPoints.Add(P4);
                return IsPointOnPolygonEdge(pPolygonPoints, T1);
            }
            return allLeft || allRight;
        }

        public static bool Near(double a, double b)
        {
            // The tolerance is absolute, not scaled to the values.
            return (Math.Abs(a - b) < 0.0001);
        }

        public static bool IsToTheLeft(Point L1, Point L2, Point ptTest)
        {
            // Left is judged for travel from L1 to L2 with Y growing upward; points exactly on the
            // line count as left in every branch.
            if (Near(L1.X, L2.X))
            {
                if (L1.Y < L2.Y)
                {
                    return (L1.X >= ptTest.X);
                }
                return (L1.X <= ptTest.X);
            }
            double slope = (L2.Y - L1.Y) / (L2.X - L1.X);
            // A slope within 0.0001 of zero is taken as horizontal, which also keeps the division
            // by slope below from blowing up.
            if (Near(slope, 0.0))
            {
                if (L1.X < L2.X)
                {
                    return (L1.Y <= ptTest.Y);
                }
                return (L1.Y >= ptTest.Y);
            }
            double intercept = L1.Y - (slope * L1.X);
            // xAtTestY is the line's X at the test point's height; the comparison flips with
            // direction and slope sign. Example: L1 (0,0), L2 (2,2), test (0,1) give xAtTestY 1,
            // at least 0, so true.
            double xAtTestY = (ptTest.Y - intercept) / slope;
            if (L1.X < L2.X)
            {
                if (slope < 0.0)
                {
                    return xAtTestY <= ptTest.X;
                }
                return xAtTestY >= ptTest.X;
            }
            if (slope < 0.0)
            {
                return xAtTestY >= ptTest.X;
            }
            return xAtTestY <= ptTest.X;
        }

        public static bool IsPointOnPolygonEdge(List<Point> pPolygonPoints, Point testPoint)
        {
            // Starting at the last point makes the first edge the closing one, so every side is
            // checked; an empty list throws on index -1.
            Point ptSeg = pPolygonPoints[pPolygonPoints.Count - 1];
            for (int i = 0; i < pPolygonPoints.Count; i++)
            {
                Point ptSeg1 = ptSeg;
                ptSeg = pPolygonPoints[i];
                if (PointOnLine(testPoint, ptSeg1, ptSeg, 1))
                {
                    return true;
                }
            }
            return false;
        }

        public static bool PointOnLine(Point ptTest, Point ptSeg1, Point ptSeg2, int iThickness)
        {
            // Width and height are read before Inflate so the angle uses the segment's own extent.
            Rect rect = new Rect(ptSeg1, ptSeg2);
            double width = rect.Width;
            double height = rect.Height;
            rect.Inflate(iThickness / 2.0, iThickness / 2.0);
            if (!rect.Contains(ptTest))
            {
                return false;
            }
            // Near-vertical or near-horizontal segments rely on the inflated box alone, which also
            // avoids dividing by zero below.
            if (Near(ptSeg1.X, ptSeg2.X) || Near(ptSeg1.Y, ptSeg2.Y))
            {
                return true;
            }
            double slope = (ptSeg2.Y - ptSeg1.Y) / (ptSeg2.X - ptSeg1.X);
            double intercept = ptSeg1.Y - (slope * ptSeg1.X);
            double testIntercept = ptTest.Y - (slope * ptTest.X);
            // Points are compared by y-intercept: half the thickness over sin(atan(width/height))
            // is the vertical half-height of the band. Example: (0,0) to (2,2), thickness 1, gives
            // about 0.707, so (1,1.5), intercept 0.5, is on the line.
            double angle = Math.Atan(width / height);
            double offset = (iThickness / 2.0) / Math.Sin(angle);
            double upperIntercept = intercept + offset;
            double lowerIntercept = intercept - offset;
            return ((testIntercept <= upperIntercept) && (testIntercept >= lowerIntercept));
        }

        public static IntersectCode IntersectPolygon(Point P1, Point P2, Point P3, Point P4, Point L1, Point L2, ref Point ptReturnOne, ref Point ptReturnTwo)
        {
            // Edges are excluded, so an endpoint on a side counts as outside.
            bool startInside = IsInPolygon(P1, P2, P3, P4, L1, false);
            bool endInside = IsInPolygon(P1, P2, P3, P4, L2, false);
            // Both ends inside leaves the returned points untouched.
            if (startInside && endInside)
            {
                return IntersectCode.BOTH_INSIDE;
            }
            int count = 0;
            // Sides are tried in order; the first crossing goes to ptReturnOne, the second to
            // ptReturnTwo, and later sides are skipped once two are found.
            if (PointOfLineSegmentIntersection(P1, P2, L1, L2, ref ptReturnOne))
            {
                count += 1;
            }
            bool found = ((count == 0) ? PointOfLineSegmentIntersection(P2, P3, L1, L2, ref ptReturnOne) : PointOfLineSegmentIntersection(P2, P3, L1, L2, ref ptReturnTwo));
            if (found)
            {
                count += 1;
            }
            if (count < 2)
            {
                found = ((count == 0) ? PointOfLineSegmentIntersection(P3, P4, L1, L2, ref ptReturnOne) : PointOfLineSegmentIntersection(P3, P4, L1, L2, ref ptReturnTwo));
                if (found)
                {
                    count += 1;
                }
            }
            if (count < 2)
            {
                found = ((count == 0) ? PointOfLineSegmentIntersection(P4, P1, L1, L2, ref ptReturnOne) : PointOfLineSegmentIntersection(P4, P1, L1, L2, ref ptReturnTwo));
                if (found)
                {
                    count++;
                }
            }
            if (!startInside && !endInside)
            {
                if (count == 0)
                {
                    return IntersectCode.NO_INTERSECT;
                }
                if (count == 2)
                {
                    // Squared distances order the hits nearest L1 first: L1 (0,0) with hits (5,0)
                    // then (2,0) gives 25 and 4, so they swap.
                    double distanceOne = ((L1.X - ptReturnOne.X) * (L1.X - ptReturnOne.X)) + ((L1.Y - ptReturnOne.Y) * (L1.Y - ptReturnOne.Y));
                    double distanceTwo = ((L1.X - ptReturnTwo.X) * (L1.X - ptReturnTwo.X)) + ((L1.Y - ptReturnTwo.Y) * (L1.Y - ptReturnTwo.Y));
                    if (distanceOne > distanceTwo)
                    {
                        Point temp = new Point(ptReturnOne.X, ptReturnOne.Y);
                        ptReturnOne.X = ptReturnTwo.X;
                        ptReturnOne.Y = ptReturnTwo.Y;
                        ptReturnTwo.X = temp.X;
                        ptReturnTwo.Y = temp.Y;
                    }
                    return IntersectCode.INTERSECT_TWICE;
                }
            }
            if (count == 0)
            {
                return IntersectCode.NO_INTERSECT;
            }
            if (startInside)
            {
                return IntersectCode.START_INSIDE;
            }
            return IntersectCode.END_INSIDE;
        }

        public static bool PointOfLineSegmentIntersection(Point P1, Point P2, Point L1, Point L2, ref Point ptReturn)
        {
            // Both segments are ordered by X so the range tests can use P1.X..P2.X and L1.X..L2.X
            // directly; Point is a value type, so the caller's points keep their order.
            if (P1.X > P2.X)
            {
                Point temp = P1;
                P1 = P2;
                P2 = temp;
            }
            if (L1.X > L2.X)
            {
                Point temp = L1;
                L1 = L2;
                L2 = temp;
            }
            double minPY = Math.Min(P1.Y, P2.Y);
            double maxPY = Math.Max(P1.Y, P2.Y);
            double minLY = Math.Min(L1.Y, L2.Y);
            double maxLY = Math.Max(L1.Y, L2.Y);
            // Segments whose bounding boxes do not overlap cannot meet.
            if (P2.X < L1.X || P1.X > L2.X || minLY > maxPY || minPY > maxLY)
            {
                return false;
            }
            if (Near(P1.X, P2.X) && Near(L1.X, L2.X) && !Near(L1.X, P1.X))
            {
                return false;
            }
            if (Near(L1.X, L2.X))
            {
                // A vertical L swaps roles with P, so the vertical case is handled at the end;
                // both stay ordered by X.
                Point oldP1 = P1;
                P1 = L1;
                L1 = oldP1;
                Point oldL2 = L2;
                L2 = P2;
                P2 = oldL2;
            }
            // For a horizontal P, an end of L at that height and within P's X range is taken as the
            // crossing.
            if (Near(P1.Y, P2.Y))
            {
                if (Near(L1.Y, P1.Y) && (L1.X >= P1.X) && (L1.X <= P2.X))
                {
                    ptReturn.X = L1.X;
                    ptReturn.Y = L1.Y;
                    return true;
                }
                if (Near(L2.Y, P1.Y) && (L2.X >= P1.X) && (L2.X <= P2.X))
                {
                    ptReturn.X = L2.X;
                    ptReturn.Y = L2.Y;
                    return true;
                }
            }
            // L can still be vertical here only when both segments were vertical at one X, which
            // gives false.
            if (Near(L1.X, L2.X))
            {
                return false;
            }
            double lineSlope = (L2.Y - L1.Y) / (L2.X - L1.X);
            double lineIntercept = L1.Y - (lineSlope * L1.X);
            if (P1.X != P2.X)
            {
                double segmentSlope = (P2.Y - P1.Y) / (P2.X - P1.X);
                double segmentIntercept = P1.Y - (segmentSlope * P1.X);
                // Parallel lines, overlapping ones included, report no crossing.
                if (Near(segmentSlope, lineSlope))
                {
                    return false;
                }
                // x is where the two lines meet and must lie in both X ranges; P (0,0)-(4,4) and L
                // (0,4)-(4,0) give x = 4/2 = 2, so (2,2).
                double x = (lineIntercept - segmentIntercept) / (segmentSlope - lineSlope);
                if (x < P1.X || x < L1.X || x > P2.X || x > L2.X)
                {
                    return false;
                }
                ptReturn.Y = (segmentSlope * x) + segmentIntercept;
                ptReturn.X = x;
                return true;
            }
            // For a vertical P, L is evaluated at P's X and must fall within P's Y span; ptReturn
            // is set first, so it changes even when false is returned.
            ptReturn.Y = (lineSlope * P1.X) + lineIntercept;
            ptReturn.X = P1.X;
            if (P1.Y < P2.Y)
            {
                return ((ptReturn.Y >= P1.Y) && (ptReturn.Y <= P2.Y));
            }
            return ((ptReturn.Y <= P1.Y) && (ptReturn.Y >= P2.Y));
        }

        public static double DistanceSquared(Point pt1, Point pt2)
        {
            double x = pt2.X - pt1.X;
            double y = pt2.Y - pt1.Y;
            return ((x * x) + (y * y));
        }

        /// <summary>
        /// Builds the quad swept by a round eraser of radius eraserRadius moving from ptOne to
        /// ptTwo. Each end is pushed out sideways by the radius. Equal points give a length of 0,
        /// and the resulting NaN coordinates make every later test fail.
        /// </summary>
        public static List<Point> FindAreaToErase(Point ptOne, Point ptTwo, int eraserRadius)
        {
            List<Point> area = new List<Point>();
            double length = Math.Sqrt(DistanceSquared(ptOne, ptTwo));
            // direction is the unit vector from ptTwo to ptOne; the radius applied as
            // (+directionY, -directionX) is perpendicular to travel.
            double directionX = (ptOne.X - ptTwo.X) / length;
            double directionY = (ptOne.Y - ptTwo.Y) / length;
            double offsetX = eraserRadius;
            double offsetY = offsetX;
            offsetX *= directionY;
            offsetY *= directionX;
            // Corners circle the quad, matching the edge order IsInPolygon expects; (0,0) to
            // (10,0) with radius 2 gives (0,2), (0,-2), (10,-2), (10,2), with nothing past either
            // end.
            area.Add(new Point(ptOne.X + offsetX, ptOne.Y - offsetY));
            area.Add(new Point(ptOne.X - offsetX, ptOne.Y + offsetY));
            area.Add(new Point(ptTwo.X - offsetX, ptTwo.Y + offsetY));
            area.Add(new Point(ptTwo.X + offsetX, ptTwo.Y - offsetY));
            return area;
        }

        /// <summary>
        /// START_INSIDE and END_INSIDE name the end inside the quad, with the crossing in
        /// ptReturnOne; INTERSECT_TWICE fills both, nearest L1 first.
        /// </summary>
        public enum IntersectCode
        {
            NO_INTERSECT,
            START_INSIDE,
            END_INSIDE,
            BOTH_INSIDE,
            INTERSECT_TWICE
        }
    }
}
