/*
 * Draws a calligraphic ink stroke whose width depends on the direction of travel relative to a
 * fixed 60-degree nib. For each added point, AddPoint extends a live PolyLineSegment and starts a
 * new figure when the computed width changes or the segment reaches SplitThreshold points.
 * CompleteStroke then smooths the stored points, drops the live UI elements and calls RedrawPath.
 * RedrawPath has GetSegments interpolate the points into short InkSegments and CreateWPFPath turn
 * each connected run of them into one filled ribbon figure with round caps. AdjustPenSize keeps
 * its last result in _lastPenWidth, so each width is smoothed against the one computed just before
 * it, whichever method made that call.
 */
using System;
using System.Collections.Generic;

using System.Windows;
using System.Windows.Media;
using System.Windows.Shapes;
using VelleVioBase;

namespace VellaNia
{
    /// <summary>
    /// Represents an Ink Stroke
    /// </summary>
    public class CalligraphicInk : InkBase
    {
        /// <summary>
        /// Once the live segment holds this many points, ShouldSplitStroke reports true and
        /// AddPoint begins a new figure even if the width has not changed.
        /// </summary>
        private const int SplitThreshold = 100;

        /// <summary>
        /// Figure and segment that AddPoint is currently appending to; both stay null until the
        /// stroke has two points, and each split replaces them with a new pair.
        /// </summary>
        private PathFigure _activeFigure;
        private PolyLineSegment _activeSegment;
        /// <summary>
        /// Width from the most recent AdjustPenSize call or split in AddPoint. AddPoint compares
        /// against it to detect a width change, and AdjustPenSize limits how far the next width may
        /// move from it. GetSegments also calls AdjustPenSize, so a redraw overwrites this value.
        /// </summary>
        private double _lastPenWidth;



        // Angle increment to use when calculating ink width.
        private const float BRUSH_ANGLE = 60.0f;

        // Segment length to use when interpolating curves.
        private const float SUBSEGMENT_LENGTH = 6.0f;
        /// <summary>
        /// Squared so that GenerateSegment can test a span against the 6-unit length (36 when
        /// squared) without taking a square root.
        /// </summary>
        private const float SUBSEGMENT_LENGTH_SQUARED = SUBSEGMENT_LENGTH * SUBSEGMENT_LENGTH;

        // Minimum thickness of ink to allow.
        private const float MIN_PEN_THICKNESS = 0.3f;

        // Minimum separation required between points (only used for calligraphic inks).
        private const float MIN_POINT_SPACING = 0.5f;

        // Minimum percentage of base width to allow for calligraphic scaling.
        private const float MIN_WIDTH_PERCENT = 0.3f;

        // Maximum delta width between two ends of a segment.
        private const float MAX_WIDTH_DELTA = 0.15f;

        // Dot product to use when determining when a filling circle is needed.
        private const float FILLING_CIRCLE_DOTPRODUCT = 0.8f;

        // Number of degrees of arc to use when rendering the endpoints.
        private const float ENDPOINT_ARC_DEGREES = (360.0f - 1.0f);

        // Number of points to average over when filtering.
        private const int FILTER_LENGTH = 5;

        private const float THIN_INK_HALO_SIZE = 16.0f;


        // Pascal's triangle.
        private List<List<int>> m_pascals = new List<List<int>>();


        /// <summary>
        /// Construct a CalligraphicInk.
        /// </summary>
        /// <param name="color">The color to use for the ink.</param>
        /// <param name="penWidth">The penWidth to use for the ink.</param>
        public CalligraphicInk(Color color, double penWidth)
            : base(color, penWidth)
        {
            // _lastPenWidth starts at the unmodified base width, so the first width computed in
            // AddPoint is both smoothed against and compared with the base width.
            _penWidth = _lastPenWidth = penWidth;
            // Precomputes rows 0 to 12 of Pascal's triangle; SmoothPoints reads row FILTER_LENGTH
            // - 1.
            CalcPascals();
        }

        /// <summary>
        /// Binomial coefficient C(i, j): the falling product i·(i-1)·…·(i-j+1) divided by j!, which
        /// always divides exactly. For C(4, 2), a = 4·3 = 12 and b = 2, giving 6; j = 0 leaves both
        /// products at 1. With i at most 12, the largest product, 12! = 479001600, fits in an int.
        /// </summary>
        int CalcCoefficient(int i, int j)
        {
            int a = 1;
            for (int x = i; x > i - j; x--)
            {
                a *= x;
            }

            int b = 1;
            for (; j > 0; j--)
            {
                b *= j;
            }

            return a / b;
        }

