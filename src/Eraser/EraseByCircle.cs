/*
 * Erases the part of an ink point list that lies inside a circle, and edits the list in place.
 * Erase returns early when the circle's bounding square misses the points' bound, and it handles a
 * lone point separately. Otherwise it walks each connected pair of neighbouring points and finds
 * where that segment crosses the circle. It then asks Utils to remove, split or trim the segment,
 * and moves the loop index to match. Utils.PurgeEraserStrokes runs once at the end, and only if
 * something was erased.
 */
using VelleVioBase;
using System;
using System.Collections.Generic;
using System.Windows;

namespace VellaNia.Eraser
{
    public class EraseByCircle
    {
        /// <summary>
        /// pointsBound is used only for the quick rejection test. A modified result holds the same
        /// list object that was passed in.
        /// </summary>
        public static EraseResult Erase(List<InkPoint> points, Point eraserCenter,
                                    int eraserRadius, Rect pointsBound)
        {
            // An empty list or a zero radius gives the same result as NotModified: not modified,
            // with a null list.
            if (points.Count == 0 || eraserRadius == 0)
            {
                return new EraseResult(false, null);
            }

            // A zero-size rect at the center, inflated by the radius, gives the circle's bounding
            // square; for center (10,10) and radius 3 it spans 7 to 13 on both axes.
            Rect eraserBound = new Rect(eraserCenter, new Size(0, 0));
            eraserBound.Inflate(eraserRadius, eraserRadius);

            Rect newBound = Rect.Intersect(eraserBound, pointsBound);
            if (newBound.IsEmpty)
            {
                return EraseResult.NotModified;
            }

            // A lone point is tested against the bounding square, not the circle, and is erased by
            // clearing the list.
            if (points.Count == 1)
            {
                if (eraserBound.Contains(points[0].PointData))
                {
                    points.Clear();
                    EraseResult result = new EraseResult(true, points);
                    return result;
                }
                else
                {
                    return EraseResult.NotModified;
                }
            }

            // The squared radius lets the inside tests compare squared distances without
            // Math.Sqrt; the tests are strict, so a point exactly on the circle counts as outside.
            int compareRadius = eraserRadius * eraserRadius;
            bool bModified = false;
            for (int j = 1; j < points.Count; j++)
            {
                // Pairs for which Utils.IsConnected reports false are left unchanged.
                if (!Utils.IsConnected(points, j - 1))
                {
                    continue;
                }

                Point beginPt = new Point(points[j - 1].X, points[j - 1].Y);

                // Coordinates are shifted so the circle sits at the origin, which the intersection
                // formulas below rely on.
                Point beginPtTranslated = new Point(points[j - 1].X, points[j - 1].Y);
                beginPtTranslated.X -= eraserCenter.X;
                beginPtTranslated.Y -= eraserCenter.Y;

                Point endPt = new Point(points[j].X, points[j].Y);

                Rect lineBound = new Rect(beginPt, endPt);
                // The half-unit margin gives horizontal or vertical segments, whose box has zero
                // width or height, some area for the overlap test against the eraser square.
                lineBound.Inflate(.5, .5);

                newBound = Rect.Intersect(lineBound, eraserBound);
                if (newBound.IsEmpty)
                {
                    continue;
                }

                Point endPtTranslated = new Point(endPt.X, endPt.Y);
                endPtTranslated.X -= eraserCenter.X;
                endPtTranslated.Y -= eraserCenter.Y;

                bool endPtInside =
                            endPtTranslated.X * endPtTranslated.X +
                            endPtTranslated.Y * endPtTranslated.Y < compareRadius;

                bool beginPtInside =
                            beginPtTranslated.X * beginPtTranslated.X +
                            beginPtTranslated.Y * beginPtTranslated.Y < compareRadius;

                if (endPtInside && beginPtInside)
                {
                    // The line is totally inside.
                    Utils.RemoveEntireSegment(points, j - 1);
                    // Stepping back one makes the loop's increment return to the same index, so
                    // the pair now starting at j - 1 is checked next.
                    j--;
                    bModified = true;
                    continue;
                }

                // Calculate the intersection point. The circle is centered at
                // origin.
                Point intPt1 = new Point(0, 0);
                Point intPt2 = new Point(0, 0);
                bool bIntersect;
                // Equal X means a vertical segment, whose slope would divide by zero; its line x =
                // c meets the origin circle at y = ±sqrt(r² - c²) when |c| < r.
                if (endPtTranslated.X == beginPtTranslated.X)
                {
                    if (Math.Abs(beginPtTranslated.X) < eraserRadius)
                    {
                        // Math.Max keeps the square-root argument at least 0.01, so the two
                        // crossings are always at least 0.2 apart.
                        double y = Math.Sqrt(Math.Max(0.01,
                                         (compareRadius - beginPtTranslated.X * beginPtTranslated.X)));
                        intPt1.X = beginPtTranslated.X + eraserCenter.X;
                        intPt1.Y = y + eraserCenter.Y;
                        intPt2.X = beginPtTranslated.X + eraserCenter.X;
                        intPt2.Y = eraserCenter.Y - y;
                        bIntersect = true;
                    }
                    else
                    {
                        bIntersect = false;
                    }
                }
                else
                {
                    // The segment's line is y = m·x + n; substituting into x² + y² = r² gives (1 +
                    // m²)x² + 2mn·x + (n² - r²) = 0, whose discriminant and roots follow. Example:
                    // radius 5 and a segment from (-10,0) to (10,0) relative to the center give m
                    // = 0, n = 0, discrim = 100, and roots x = -5 and 5.
                    double m = (endPtTranslated.Y - beginPtTranslated.Y) /
                     (endPtTranslated.X - beginPtTranslated.X);
                    double m2 = m * m;
                    double n = endPtTranslated.Y - m * endPtTranslated.X;
                    double n2 = n * n;
                    double discrim = 4.0 * m2 * n2 - 4.0 * (1.0 + m2) * (n2 - compareRadius);

                    if (discrim < 0)
                    {
                        bIntersect = false;
                    }
                    else
                    {
                        // The roots are shifted back by the center, so the crossings are in the
                        // points' own coordinates.
                        discrim = Math.Sqrt(discrim);
                        double x1 = (-2.0 * m * n - discrim) / (2.0 * (1.0 + m2));
                        double x2 = (-2.0 * m * n + discrim) / (2.0 * (1.0 + m2));
                        intPt1.X = x1 + eraserCenter.X;
                        intPt1.Y = m * x1 + n + eraserCenter.Y;
                        intPt2.X = x2 + eraserCenter.X;
                        intPt2.Y = m * x2 + n + eraserCenter.Y;
                        bIntersect = true;
                    }

                }

                if (!bIntersect)
                {
                    continue;
                }

                bool bPtOnSeg1 = Utils.IsBetween(intPt1, endPt, beginPt);
                bool bPtOnSeg2 = false;
                // When the discriminant is zero the line only touches the circle and both
                // crossings are equal, so the second one is not tested again.
                if (intPt1.X != intPt2.X || intPt1.Y != intPt2.Y)
                {
                    bPtOnSeg2 = Utils.IsBetween(intPt2, endPt, beginPt);
                }

                // In the example above with end point (10,0), intPt1 (-5,0) is farther from the
                // end than intPt2 (5,0), so it is passed first; SplitSegment always gets the
                // crossing nearer the begin point first.
                if (bPtOnSeg1 && bPtOnSeg2)
                {
                    // Both intersection points lie on the segment.
                    Point intersectPt1 = new Point();
                    Point intersectPt2 = new Point();
                    double dist1 = (intPt1.X - endPt.X) * (intPt1.X - endPt.X) +
                                   (intPt1.Y - endPt.Y) * (intPt1.Y - endPt.Y);
                    double dist2 = (intPt2.X - endPt.X) * (intPt2.X - endPt.X) +
                                   (intPt2.Y - endPt.Y) * (intPt2.Y - endPt.Y);

                    if (dist1 < dist2)
                    {
                        intersectPt1 = intPt2;
                        intersectPt2 = intPt1;
                    }
                    else
                    {
                        intersectPt1 = intPt1;
                        intersectPt2 = intPt2;
                    }

                    Utils.SplitSegment(points, j - 1, intersectPt1, intersectPt2);
                    // Together with the loop increment, this moves j three places ahead before the
                    // next test.
                    j += 2;
                    bModified = true;
                }
                else if ((bPtOnSeg1 || bPtOnSeg2) && beginPtInside)
                {
                    // begin part is found to be inside.
                    Utils.ReplaceSegmentStart(points, j - 1, (bPtOnSeg1 ? intPt1 : intPt2));
                    bModified = true;
                }
                else if ((bPtOnSeg1 || bPtOnSeg2) && endPtInside)
                {
                    // end point is inside.
                    Utils.ReplaceSegmentEnd(points, j, (bPtOnSeg1 ? intPt1 : intPt2));
                    j++;
                    bModified = true;
                }
            }

            // The purge runs once after all edits, not once per segment.
            if (bModified)
            {
                Utils.PurgeEraserStrokes(points);
                return new EraseResult(true, points);
            }

            return EraseResult.NotModified;

        }
    }
}
