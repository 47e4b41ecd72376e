/*
 * Draws freehand ink as Paths filled point by point. Optional square, circle, diamond or arrow
 * markers are drawn as separate rotated Paths at the stroke's start and end. AddPoint skips points
 * that still fall inside the start marker's shape, draws the start cap once the pen leaves it, and
 * opens a new figure through InitializePath when a segment grows long. CompleteStroke adds the end
 * cap. RedrawPath rebuilds the figures from Points after edits and drops a marker whose anchor
 * point changed or whose figures vanished. Transform and ApplyTransform handle cap Paths apart
 * from the line so the caps keep their rotation.
 */
namespace VellaNia {
    using System;
    using System.Collections.Generic;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Ink;
    using System.Windows.Media;
    using System.Windows.Shapes;
    using VelleVioBase;

    /// <summary>
    /// Class Ink.
    /// </summary>
    public class Ink : InkBase {
        /// <summary>
        /// Number of points in one segment that triggers a split, applied only to fully opaque ink.
        /// </summary>
        private const int SplitThreshold = 1000;
        /// <summary>
        /// Null until the first point arrives; ShouldSplitStroke treats a null segment as the
        /// signal to start the stroke.
        /// </summary>
        private PathFigure _activeFigure = null;
        private PolyLineSegment _activeSegment = null;
        private DoubleCollection _dashArray = null;

        private MarkerStyle _markerStart = MarkerStyle.None;
        private MarkerStyle _markerEnd = MarkerStyle.None;
        
        /// <summary>
        /// Shape of the start marker around the first point; AddPoint and RedrawPath test later
        /// points against it to find where the visible line begins.
        /// </summary>
        private Geometry _startGeometry = null;
        private Path _startLineCap = null;
        /// <summary>
        /// Becomes true once a point outside the start cap has been handled, which fixes the cap's
        /// rotation. RedrawPath resets it to recompute this.
        /// </summary>
        private bool _strokeStarted = false;
        /// <summary>
        /// Anchor of the start cap, set by CreateLineCapGeometry for CapStyle.Start. RedrawPath
        /// compares it with Points[0] to tell whether the start was edited.
        /// </summary>
        private Point _firstPoint;
        
        private Geometry _endGeometry = null;
        private Path _endLineCap = null;
        private List<double> _dashArrayAsList = null;
        /// <summary>
        /// Decides whether CompleteStroke finishes through AddClickHelper or just reports whether
        /// any points exist; subclasses can turn it off.
        /// </summary>
        protected bool _shouldHaveClickHelper = true;

        /// <summary>
        /// First-point timestamp seen by the last RedrawPath, starting at construction time. A
        /// newer first point suppresses end-cap redrawing in that pass.
        /// </summary>
        long _previousFirstPointTimestamp = DateTime.Now.Ticks;

        /// <summary>
        /// Initializes a new instance of the <see cref="Ink" /> class.
        /// </summary>
        /// <param name="color">The color.</param>
        /// <param name="penWidth">Width of the pen.</param>
        public Ink(Color color, double penWidth) : base(color, penWidth) {
            // Creates the first figure through the out parameter; AddPoint fills it once the
            // stroke starts.
            InitializePath(color, penWidth, out _activeFigure, true);
        }

        public DoubleCollection DashArray {
            get {
                return _dashArray;
            }
            set {
                // Setting null keeps the previous DashArrayList, but UpdateDashArrays then draws
                // solid lines.
                _dashArray = value;

                if (_dashArray != null) {
                    _dashArrayAsList = new List<double>(_dashArray);
                }

                UpdateDashArrays();
            }
        }

        public List<double> DashArrayList {
            get {
                return _dashArrayAsList;
            }
        }

        public MarkerStyle MarkerStart {
            get { return _markerStart; }
            set { _markerStart = value; }
        }

        public MarkerStyle MarkerEnd {
            get { return _markerEnd; }
            set { _markerEnd = value; }
        }

        /// <summary>
        /// Matches case-insensitively by substring in a fixed order: square, circle, diamond,
        /// arrowstart, arrowend. The first hit wins, so "circleSquare" gives Square. No hit gives
        /// None.
        /// </summary>
        public static MarkerStyle StringToMarkerStyle(string styleString) {
            if (styleString.ToLower().Contains("square")) {
                return MarkerStyle.Square;
            } else if (styleString.ToLower().Contains("circle")) {
                return MarkerStyle.Circle;
            } else if (styleString.ToLower().Contains("diamond")) {
                return MarkerStyle.Diamond;
            } else if (styleString.ToLower().Contains("arrowstart")) {
                return MarkerStyle.ArrowStart;
            } else if (styleString.ToLower().Contains("arrowend")) {
                return MarkerStyle.ArrowEnd;
            }

            return MarkerStyle.None;
        }