        /// <summary>
        /// Fills m_pascals with FILTER_LENGTH + 8 = 13 rows, row i holding its i + 1 coefficients;
        /// row 4 is 1, 4, 6, 4, 1.
        /// </summary>
        void CalcPascals()
        {
            for (int i = 0; i < FILTER_LENGTH + 8; i++)
            {
                List<int> inner = new List<int>();
                for (int j = 0; j <= i; j++)
                {
                    inner.Add(CalcCoefficient(i, j));
                }
                m_pascals.Add(inner);
            }
        }

        /// <summary>
        /// Adds a new point to ink stroke and directs it
        /// to the appropriate stroke as necessary.
        /// </summary>
        /// <param name="point">Point to add.</param>
        public override bool AddPoint(InkPoint point)
        {
            // The lines below take Points[Points.Count - 2] as the point before the new one, which
            // relies on this call having appended it.
            base.AddPoint(point);
            bool retVal = false;
            // Starts from the base width; AdjustPenSize replaces it with the width for the
            // direction from the previous point to this one.
            double tempPenSize = _penWidth;
            // Copied before AdjustPenSize runs, because that call overwrites _lastPenWidth and the
            // comparison below needs the width that was in effect before this point.
            double lastPenWidth = _lastPenWidth;

            // A single point gives no direction, so nothing is added to a figure and false is
            // returned.
            if (Points.Count >= 2)
            {
                Point current = point.PointData;
                Point previous = Points[Points.Count - 2].PointData;
                // Passing true limits the change from the previous width to 15% of the distance
                // moved.
                AdjustPenSize(ref tempPenSize, previous, current, true);
            }
            else
            {
                return retVal;
            }


            {
                // Starts a new figure when there is no live segment, when the live one is full, or
                // when the width differs from the previous one by more than 0.00001. Because
                // InitializePath receives the width, a width change is handled by starting another
                // figure through it.
                if (ShouldSplitStroke() || Math.Abs(lastPenWidth - tempPenSize) > 0.00001)
                {

                    if (_activeSegment != null)
                    {
                        // Ends the old segment at this point so that it meets the new figure,
                        // which starts here, without a gap.
                        _activeSegment.Points.Add(point.PointData);
                    }

                    InitializePath(_color, tempPenSize, out _activeFigure, false);

                    // Overwrites the unclamped value that AdjustPenSize stored with the width
                    // actually used, which is floored at MIN_PEN_THICKNESS.
                    _lastPenWidth = tempPenSize;

                    // True is returned only when a new figure was started.
                    retVal = true;


                    _activeFigure.StartPoint = point.PointData;

                    _activeSegment = new PolyLineSegment();
                    _activeFigure.Segments.Add(_activeSegment);
                }
                else
                {
                    // Same width and room left, so the point extends the live segment.
                    _activeSegment.Points.Add(point.PointData);
                }
            }
            return retVal;
        }

        private bool ShouldSplitStroke()
        {
            // True before the first figure exists and whenever the live segment has reached
            // SplitThreshold points.
            return _activeSegment == null || (_activeSegment != null && _activeSegment.Points.Count >= SplitThreshold);
        }

