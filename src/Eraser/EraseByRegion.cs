/*
 * Erases the points of an ink list that fall inside a filled Geometry, and edits the list in
 * place. Unlike the other erasers, it removes whole segments by testing points with FillContains
 * instead of computing crossings. It also returns the list even when nothing changed.
 */
using VelleVioBase;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;

namespace VellaNia.Eraser
{
    public class EraseByRegion
    {
        public static EraseResult Erase(List<InkPoint> points,
            Rect annotationBound, Geometry geometry)
        {
            if (points.Count == 0)
            {
                return EraseResult.NotModified;
            }
            // A lone point is tested directly against the geometry, before any bound check.
            if (points.Count == 1)
            {
                if (geometry.FillContains(points[0].PointData))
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

            RectangleGeometry rectGeo = new RectangleGeometry(annotationBound);
            IntersectionDetail intersectionDetail = geometry.FillContainsWithDetail(rectGeo);
            if (intersectionDetail == IntersectionDetail.NotCalculated ||
                intersectionDetail == IntersectionDetail.Empty)
            {
                return EraseResult.NotModified;
            }
            // When the geometry covers the whole annotation bound, every point is erased at once.
            if (intersectionDetail == IntersectionDetail.FullyContains)
            {
                points.Clear();
                EraseResult eraseResult = new EraseResult(true, points);
                return eraseResult;
            }

            bool bModified = false;
            for (int i = 1; i < points.Count; i++)
            {
                if (!Utils.IsConnected(points, i - 1))
                {
                    continue;
                }

                // Only the later point of each pair is tested; if it is inside, the segment is
                // removed and the index steps back to revisit the same position.
                if (geometry.FillContains(points[i].PointData))
                {
                    Utils.RemoveEntireSegment(points, i - 1);
                    i--;
                    bModified = true;
                }
            }

            if (bModified)
            {
                Utils.PurgeEraserStrokes(points);
            }

            EraseResult result = new EraseResult(bModified, points);
            return result;

        }
    }
}