        private void UpdateDashArrays() {
            // An empty dash collection draws a solid line, so clearing the dashes removes dashing
            // from existing Paths.
            DoubleCollection dashArray = _dashArray != null ? _dashArray : new DoubleCollection();

            foreach (UIElement uiElement in Element) {
                //Need to exclude the line caps from dashing
                if (uiElement is Path && (uiElement as Path) != _startLineCap && (uiElement as Path) != _endLineCap) {
                    (uiElement as Path).StrokeDashArray = dashArray;
                }
            }
        }

        /// <summary>
        /// Handle the AddPoint event on the ink object
        /// </summary>
        /// <param name="point">The point being added.</param>
        public override bool AddPoint(InkPoint point) {
            // ret becomes true whenever _uiElements gains a cap or a new figure starts, so the
            // caller can tell that the element set changed.
            base.AddPoint(point);
            bool ret = false;

            //Check if line cap should be drawn
            if (_startGeometry == null && MarkerStart != MarkerStyle.None) {
                // Built only for the first point, which also records _firstPoint as the cap's
                // anchor.
                _startGeometry = CreateLineCapGeometry(CapStyle.Start, point);                
            }

            if (_startGeometry != null) {

                // Points still inside the marker shape would draw line under the cap, so they are
                // skipped until the pen leaves it.
                bool fContained = _startGeometry.FillContains(point.PointData, 0.01, ToleranceType.Relative);

                //The cap is still being drawn at the start, so skip the points
                if (fContained) {
                    return ret;
                }

                // The first point outside the cap sets the direction: DrawLineCap rotates the cap
                // along the line from _firstPoint to this point.
                if (!_strokeStarted) {
                    InkPoint start = new InkPoint(_firstPoint);
                    _startLineCap = DrawLineCap(CapStyle.Start, start, point);
                    _uiElements.Add(_startLineCap);
                    ret = true;
                }
            }


            if (!_strokeStarted || ShouldSplitStroke()) {
                
                _strokeStarted = true;

                // On a split, the point first closes the old segment and then starts the new
                // figure, so the two pieces meet without a gap.
                if (_activeSegment != null) {
                    _activeSegment.Points.Add(point.PointData);
                    InitializePath(_color, _penWidth, out _activeFigure, true);
                    UpdateDashArrays();
                    UpdateOpacity();
                    ret = true;
                }

                // For the first stroke point this is the figure made by the constructor; after a
                // split it is the one InitializePath just created.
                _activeFigure.StartPoint = point.PointData;
                _activeSegment = new PolyLineSegment();
                _activeFigure.Segments.Add(_activeSegment);
            }
            else {
                _activeSegment.Points.Add(point.PointData);
            }
            return ret;
        }

        /// <summary>
        /// Builds a marker shape centered on the point, unrotated and in untransformed coordinates;
        /// None gives null. Only CapStyle.Start records _firstPoint.
        /// </summary>
        public Geometry CreateLineCapGeometry(CapStyle style, VelleVioBase.InkPoint point) {
            Geometry geometry = null;
            MarkerStyle markerStyle = MarkerStyle.None;
            if (style == CapStyle.Start) {
                _firstPoint = point.PointData;
                markerStyle = _markerStart;
            } else if (style == CapStyle.End) {
                markerStyle = _markerEnd;
            }

            switch(markerStyle) {
                case MarkerStyle.ArrowStart:
                case MarkerStyle.ArrowEnd:
                    // Triangle with its apex one pen width above the point and a base two pen
                    // widths wide below it. Example: point (10,10) with pen 2 gives (10,8),
                    // (12,12) and (8,12).
                    StreamGeometry arrowGeometry = new StreamGeometry();

                    using (StreamGeometryContext geometryContext = arrowGeometry.Open()) {
                        geometryContext.BeginFigure(new Point(point.PointData.X, point.PointData.Y - _penWidth), isFilled: true, isClosed: true);
                        geometryContext.LineTo(new Point(point.PointData.X + _penWidth, point.PointData.Y + _penWidth), isStroked: true, isSmoothJoin: false);
                        geometryContext.LineTo(new Point(point.PointData.X - _penWidth, point.PointData.Y + _penWidth), isStroked: true, isSmoothJoin: false);
                    }

                    geometry = arrowGeometry;
                    break;
                case MarkerStyle.Circle:
                    // Circle whose radius equals the pen width, so its diameter is twice the pen
                    // width.
                    geometry = new EllipseGeometry(point.PointData, _penWidth, _penWidth);
                    break;
                case MarkerStyle.Square:
                case MarkerStyle.Diamond:
                    // Square of side penWidth centered on the point. Example: pen 4 at (10,10)
                    // spans 8..12 on both axes; a diamond is the same square turned in
                    // DrawLineCap.
                    double halfPenWidth = _penWidth / 2;
                    geometry = new RectangleGeometry(new Rect(point.PointData.X - halfPenWidth, point.PointData.Y - halfPenWidth, _penWidth, _penWidth));

                    break;
            }
            
            return geometry;
        }