        /// <summary>
        /// Redraws current path.
        /// </summary>
        public override bool RedrawPath()
        {
            // Rebuilds the outline from every stored point; GetSegments runs AdjustPenSize again
            // over the points, which also updates _lastPenWidth.
            var segments = GetSegments(1.0f);
            var geometry = CreateWPFPath(segments);

            Path path;

            // Reuses the path made by an earlier redraw; CompleteStroke empties _uiElements first,
            // so the finished stroke gets a new one.
            if (_uiElements.Count > 0)
                path = _uiElements[0] as Path;
            else
            {
                path = new Path();
                // Opacity is folded into the colour's alpha byte: 0.5 gives 0.5·255 = 127.5,
                // truncated to 127. _color itself is replaced, so NewInk copies the reduced alpha.
                if (Opacity < 1)
                    _color = Color.FromArgb((byte)(Opacity * 255), _color.R, _color.G, _color.B);
                path.Fill = new SolidColorBrush(_color);
                // The points are drawn untransformed, and _matrix is applied by WPF at render
                // time.
                path.RenderTransform = new MatrixTransform(_matrix);
                _uiElements.Add(path);
            }


            // One point yields no segments, because GetSegments only walks pairs, so a dot of
            // diameter _penWidth is drawn instead: two large clockwise arcs run from the left edge
            // to the right edge and back. A point at (10, 10) with width 4 gives arcs of radius 2
            // between (8, 10) and (12, 10).
            if (Points.Count == 1)
            {
                Point first = new Point(Points[0].X - _penWidth / 2.0, Points[0].Y);
                var arc1 = new ArcSegment(new Point(Points[0].X + _penWidth / 2.0, Points[0].Y), new Size(_penWidth / 2.0, _penWidth / 2.0), 180.0, true, SweepDirection.Clockwise, false);
                var arc2 = new ArcSegment(first, new Size(_penWidth / 2.0, _penWidth / 2.0), 180.0, true, SweepDirection.Clockwise, false);
                var figure = new PathFigure();
                figure.StartPoint = first;
                figure.Segments.Add(arc1);
                figure.Segments.Add(arc2);
                geometry.Figures.Add(figure);
            }

            // Nonzero fill keeps solid the areas where caps, filling circles and ribbon sides
            // overlap; even-odd filling would punch holes there.
            geometry.FillRule = FillRule.Nonzero;
            path.Data = geometry;
            return false;
        }

        /// <summary>
        /// Returns a new ink of the same type as <see cref="CalligraphicInk"/>
        /// </summary>
        /// <returns></returns>
        public override InkBase NewInk()
        {
            return new CalligraphicInk(_color, _penWidth);
        }

        /// <summary>
        /// Completes the stroke.
        /// </summary>
        /// <param name="point">The point.</param>
        /// <returns></returns>
        public override bool CompleteStroke(InkPoint point)
        {
            // Order matters: the base completion runs first, then the points are smoothed, and
            // _uiElements is cleared so that RedrawPath builds a fresh Path from the smoothed
            // points instead of reusing the live one.
            base.CompleteStroke(point);
            SmoothPoints();
            _uiElements.Clear();
            RedrawPath();
            return AddClickHelper();
        }

        // Calculate the thickness of the calligraphic ink at a particular angle,
        // given a fountain pen of constant angle.
        private void AdjustPenSize(ref double fPenSize, Point fpFrom, Point fpTo, bool bUseLast)
        {
            // Given starting pen width, calculate pen width at given angle.

            // calculate the angle
            double dx = fpTo.X - fpFrom.X;
            double dy = fpTo.Y - fpFrom.Y;
            // Direction of travel in degrees, between -180 and 180, using a float approximation of
            // pi.
            double angle = (System.Math.Atan2(dy, dx) * 180.0 / 3.1415927f);

            // Match angle to a brush.
            angle -= BRUSH_ANGLE;
            // Shifting by the 60-degree nib angle and folding gives a value from 0 to 180 that is
            // the same for a direction and its reverse. Moving right (0 degrees) becomes -60, then
            // 300, then 120.
            if (angle < 0.0)
            {
                angle += 360.0f;
            }
            if (angle > 180.0)
            {
                angle -= 180.0;
            }

            // Remap angle for each brush.
            double m = 0.0;

            double penSize = fPenSize;

            // Triangular ramp: m is 1 when travel is along the nib angle (0 or 180 after folding)
            // and falls linearly to 0 at right angles to it (90). The example above, 120, gives m
            // = 30/90 ≈ 0.33.
            if (angle >= 0 && angle <= 90.0)
            {
                m = 1.0 - angle / 90.0;
            }
            else if (angle > 90.0 && angle <= 180.0f)
            {
                m = (angle - 90.0) / 90.0;
            }

            // Clamp min pen width at 30%
            if (m < MIN_WIDTH_PERCENT)
            {
                // The next step divides by 0.65. A base width of 10 gives 10·1/0.65 ≈ 15.4 along
                // the nib, 10·0.33/0.65 ≈ 5.1 moving right, and 10·0.3/0.65 ≈ 4.6 at this floor.
                m = MIN_WIDTH_PERCENT;
            }

            // Multiply base pen width by pen width modifier.
            double dpPenSize = penSize * m / 0.65f;

            // Smooth out the changes in pen width.
            if (bUseLast)
            {
                // Clamp change to less than a percentage of the distance between points.
                double distanceBetweenPts = Math.Sqrt(dx * dx + dy * dy);
                // The allowed change grows with the distance between the points: points 10 units
                // apart permit a change of 1.5 from _lastPenWidth, and coincident points keep the
                // width unchanged.
                double maxWidthDelta = MAX_WIDTH_DELTA * distanceBetweenPts;
                double delta = dpPenSize - _lastPenWidth;
                if (delta > maxWidthDelta)
                {
                    dpPenSize = _lastPenWidth + maxWidthDelta;
                }
                else if (delta < -maxWidthDelta)
                {
                    dpPenSize = _lastPenWidth - maxWidthDelta;
                }
            }

            // Stored before the minimum-thickness floor, so the next call's clamp is measured from
            // the unfloored width.
            _lastPenWidth = dpPenSize;

            // Clamp to minimum thickness, and return.
            fPenSize = (float)Math.Max(MIN_PEN_THICKNESS, dpPenSize);
        }

