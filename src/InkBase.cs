/*
 * Holds one ink annotation: its points in untransformed coordinates, a bounding box grown as
 * points arrive, a transform matrix with its inverse, and the WPF elements that draw it. Input
 * arrives through AddPoint and ends with CompleteStroke; points whose IsConnectedToNext is false
 * mark the breaks SplitAnnotation cuts at. The transform, canvas and opacity members all act on
 * the shared element list, which InitializePath fills, so an element not registered there is not
 * moved, faded or removed by them. ToStroke turns the same points and matrix into a WPF Ink
 * stroke.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Windows;
using System.Windows.Media;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Controls;
using System.Windows.Shapes;
using System.Windows.Media.Animation;
using System.Xml.Serialization;
using System.Windows.Threading;
using System.Linq;

namespace VellaNia
{
	public class InkBase
	{
		public Boolean IsActiveStroke { get; set; }
		public Boolean NeedSplit { get; set; }

		protected double				_penWidth;
		protected Color					_color;
		/// <summary>
		/// Raw input points; the matrix is applied only when they are read through
		/// TransformedPoints or ToStroke, or when the elements render with it.
		/// </summary>
		protected List<VelleVioBase.InkPoint>	_points = new List<VelleVioBase.InkPoint>();
		protected double				_opacity = 1.0;
		protected Matrix				_matrix = Matrix.Identity;
		protected Matrix				_matrixInverted = Matrix.Identity;
		protected DateTime				_timeStamp;
		private int						_id = -1;
		protected List<UIElement>		_uiElements = new List<UIElement>();
		/// <summary>
		/// Box around the raw points, never smaller than 1 by 1; empty until the first point
		/// arrives.
		/// </summary>
		protected Rect					_originalRect = Rect.Empty;
		protected bool					_eraseable = true;
		protected bool					_groupable = true;
		protected bool					_temporary = false;
		protected bool					_hasActionOnCompleted = false;

		public event EventHandler TemporaryAnnotationShouldBeRemoved;
		public event EventHandler AnnotationCompletedActionRequired;

        public InkBase(Color color, double penWidth)
        {
            this._color = color;
            this._penWidth = penWidth;
            this._timeStamp = DateTime.Now;
            IsActiveStroke = false;
            NeedSplit = false;
        }

        public virtual bool AddPoint(VelleVioBase.InkPoint point)
        {
            IsActiveStroke = true;
            // The first point seeds a 1 by 1 box at its own position, which the code below then
            // grows.
            if (_points.Count == 0)
            {
                _originalRect = new Rect(point.X, point.Y, 1, 1);
            }
            else
            {
                // Only the immediately preceding point is compared, so a point repeated after
                // others is still kept.
                VelleVioBase.InkPoint pointPre = _points[_points.Count - 1];
                if (pointPre.X == point.X && pointPre.Y == point.Y)
                    return false;
            }
            // Right and bottom are read before X and Y move, so growing left or up keeps the far
            // edge. Example: box (10,10,1,1) and point (20,5) give right 20, bottom 11, then X 10,
            // Y 5, width 10, height 6.
            double right = Math.Max(_originalRect.Right, point.X);
            double bottom = Math.Max(_originalRect.Bottom, point.Y);
            _originalRect.X = Math.Min(_originalRect.X, point.X);
            _originalRect.Y = Math.Min(_originalRect.Y, point.Y);
            _originalRect.Width = Math.Max(right - _originalRect.X, 1);
            _originalRect.Height = Math.Max(bottom - _originalRect.Y, 1);

            _points.Add(point);

            return false;
        }

        public virtual bool CompleteStroke(VelleVioBase.InkPoint point)
        {
            // Ends the stroke and marks its last point as disconnected, so SplitAnnotation treats
            // the stroke end as a break; the point argument itself is not added.
            IsActiveStroke = false;
            if (_points.Count > 0)
            {
                VelleVioBase.InkPoint inkPoint = _points[_points.Count - 1];
                inkPoint.IsConnectedToNext = false;
                _points[_points.Count - 1] = inkPoint;
            }

            return false;
        }

        public virtual void Transform(Matrix mat)
        {
			Matrix = mat;
            foreach (UIElement el in _uiElements)
            {
				el.RenderTransform = new MatrixTransform(mat);
            }
        }

		public virtual void ApplyTransform(Matrix mat)
		{
			// Composes rather than replaces: the existing matrix applies first and mat after it,
			// so repeated moves accumulate, and elements take the combined matrix.
			Matrix = Matrix.Multiply(_matrix, mat);
			foreach (UIElement el in _uiElements)
			{
				el.RenderTransform = new MatrixTransform(_matrix);
			}
		}

		public virtual bool ValidateHitTest(Point pt)
		{
			return true;
		}

		public virtual Rect GetBounds()
		{
			// Pads the raw box by half the pen width on every side; a width or height that would
			// be zero or negative becomes 1. Example: box (10,5,10,6) with pen 4 gives
			// (8,3,14,10).
			double width = _originalRect.Width + _penWidth;
			if (width <= 0)
				width = 1;

			double height = _originalRect.Height + _penWidth;
			if (height <= 0)
				height = 1;

			return new Rect(_originalRect.X - _penWidth / 2, _originalRect.Y - _penWidth / 2, width, height);
		}

		public virtual Rect GetTransformedBounds()
		{
			// Rect.Transform bounds all four transformed corners, so a rotation or a mirror gives a
			// normalised box.
			Rect bounds = Rect.Transform(_originalRect, _matrix);

			return new Rect(bounds.X - _penWidth / 2, bounds.Y - _penWidth / 2,
							bounds.Width + _penWidth, bounds.Height + _penWidth);
		}

		public virtual void RemoveFromCanvas(Canvas canvas, bool preserveData = false)
		{
			foreach (UIElement el in _uiElements)
			{
				canvas.Children.Remove(el);
			}
		}

        public virtual void AddToCanvas(Canvas canvas)
        {
            if (canvas != null)
            {
                foreach (UIElement el in _uiElements)
                {
                    // Elements already on the canvas are skipped, so a repeated call adds nothing
                    // twice.
                    if (!canvas.Children.Contains(el))
                        canvas.Children.Add(el);
                }
            }
        }

        public virtual void InsertToCanvas(Canvas canvas, int index)
        {
            if (canvas != null)
            {
                if (index >= 0 && index < canvas.Children.Count)
                {
                    // Inserting in reverse at one fixed index leaves the elements in list order
                    // starting at that index.
                    foreach (UIElement el in _uiElements.Reverse<UIElement>())
                    {
                        if (!canvas.Children.Contains(el))
                            canvas.Children.Insert(index, el);
                    }
                }
                else
                {
                    AddToCanvas(canvas);
                }
            }
        }

		public List<VelleVioBase.InkPoint> Points
		{
			get { return _points; }
		}

        public Point[] TransformedPoints
        {
            get
            {
                return Extensions.Transform(_matrix, _points);
            }
        }

		public DateTime TimeStamp
		{
			get { return _timeStamp; }
		}

		public Color Color
		{
			get { return _color; }
		}

		public double PenWidth
		{
			get { return _penWidth; }
		}

		public double Opacity
		{
			get { return _opacity; }
			set
			{
				_opacity = value;
				UpdateOpacity();
			}
		}

		protected void UpdateOpacity()
		{
			foreach (UIElement el in Element)
			{
				if (el is System.Windows.Shapes.Path)
				{
					(el as System.Windows.Shapes.Path).Opacity = _opacity;
				}
			}
		}

		public IEnumerable<UIElement> Element
		{
			get { return _uiElements; }
		}

		public int Id
		{
			get { return _id; }
			set { _id = value; }
		}

		public virtual Matrix Matrix
		{
			get
			{
				return _matrix;
			}
			set
			{
				// The inverse is refreshed only when the matrix is invertible; for a singular
				// matrix MatrixInverse keeps its previous value.
				_matrix = value;
				if (_matrix.HasInverse)
				{
					_matrixInverted = _matrix;
					_matrixInverted.Invert();
				}
			}
		}

		public Matrix MatrixInverse
		{
			get { return _matrixInverted; }
		}

		public virtual bool RedrawPath()
		{
			return false;
		}

		public virtual List<InkBase> SplitAnnotation()
		{
			// Walks the points, closing the current piece at each point not connected to the next
			// and starting a fresh one from NewInk. Example: A, B(break), C, D(break) gives [A,B],
			// [C,D] and an empty third piece that is dropped below.
			List<InkBase> splitAnnotations = new List<InkBase>();
			InkBase annotation = NewInk();
			annotation.SetLineCap(CapStyle.Start, this);
            splitAnnotations.Add(annotation);

			foreach (VelleVioBase.InkPoint point in _points)
			{
				annotation.AddPoint(point);
				if (!point.IsConnectedToNext)
				{
					if (_points[_points.Count - 1] == point)
						annotation.SetLineCap(CapStyle.End, this);
					annotation.CompleteStroke(point);
					annotation = NewInk();
                    splitAnnotations.Add(annotation);
				}
			}

			// Finishes the trailing piece; when the last point was a break this piece is empty and
			// is filtered out next.
			if (_points.Count > 0)
				annotation.CompleteStroke(_points[_points.Count - 1]);

			List<InkBase> splitVisibleAnnotations = new List<InkBase>();
			foreach (InkBase splitAnnotation in splitAnnotations)
			{
				if (splitAnnotation.Points.Count != 0)
					splitVisibleAnnotations.Add(splitAnnotation);
			}
		
			foreach (InkBase splitAnnotation in splitVisibleAnnotations)
			{
				splitAnnotation.Transform(Matrix);
			}
			return splitVisibleAnnotations;
		}

        /// <summary>
        /// Returns a plain InkBase with the same colour and pen width; SplitAnnotation builds its
        /// pieces with it, so an override decides their type.
        /// </summary>
        public virtual InkBase NewInk()
		{
			return new InkBase(_color, _penWidth);
		}

        public virtual void SetLineCap(CapStyle style, InkBase inkBase) { }

		public enum CapStyle
		{
			None,
			Start,
			End
		}

        public virtual Stroke ToStroke()
        {
            // Opacity is folded into the stroke colour's alpha and the colour's own alpha is
            // dropped. Example: opacity 0.5 gives 127.5, cast down to alpha 127.
            DrawingAttributes drawingAttributes = new DrawingAttributes();
            drawingAttributes.Width = _penWidth;
            drawingAttributes.Height = _penWidth;
            //apply opacity to ink instead of alpha.  the two should not be combined.
            drawingAttributes.Color = Color.FromArgb((byte)(_opacity * 255.0), _color.R, _color.G, _color.B);

            // Points are mapped through the matrix, so the stroke lies in canvas coordinates; a
            // null result yields an empty stroke.
            Point[] points = Extensions.Transform(_matrix, _points);

            StylusPointCollection stylusPoints = new StylusPointCollection();
            if (points != null)
            {
                foreach (Point point in points)
                {
                    stylusPoints.Add(new StylusPoint(point.X, point.Y));
                }
            }

            return new Stroke(stylusPoints, drawingAttributes);
        }

		protected virtual Path InitializePath(Color color, double penWidth, out PathFigure figure, bool bUseOpacity = true)
		{
			// Builds a round-capped path with one empty figure for the caller to fill, gives it
			// the current matrix and registers it in the element list so later transforms, opacity
			// changes and removal reach it.
			Path path = new Path();
			path.Stroke = new SolidColorBrush(color);
			path.StrokeStartLineCap = PenLineCap.Round;
			path.StrokeEndLineCap = PenLineCap.Round;
			path.StrokeLineJoin = PenLineJoin.Round;
			path.StrokeThickness = penWidth;
			path.Opacity = bUseOpacity ? _opacity : 1.0;
			figure = new PathFigure();
			PathGeometry geometry = new PathGeometry();
			geometry.Figures.Add(figure);
			path.Data = geometry;
			path.RenderTransform = new MatrixTransform(_matrix);
			_uiElements.Add(path);
			return path;
		}

		protected bool AddClickHelper()
		{
			// Adds a 30-wide, nearly invisible path along the points so thin ink can still be
			// clicked; with no points it adds nothing and returns false.
			if (Points.Count > 0)
			{
				PathFigure  clickFigure = null;

				// Transparent color is not hit-testable.
				Color c = System.Windows.Media.Color.FromArgb(1, Color.R, Color.G, Color.B);

				InitializePath(c, 30, out clickFigure);
				clickFigure.StartPoint = Points[0].PointData;
				
                PolyLineSegment lineSeg = new PolyLineSegment(Points.ToPointArray(), true);
				clickFigure.Segments.Add(lineSeg);
				return true;
			}
			return false;
		}

		public bool ShouldFinishStroke(int timeoutTime)
		{
			// Example: a timeout of 500 with the annotation created 600 ms ago gives true; exactly
			// 500 gives false.
			TimeSpan ts = DateTime.Now.Subtract(_timeStamp);
			return (ts.TotalMilliseconds > timeoutTime);
		}

		public bool IsEraseable
		{
			get { return !IsActiveStroke && _eraseable; }
		}

		public bool IsGroupable
		{
			get { return _groupable; }
		}

		public bool IsTemporary
		{
			get { return _temporary; }
		}

		public bool ActionOnCompleted
		{
			get { return _hasActionOnCompleted; }
		}

		public virtual void PerformCompletedAction(IInkLayer layer)
		{
		}

		protected void RaiseTemporaryAnnotationShouldBeRemoved()
		{
			if (TemporaryAnnotationShouldBeRemoved != null)
				TemporaryAnnotationShouldBeRemoved.Invoke(this, EventArgs.Empty);
		}

		protected void RaiseAnnotationCompletedActionRequired()
		{
			if (AnnotationCompletedActionRequired != null)
				AnnotationCompletedActionRequired.Invoke(this, EventArgs.Empty);
		}
	}
}