        /// <summary>
        /// Reuses an existing cap Path so a redraw replaces its look in place. Styling, rotation
        /// and data are set only when that end has a geometry; otherwise the Path is returned bare.
        /// </summary>
        public Path DrawLineCap(CapStyle style, VelleVioBase.InkPoint firstPoint, VelleVioBase.InkPoint secondPoint) {

            Path path = null;
            if (style == CapStyle.Start && _startLineCap != null) {
                path = _startLineCap;
            } else if (style == CapStyle.End && _endLineCap != null) {
                path = _endLineCap;
            } else {
                path = new Path();
            }

            if ((style == CapStyle.Start && _startGeometry != null) ||
                (style == CapStyle.End && _endGeometry != null)) {

                path.Stroke = new SolidColorBrush(_color);
                path.StrokeStartLineCap = PenLineCap.Round;
                path.StrokeEndLineCap = PenLineCap.Round;
                path.StrokeLineJoin = PenLineJoin.Miter;
                path.StrokeThickness = _penWidth;
                path.Opacity = _opacity;
                path.Fill = new SolidColorBrush(_color);

                //Calculate rotation angle
                double x = secondPoint.PointData.X - firstPoint.PointData.X;
                // Direction from firstPoint to secondPoint; the 0.01 keeps x/y finite when both
                // points share a Y.
                double y = secondPoint.PointData.Y - firstPoint.PointData.Y;
                if (y == 0) {
                    y = 0.01;
                }
                // Turns the direction into degrees so the unrotated shape, apex pointing up, faces
                // the right way. Example: secondPoint directly below (x=0, y=5) gives 0 degrees;
                // directly above (y=-5) gives 180, flipping the arrow down.
                double angle = (180 * Math.Atan(x / y)) / Math.PI;
                if (y > 0) {
                    angle = -angle;
                }
                else {
                    angle = 180 - angle;
                }

                // Each cap checks its own marker style; a diamond is the square turned by 45.
                if ((style == CapStyle.Start ? _markerStart : _markerEnd) == MarkerStyle.Diamond) {
                    angle += 45;
                }

                //Create new transform to apply to arrow
                MatrixTransform newTransform = new MatrixTransform(_matrix);

                //Apply that rotation to the path
                RotateTransform rotate = new RotateTransform(angle, firstPoint.X, firstPoint.Y);
                
                TransformGroup transform = new TransformGroup();
                transform.Children.Add(rotate);
                transform.Children.Add(newTransform);
                path.RenderTransform = transform;

                if (style == CapStyle.Start) {
                    path.Data = _startGeometry;
                } else if (style == CapStyle.End) {
                    path.Data = _endGeometry;
                }
            }

            return path;
        }

        /// <summary>
        /// With fewer than two points only a start cap is drawn, using the same point twice, so the
        /// angle works out to zero. Otherwise the end cap sits on the final point and is turned
        /// along the last two stored points.
        /// </summary>
        public override bool CompleteStroke(InkPoint point) {
            base.CompleteStroke(point);

            //Either create one point which just draws line cap or check for static lines (a path with identical start and end points)
            if (Points.Count < 2) {
                _startLineCap = DrawLineCap(CapStyle.Start, point, point);
                _uiElements.Add(_startLineCap);
            } else {
                if (MarkerEnd != MarkerStyle.None) {
                    _endGeometry = CreateLineCapGeometry(CapStyle.End, point);
                    _endLineCap = DrawLineCap(CapStyle.End, Points[Points.Count-1], Points[Points.Count-2]);
                    _uiElements.Add(_endLineCap);
                }
            }

            if (_shouldHaveClickHelper) {
                return AddClickHelper();
            } else {
                return (Points.Count > 0);
            }

        }