        /// <summary>
        /// Obtains the adjusted calligraphic pen width.
        /// </summary>
        private double GetAdjustedCalligraphicPenWidth()
        {
            // Base width floored at MIN_POINT_SPACING (0.5); GetSegments uses it as the starting
            // width for every pair.
            return Math.Max(MIN_POINT_SPACING, _penWidth);
        }

        // Returns whether the two points in the list of points should
        // be considered connected.
        private bool IsConnected(int iIndex)
        {
            // Indexes at or beyond the end read as not connected. Negative indexes are not
            // checked, so callers test i == 0 before asking about i - 1.
            if (Points.Count > 0 && iIndex < Points.Count)
            {
                return Points[iIndex].IsConnectedToNext;
            }
            return false;
        }

        // Returns the list of ink segments for the current points.
        private List<InkSegment> GetSegments(float fScaling)
        {
            double fAdjustedWidth = GetAdjustedCalligraphicPenWidth();

            // Obtain all points.
            int iNumPoints = Points.Count;
            Point[] pts = new Point[iNumPoints];

            for (int i = 0; i < iNumPoints; i++)
            {
                pts[i] = Points[i].PointData;
            }


            // Keep track of which points should be considered connected,
            // and therefore candidates for connecting.
            var segments = new List<InkSegment>();

            double fStartThickness = fAdjustedWidth;

            // Special
            for (int i = 0; i < iNumPoints - 1; i++)
            {
                // Each pair starts from the base width, and AdjustPenSize then sets it from the
                // pair's direction.
                double fEndThickness = (float)fAdjustedWidth;
                // At the start of a run (the first point, or a previous point that is not
                // connected), the width is not smoothed against _lastPenWidth, which still holds
                // the end of the previous run. The start width is also set to the end width, so
                // the run begins at a constant width.
                if (i == 0 || !IsConnected(i - 1))
                {
                    // If last point was not connected, the point is starting a new line,
                    // so do not set _thickness[i]. Set thickness[i+1] instead.
                    AdjustPenSize(ref fEndThickness, pts[i], pts[i + 1], false);
                    fStartThickness = fEndThickness;
                }
                else
                {
                    // Inside a run, _lastPenWidth holds this pair's start width from the previous
                    // iteration, so the change is limited by the distance moved.
                    AdjustPenSize(ref fEndThickness, pts[i], pts[i + 1], true);
                }

                // Only pairs marked as connected produce segments; a break in the stroke just
                // advances the widths. The four control points are the pair plus one neighbour on
                // each side, with the pair's own endpoint repeated where the run starts or ends.
                if (IsConnected(i))
                {
                    // Create points for interpolation curve, and make sure
                    // that we account for the last point.
                    var tPts = new[]{
                        (i == 0 || !IsConnected(i - 1)) ? pts[i] : pts[i - 1],
                        pts[i],
                        pts[i + 1],
                        (i == (iNumPoints - 2) || !IsConnected(i + 1)) ? pts[i + 1] : pts[i + 2] 
                    };

                    // Generate InkSegments.
                    GenerateSegment(tPts, segments, (float)fStartThickness, (float)fEndThickness,
                                    i < iNumPoints - 1 ? IsConnected(i + 1) : false);
                }
                // The end width becomes the next pair's start width, so adjacent spans join
                // without a step in width.
                fStartThickness = fEndThickness;
            }

            return segments;
        }

