/*
 * Erases the part of an ink point list that lies inside a four-cornered eraser polygon, and edits
 * the list in place as the circle eraser does. After a bound test and a lone-point case, each
 * connected pair is passed to Utils.IntersectPolygon together with the first four eraser points.
 * The returned code then chooses a split, a removal or a trim.
 */
using VelleVioBase;
using System.Collections.Generic;
using System.Windows;

namespace VellaNia.Eraser
{
    public static class EraseByPolygon
    {
        /// <summary>
        /// erasePoints needs at least four entries, because the first four are indexed directly;
        /// the bound test uses all of them.
        /// </summary>
        public static EraseResult Erase(List<InkPoint> points,
            List<Point> erasePoints, Rect annotationBound)
        {
            if (points.Count == 0)
            {
                return EraseResult.NotModified;
            }
            Rect eraserBound = Utils.GetBoundForPoints(erasePoints);
            Rect intersectedBound = Rect.Intersect(eraserBound, annotationBound);
            if (intersectedBound.IsEmpty)
            {
                return EraseResult.NotModified;
            }

            // A lone point is erased by clearing the list when Utils.IsInPolygon places it inside
            // the polygon.
            if (points.Count == 1)
            {
                if (Utils.IsInPolygon(erasePoints[0], erasePoints[1],
                        erasePoints[2], erasePoints[3], points[0].PointData, false))
                {
                    points.Clear();
                    EraseResult eraseResult = new EraseResult(true, points);
                    return eraseResult;
                }
                else
                {
                    return EraseResult.NotModified;
                }
            }

            bool bModified = false;
            for (int i = 1; i < points.Count; i++)
            {
                if (!Utils.IsConnected(points, i - 1))
                {
                    continue;
                }

                Point beginPt = new Point(points[i - 1].X, points[i - 1].Y);

                Point endPt = new Point(points[i].X, points[i].Y);

                Rect lineBound = new Rect(beginPt, endPt);
                // The half-unit margin keeps horizontal and vertical segments from having a
                // zero-area box.
                lineBound.Inflate(.5, .5);

                lineBound = Rect.Intersect(lineBound, eraserBound);
                if (!lineBound.IsEmpty)
                {
                    Point intersectionPt1 = new Point();
                    Point intersectionPt2 = new Point();
                    Utils.IntersectCode iCode = Utils.IntersectPolygon(erasePoints[0],
                        erasePoints[1], erasePoints[2], erasePoints[3], beginPt, endPt,
                        ref intersectionPt1, ref intersectionPt2);

                    // Each index change mirrors the circle eraser: after a split the loop moves
                    // three places ahead, after a removal it revisits the same index, and after a
                    // trimmed end it moves one extra place.
                    switch (iCode)
                    {
                        case (Utils.IntersectCode.INTERSECT_TWICE):
                            Utils.SplitSegment(points, i - 1,
                                intersectionPt1, intersectionPt2);
                            i += 2;
                            break;
                        case (Utils.IntersectCode.BOTH_INSIDE):
                            Utils.RemoveEntireSegment(points, i - 1);
                            i--;
                            break;
                        case (Utils.IntersectCode.START_INSIDE):
                            Utils.ReplaceSegmentStart(points, i - 1, intersectionPt1);
                            break;
                        case (Utils.IntersectCode.END_INSIDE):
                            Utils.ReplaceSegmentEnd(points, i, intersectionPt1);
                            ++i;
                            break;
                        case (Utils.IntersectCode.NO_INTERSECT):
                        default:
                            break;
                    }

                    // Any code other than NO_INTERSECT marks the list as changed, so
                    // PurgeEraserStrokes runs afterwards.
                    if (iCode != Utils.IntersectCode.NO_INTERSECT)
                    {
                        bModified = true;
                    }
                }
            }

            if (bModified)
            {
                Utils.PurgeEraserStrokes(points);
                EraseResult eraseResult = new EraseResult(true, points);
                return eraseResult;
            }
            return EraseResult.NotModified;

        }
    }
}