        /// <summary>
        /// Should the ink split based on how many points are in the segments or to update the opacity
        /// </summary>
        /// <returns></returns>
        private bool ShouldSplitStroke() {
            // Translucent ink never splits by length; only a missing segment starts a new figure
            // for it.
            return (_activeSegment == null || (_activeSegment != null && _activeSegment.Points.Count >= SplitThreshold && _opacity == 1.0));
        }

        /// <summary>
        /// Clears the figures of every element except the last and returns the figure count of the
        /// first element, which RedrawPath uses as the before-count.
        /// </summary>
        protected virtual int ClearPathElements(List<UIElement> uiElements) {
            int figureCount = 0;
            for (int index = 0; index < uiElements.Count - 1; index++) {
                PathGeometry pg = (_uiElements[index] as System.Windows.Shapes.Path).Data as PathGeometry;
                if (pg != null) {
                    //We only really need to know the number of figures that were being drawn to the ink object
                    if (index == 0) {
                        figureCount = pg.Figures.Count;
                    }
                    pg.Figures.Clear();
                }
            }
            return figureCount;
        }

        public override bool RedrawPath() {
            if (_uiElements.Count == 0) {
                return false;
            }
            bool ret = false;
            // Resetting lets the start-cap check below find the first point outside the cap again
            // after the rebuild.
            _strokeStarted = false;
            PathGeometry pg = ((_uiElements[0] as System.Windows.Shapes.Path).Data as PathGeometry);
            
            //Clear out all path figures
            int figureCount = ClearPathElements(_uiElements);
            
            Path startLineCap = null;
            Path endLineCap = null;
            int startLineCapIndex = 0;
            int endLineCapIndex = 0;
            if (_startLineCap != null) {
                startLineCapIndex = _uiElements.IndexOf(_startLineCap);
                // Index 0 holds the main line Path, so only a positive index is taken as a cap.
                if (startLineCapIndex > 0) {
                    startLineCap = _uiElements[startLineCapIndex] as Path;
                }
            }
            if (_endLineCap != null) {
                endLineCapIndex = _uiElements.IndexOf(_endLineCap);
                if (endLineCapIndex > 0) {
                    endLineCap = _uiElements[endLineCapIndex] as Path;
                }
            }
            bool timeStampAscending = true;
            if (Points.Count > 0) {
                // When the first point carries a newer timestamp than at the last redraw, the end
                // cap is left as it is in this pass.
                if (Points[0].Timestamp > _previousFirstPointTimestamp) {
                    timeStampAscending = false;
                }
                _previousFirstPointTimestamp = Points[0].Timestamp;
            }

            //If the marker style is anything but none, check to make sure the first point hasn't changed
            //Check if line cap should be drawn
            Point firstPt = (Points.Count > 0) ? Points[0].PointData : new Point();

            // A first point that differs from _firstPoint means the start was erased or moved. The
            // start marker is then dropped and its Path removed, and ret signals the change.
            if (MarkerStart != MarkerStyle.None && (_firstPoint != firstPt)) {
                MarkerStart = MarkerStyle.None;
                _uiElements.Remove(startLineCap);
                _startGeometry = null;
                ret = true;
            }


            PathFigure figure = null;
            if (Points.Count > 0) {
                figure = new PathFigure();
                pg.Figures.Add(figure);
                figure.StartPoint = Points[0].PointData;

                // Rebuilds the start shape around the current first point, which also refreshes
                // _firstPoint.
                if (_startGeometry != null && MarkerStart != MarkerStyle.None) {
                    _startGeometry = CreateLineCapGeometry(CapStyle.Start, Points[0]);
                }

                PolyLineSegment pls = new PolyLineSegment();
                figure.Segments.Add(pls);

                for (int index = 1; index < Points.Count; index++) {
                    // Same split rule as AddPoint's caller: a point not connected to the next ends
                    // its figure, and the next point starts a new one.
                    if (!Points[index - 1].IsConnectedToNext) {
                        figure = new PathFigure();
                        pg.Figures.Add(figure);
                        figure.StartPoint = Points[index].PointData;
                        pls = new PolyLineSegment();
                        figure.Segments.Add(pls);
                    } else {

                        //Check for start line cap
                        if (_startGeometry != null && !_strokeStarted) {
                            bool fContained = _startGeometry.FillContains(Points[index].PointData, 0.01, ToleranceType.Relative);

                            if (!fContained) {
                                InkPoint start = new InkPoint(_firstPoint);
                                _startLineCap = DrawLineCap(CapStyle.Start, start, Points[index]);
                                // The new cap replaces the old one at the same index, keeping its
                                // place in the element order.
                                _uiElements[startLineCapIndex] = _startLineCap;
                                _strokeStarted = true;
                            }
                        }

                        //Check for end line cap
                        if (timeStampAscending && _endGeometry != null && Points.Count > 2 && index == Points.Count - 1) {
                            _endGeometry = CreateLineCapGeometry(CapStyle.End, Points[Points.Count - 1]);
                            _endLineCap = DrawLineCap(CapStyle.End, Points[Points.Count - 1], Points[Points.Count - 2]);
                            _uiElements[endLineCapIndex] = _endLineCap;
                        }

                        pls.Points.Add(Points[index].PointData);
                    }
                }
            }

            if (MarkerEnd != MarkerStyle.None && endLineCap != null) {
                //Check if all figures have been removed (due to erasing)
                //if so, set marker end to None
                if ((pg != null && pg.Figures != null ? pg.Figures.Count : 0) < figureCount) {
                    MarkerEnd = MarkerStyle.None;
                    _uiElements.Remove(endLineCap);
                    _endGeometry = null;
                    ret = true;
                }
            }
            return ret;
        }