        // Generates a segment.
        private void GenerateSegment(Point[] pPoints,
                                     List<InkSegment> segments,
                                     float fStartThickness, float fEndThickness,
                                     bool bIsConnectedToNextSegment)
        {
            // pPoints[1] to pPoints[2] is the span being drawn; pPoints[0] and pPoints[3] only
            // shape the curve.
            double xAdj = (pPoints[2].X - pPoints[1].X);
            double yAdj = (pPoints[2].Y - pPoints[1].Y);
            double lenSq = (xAdj * xAdj) + (yAdj * yAdj);

            // Spans no longer than SUBSEGMENT_LENGTH become one straight segment at the start
            // width, floored at MIN_PEN_THICKNESS; fEndThickness is not used in this case.
            if (lenSq <= SUBSEGMENT_LENGTH_SQUARED)
            {
                float tStartThickness = Math.Max(MIN_PEN_THICKNESS, fStartThickness);

                var pNewSegment = new InkSegment
                {
                    pFrom = pPoints[1],
                    pTo = pPoints[2],
                    fThickness = tStartThickness,
                    bIsConnectedToNextSegment = bIsConnectedToNextSegment,
                    fDx = (float)(pPoints[2].X - pPoints[1].X),
                    fDy = (float)(pPoints[2].Y - pPoints[1].Y),
                    fLength = (float)Math.Sqrt(lenSq)
                };

                segments.Add(pNewSegment);
            }
            else
            {


                // Cubic Hermite coefficients with Catmull-Rom tangents: ax is half of p2 - p0 (the
                // tangent at p1) and bx is half of p3 - p1 (the tangent at p2). The cubic f·t³ +
                // e·t² + d·t + c gives p1 at t = 0 and p2 at t = 1, with slopes ax and bx there.
                // Where a neighbour repeats the endpoint, that tangent is half the span.
                float ax = (float)(pPoints[2].X - pPoints[0].X) * 0.5f;
                float bx = (float)(pPoints[3].X - pPoints[1].X) * 0.5f;
                float cx = (float)(pPoints[1].X);
                float dx = ax;
                float ex = (float)(-3.0 * pPoints[1].X - 2.0f * ax + 3.0 * pPoints[2].X - bx);
                float fx = (float)(2.0f * pPoints[1].X + ax - 2.0f * pPoints[2].X + bx);

                float ay = (float)((pPoints[2].Y - pPoints[0].Y) * 0.5f);
                float by = (float)((pPoints[3].Y - pPoints[1].Y) * 0.5f);
                float cy = (float)(pPoints[1].Y);
                float dy = ay;
                float ey = (float)(-3.0 * pPoints[1].Y - 2.0 * ay + 3.0 * pPoints[2].Y - by);
                float fy = (float)(2.0 * pPoints[1].Y + ay - 2.0 * pPoints[2].Y + by);

                // Calculate segments
                int iSegments = (int)Math.Ceiling((float)Math.Sqrt(lenSq) / SUBSEGMENT_LENGTH);
                // The span is cut into ceil(length / 6) pieces. A 20-unit span gives 4 pieces, and
                // t steps through 0.25, 0.5, 0.75 and 1.0, so the last piece ends at p2.
                float fSegmentIncrement = (1.0f / iSegments);

                Point prev = pPoints[1];
                // t starts one step in because prev already holds p1, the point at t = 0.
                float t = fSegmentIncrement, t2, t3;

                float fThickness = fStartThickness;
                // Width ramps linearly, and each piece takes the width at its start. With 4 pieces
                // from 4 to 8, the pieces get 4, 5, 6 and 7, and 8 is reached by the next span's
                // first piece.
                float fThicknessIncrement = (fEndThickness - fStartThickness) * fSegmentIncrement;

                for (int i = 0; i < iSegments; i++)
                {
                    // Calculate cubics.
                    t2 = t * t;
                    t3 = t2 * t;
                    Point curr = new Point(fx * t3 + ex * t2 + dx * t + cx, fy * t3 + ey * t2 + dy * t + cy);

                    float tStartThickness = Math.Max(MIN_PEN_THICKNESS, fThickness);


                    // Append segment
                    var thisSeg = new InkSegment();
                    {
                        thisSeg.pFrom = prev;
                        thisSeg.pTo = curr;
                        thisSeg.fThickness = tStartThickness;
                        // Pieces inside one span always join the next piece; the last piece's flag
                        // is replaced below.
                        thisSeg.bIsConnectedToNextSegment = true;
                        thisSeg.fDx = (float)(curr.X - prev.X);
                        thisSeg.fDy = (float)(curr.Y - prev.Y);
                        thisSeg.fLength = (float)Math.Sqrt((thisSeg.fDx * thisSeg.fDx) + (thisSeg.fDy * thisSeg.fDy));

                        segments.Add(thisSeg);
                    }

                    // For next iteration.
                    t += fSegmentIncrement;
                    prev = curr;
                    fThickness += fThicknessIncrement;
                }

                // Ok, fix the last one.
                {
                    // InkSegment is a struct, so the list indexer returns a copy. The copy is
                    // changed and put back at the end so that it carries the caller's connection
                    // flag.
                    InkSegment temp = segments[segments.Count - 1];
                    temp.bIsConnectedToNextSegment = bIsConnectedToNextSegment;
                    segments.RemoveAt(segments.Count - 1);
                    segments.Add(temp);
                }
            }
        }

        /// <summary>
        /// Each outer pass turns one run of connected segments into a single PathFigure: a round
        /// cap at the start, one side walked forward with filling circles at sharp turns, a round
        /// cap at the end, and then the opposite side walked back to the run's first segment.
        /// </summary>
        private PathGeometry CreateWPFPath(List<InkSegment> segments)
        {
            var geometry = new PathGeometry();

            int aSegmentStart = 0;
            for (int j = 0; j < segments.Count; j++)
            {
                // Zero-length segments at the start of a run are skipped, because they have no
                // direction to build a cap or a normal from.
                if (segments[j].fLength == 0)
                {
                    continue;
                }
                // Remembers where this run begins so that the return side can walk back to it.
                aSegmentStart = j;

                // Create a ribbon which has a separateness for each segment.
                var figure = new PathFigure();
                geometry.Figures.Add(figure);



                // Start point.
                var angle = Math.Atan2(segments[j].fDy, segments[j].fDx) * 180 / 3.1415927f;
                var thickness1 = segments[j].fThickness;
                var tPt = new Point(
                    segments[j].pFrom.X + thickness1 * 0.5 * Math.Cos(angle * Math.PI / 180.0),
                    segments[j].pFrom.Y + thickness1 * 0.5 * Math.Sin(angle * Math.PI / 180.0)
                    );
                // The start cap begins half the thickness ahead of pFrom, along the segment's
                // direction.
                figure.StartPoint = tPt;

                // Starting endpoint arc.
                var to = angle + (ENDPOINT_ARC_DEGREES);
                var tPt2 = new Point
                    (
                        segments[j].pFrom.X + thickness1 * 0.5 * Math.Cos(to * Math.PI / 180.0),
                        segments[j].pFrom.Y + thickness1 * 0.5 * Math.Sin(to * Math.PI / 180.0)
                    );

                // A large clockwise arc of radius half the thickness sweeps 359 degrees around
                // pFrom from that point, forming the round start cap; a full 360 degrees would
                // make the arc's two endpoints coincide.
                figure.Segments.Add(new ArcSegment(
                            tPt2,
                            new Size(thickness1 * 0.5, thickness1 * 0.5),
                            0.0,
                            true,
                            SweepDirection.Clockwise,
                            false));

                // Walks forward along one side of the run. The only exit is the break below, which
                // fires at the run's last segment or at the list's end, so j is left on the run's
                // last segment.
                for (; j < segments.Count; j++)
                {
                    // Which side is the narrower side?
                    float fSmall = segments[j].fThickness * 0.5f;
                    // The side line runs from this segment's half width at pFrom to the next
                    // connected segment's half width at pTo, so the outline tapers with the width.
                    float fLarge = ((j + 1) < segments.Count && segments[j].bIsConnectedToNextSegment) ? (segments[j + 1].fThickness * 0.5f) : fSmall;


                    // Obtain the association points.
                    if (segments[j].fLength > 0)
                    {
                        // Unit normal to the segment's direction; for travel along +x it is (0,
                        // -1).
                        float nx = segments[j].fDy / segments[j].fLength;
                        float ny = -segments[j].fDx / segments[j].fLength;

                        figure.Segments.Add(new LineSegment(
                            new Point(segments[j].pFrom.X + nx * fSmall, segments[j].pFrom.Y + ny * fSmall),
                            false
                        ));

                        figure.Segments.Add(new LineSegment(
                            new Point(segments[j].pTo.X + nx * fLarge, segments[j].pTo.Y + ny * fLarge),
                            false
                            ));
                    }

                    // Generate any filling circles if necessary.
                    if (!(segments[j].bIsConnectedToNextSegment && j != segments.Count - 1))
                    {
                        break;
                    }
                    if (segments[j].fLength > 0)
                    {
                        // A filling circle goes at pTo when the next segment has no length or the
                        // turn is sharp, meaning the dot product of the two unit directions is
                        // below 0.8, a turn of more than about 37 degrees. The break test above
                        // guarantees that j + 1 exists, and the zero-length test comes first, so
                        // no division uses a zero length.
                        if ((segments[j + 1].fLength == 0) ||
                            (((segments[j].fDx / segments[j].fLength) * (segments[j + 1].fDx / segments[j + 1].fLength)) +
                             ((segments[j].fDy / segments[j].fLength) * (segments[j + 1].fDy / segments[j + 1].fLength)) <
                             (FILLING_CIRCLE_DOTPRODUCT)))
                        {
                            // Create arc segment.
                            var angle2 = (float)Math.Atan2(segments[j].fDy, segments[j].fDx) * 180f / 3.1415927f;
                            var tPt3 = new Point(
                        segments[j].pTo.X + fLarge * Math.Cos(angle2 * Math.PI / 180.0),
                        segments[j].pTo.Y + fLarge * Math.Sin(angle2 * Math.PI / 180.0)
                        );
                            var angle3 = angle2 + (ENDPOINT_ARC_DEGREES);
                            var tPt4 = new Point
                    (
                        segments[j].pTo.X + fLarge * Math.Cos(angle3 * Math.PI / 180.0),
                        segments[j].pTo.Y + fLarge * Math.Sin(angle3 * Math.PI / 180.0)
                    );

                            // The outline steps to the point ahead of pTo and circles it almost
                            // fully at the next segment's half width, covering the notch that the
                            // turn opens between the two side lines.
                            figure.Segments.Add(new LineSegment(
                                tPt3,
                                false));

                            figure.Segments.Add(new ArcSegment(
                                            tPt4,
                                            new Size(fLarge, fLarge),
                                            0.0,
                                            true,
                                            SweepDirection.Clockwise,
                                            false));
                        }
                    }
                }

                // Ending endpoint arc.
                float fAngle2 = (float)Math.Atan2(-segments[j].fDy, -segments[j].fDx) * 180f / 3.1415927f;
                var thickness2 = segments[j].fThickness;
                var tPt5 = new Point(
                    segments[j].pTo.X + thickness2 * 0.5f * Math.Cos(fAngle2 * Math.PI / 180.0),
                    segments[j].pTo.Y + thickness2 * 0.5f * Math.Sin(fAngle2 * Math.PI / 180.0)
                    );
                double from2 = fAngle2 + (ENDPOINT_ARC_DEGREES);
                var tPt6 = new Point
                (
                    segments[j].pTo.X + thickness2 * 0.5f * Math.Cos(from2 * Math.PI / 180.0),
                    segments[j].pTo.Y + thickness2 * 0.5f * Math.Sin(from2 * Math.PI / 180.0)
                );

                figure.Segments.Add(new LineSegment(
                            tPt5,
                            false));

                figure.Segments.Add(new ArcSegment(
                            tPt6,
                            new Size(thickness2 * 0.5f, thickness2 * 0.5f),
                            0.0,
                            true,
                            SweepDirection.Clockwise,
                            false));

                // Create closing ribbon, so go backwards until the beginning of this stroke.
                for (int i = j; i >= aSegmentStart; i--)
                {
                    // First find the normal. 
                    if (segments[i].fLength > 0)
                    {
                        float nx = -segments[i].fDy / segments[i].fLength;
                        float ny = (segments[i].fDx / segments[i].fLength);

                        // Which side is the narrower side?
                        float fSmall = segments[i].fThickness * 0.5f;
                        // The width at pFrom comes from the previous segment when that segment is
                        // marked as connected; at index 0 or after a break, it is the segment's
                        // own width.
                        float fLarge = ((i - 1) >= 0 && segments[i - 1].bIsConnectedToNextSegment) ? (segments[i - 1].fThickness * 0.5f) : fSmall;

                        // Now form the association points.

                        figure.Segments.Add(new LineSegment(
                            new Point(segments[i].pTo.X + nx * fSmall, segments[i].pTo.Y + ny * fSmall),
                            false
                        ));

                        figure.Segments.Add(new LineSegment(
                            new Point(segments[i].pFrom.X + nx * fLarge, segments[i].pFrom.Y + ny * fLarge),
                            false
                        ));
                    }
                }
            }

            return geometry;
        }