        /// <summary>
        /// Copies color, width, dashes and an opacity below 1. Markers are not copied here;
        /// SetLineCap carries them over.
        /// </summary>
        public override InkBase NewInk() {
            Ink ret = new Ink(_color, _penWidth);
            if (_dashArray != null) {
                ret.DashArray = this._dashArray;
            }

            if (_opacity < 1.0) {
                ret.Opacity = _opacity;
            }

            return ret;
        }

        public override void ApplyTransform(Matrix mat) {
            if (_startLineCap != null || _endLineCap != null) {
                // Caps multiply their own rotate-plus-matrix transform by mat; every other element
                // takes the full composed _matrix.
                Matrix = Matrix.Multiply(_matrix, mat);

                foreach (UIElement ui in _uiElements) {
                    if (ui == _startLineCap || ui == _endLineCap) {
                        Matrix newMatrix = Matrix.Multiply(ui.RenderTransform.Value, mat);
                        ui.RenderTransform = new MatrixTransform(newMatrix);
                    }
                    else {
                        ui.RenderTransform = new MatrixTransform(_matrix);
                    }

                }
            }
            else {
                base.ApplyTransform(mat);
            }
        }

        public override void Transform(Matrix mat) {
            if (_startLineCap != null || _endLineCap != null) {
                // Caps keep their rotation: the old matrix is taken off before the new one is put on.
                Matrix oldInverse = _matrixInverted;
                // _matrixInverted is read before the Matrix setter runs, so it holds the inverse
                // of the old matrix.
                Matrix = mat;

                foreach (UIElement ui in _uiElements) {

                    if (ui == _startLineCap || ui == _endLineCap) {
                        // A cap transform of R·M_old times M_old⁻¹ leaves R, and times mat gives
                        // R·mat. The rotation survives while the outer matrix is swapped.
                        Matrix newMatrix = Matrix.Multiply(Matrix.Multiply(ui.RenderTransform.Value, oldInverse), mat);
                        ui.RenderTransform = new MatrixTransform(newMatrix);
                    }
                    else {
                        ui.RenderTransform = new MatrixTransform(mat);
                    }

                }
            }
            else {
                base.Transform(mat);
            }            
        }

        /// <summary>
        /// Copies only a non-None marker for the given end from another Ink. Any other InkBase or a
        /// None marker leaves this ink unchanged.
        /// </summary>
        public override void SetLineCap(CapStyle style, InkBase inkBase) {
            Ink ink = inkBase as Ink;
            if (ink != null) {
                if (style == CapStyle.Start && ink.MarkerStart != MarkerStyle.None) {
                    _markerStart = ink.MarkerStart;
                } else if (style == CapStyle.End && ink.MarkerEnd != MarkerStyle.None) {
                    _markerEnd = ink.MarkerEnd;
                }
            }
        }

        /// <summary>
        /// ArrowStart and ArrowEnd build the same triangle, and the direction comes only from
        /// DrawLineCap's rotation.
        /// </summary>
        public enum MarkerStyle {
            None,
            Square,
            Circle,
            Diamond,
            ArrowStart,
            ArrowEnd
        };
    }
}