        // Smooth the points.
        private void SmoothPoints()
        {
           
            
            int iNumPoints = Points.Count;
            // Strokes with fewer than FILTER_LENGTH points are left unsmoothed.
            if (iNumPoints < (FILTER_LENGTH))
            {
                return;
            }

            // Calculate t-values to match segment length.
            var fSegmentIncrement = 1.0f / (FILTER_LENGTH - 1);

            // Calculate the coefficients.
            var mC = new double[FILTER_LENGTH, FILTER_LENGTH];
            // mC[i, j] is the degree-4 Bernstein weight C(4, j)·s^j·(1 - s)^(4 - j) at s = i/4, so
            // each row sums to 1. Row 0 is 1, 0, 0, 0, 0 (Math.Pow(0, 0) is 1), which keeps a
            // window's first point; row 4 keeps its last point; row 2 is 1, 4, 6, 4, 1 divided by
            // 16.
            for (int i = 0; i < FILTER_LENGTH; i++)
            {
                for (int j = 0; j < FILTER_LENGTH; j++)
                {
                    mC[i, j] = m_pascals[FILTER_LENGTH - 1][j] * Math.Pow(i * fSegmentIncrement, j) *
                                Math.Pow(1.0 - i * fSegmentIncrement, FILTER_LENGTH - 1 - j);
                }
            }

            // Run over all points.

            Point[] tPts = new Point[FILTER_LENGTH];
            {
                // Slides a five-point window one point at a time and replaces the window with
                // points on the quartic Bézier curve it defines, taken at t = 0, 0.25, 0.5, 0.75
                // and 1. Windows overlap and results are written back at once, so each window
                // reads points already moved by earlier windows.
                for (int i = 0; i < iNumPoints - FILTER_LENGTH + 1; i++)
                {
                    for (int j = 0; j < FILTER_LENGTH; j++)
                    {
                        // Copied first so that all five outputs of a window use the same inputs.
                        tPts[j] = Points[i + j].PointData;
                    }

                    // Calculate average for this point.
                    for (int k = 0; k < FILTER_LENGTH; k++)
                    {
                        // The replacement is a new InkPoint built only from the averaged X and Y;
                        // nothing else from the old point is copied here.
                        InkPoint avg = new InkPoint(0, 0);
                        for (int j = 0; j < FILTER_LENGTH; j++)
                        {
                            avg.X += (float)(mC[k, j] * tPts[j].X);
                            avg.Y += (float)mC[k, j] * tPts[j].Y;
                        }
                        Points.RemoveAt(i + k);
                        Points.Insert(i + k, avg);
                    }
                }
            }
        }

        /// <summary>
        /// Structure representing an ink segment (i.e. length of two joined points)
        /// </summary>
        public struct InkSegment
        {
            /// <summary>
            /// Start and end of one straight piece of the stroke.
            /// </summary>
            public System.Windows.Point pFrom;
            public System.Windows.Point pTo;
            /// <summary>
            /// Full width at pFrom; CreateWPFPath takes the width at pTo from the next segment when
            /// this one connects to it.
            /// </summary>
            public float fThickness;
            /// <summary>
            /// Cached length √(fDx² + fDy²); zero-length segments are skipped or bypassed when
            /// outlining.
            /// </summary>
            public float fLength;
            public float fDx;
            public float fDy;

            /// <summary>
            /// Whether CreateWPFPath continues this segment's ribbon into the next list entry
            /// rather than closing it with a cap.
            /// </summary>
            public bool bIsConnectedToNextSegment;
        }
    }
}
