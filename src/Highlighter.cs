/*
 * Draws highlighter strokes so that all strokes sharing one color and pen width become figures
 * inside a single PathGeometry, which one Path on the canvas paints. The constructor checks a
 * dictionary keyed by HighlighterKey that is shared between highlighters. The first highlighter
 * for a key builds the Path and registers itself, and later ones reuse that Path and add
 * themselves to the key's list. Each instance also keeps its own figures in _pathFigures. Adding,
 * removing, redrawing and hit testing therefore touch only this stroke's figures, while the shared
 * geometry holds every stroke of the key.
 */
using VelleVioBase;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media;
using System.Windows.Shapes;

namespace VellaNia
{
    public class Highlighter : InkBase
    {
        /// <summary>
        /// Figures owned by this stroke. RedrawPath makes one per run of connected points.
        /// RemoveFromCanvas with preserveData leaves them here, so InsertToCanvas can put them back
        /// into the shared geometry.
        /// </summary>
        private List<PathFigure> _pathFigures = new List<PathFigure>();
        /// <summary>
        /// Counter shared by all instances; each constructor copies the current value into id and
        /// then increments it.
        /// </summary>
        private static int ID = 0;

        /// <summary>
        /// _figure and _segment receive points in AddPoint. RedrawPath leaves them pointing at the
        /// last figure it builds, so later points extend that figure.
        /// </summary>
        private PathFigure _figure;
        private PolyLineSegment _segment;
        /// <summary>
        /// Geometry of the first Path in _uiElements. It is shared with every highlighter of the
        /// same key, so it can hold figures that belong to other instances.
        /// </summary>
        private PathGeometry _pathGeometry;
        private int id;
        /// <summary>
        /// Held by reference; NewInk passes the same dictionary on, so highlighters created from
        /// one another register in the same key lists.
        /// </summary>
        private Dictionary<HighlighterKey, List<Highlighter>> _existingHighlighters;

        public Highlighter(Color color, double penWidth, Dictionary<HighlighterKey, List<Highlighter>> sharedHighlighters) : base(color,penWidth)
        {
            _existingHighlighters = sharedHighlighters;
            id = ID++;
            HighlighterKey key = new HighlighterKey(color, penWidth);
            if (_existingHighlighters.ContainsKey(key))
            {
                //Use the path already associated with this color and pen width
                _uiElements = new List<UIElement>(_existingHighlighters[key][0].Element);
                _existingHighlighters[key].Add(this);
            }
            else
            {
                // p is the visible Path. pp shares the same geometry and exists only as the visual
                // of p's opacity mask.
                System.Windows.Shapes.Path p = new System.Windows.Shapes.Path();
                System.Windows.Shapes.Path pp = new System.Windows.Shapes.Path();
                PathGeometry pg = new PathGeometry();
                PathFigureCollection pathFigureCollection = new PathFigureCollection();
                pg.Figures = pathFigureCollection;
                p.Data = pg;
                pp.Data = pg;

                p.Stroke = new SolidColorBrush(color);
                p.StrokeThickness = penWidth;
                p.StrokeLineJoin = PenLineJoin.Round;
                p.StrokeStartLineCap = PenLineCap.Round;
                p.StrokeEndLineCap = PenLineCap.Round;

                // In an OpacityMask only alpha matters, so p shows at 120/255, about 47% opacity,
                // wherever the stroke lies. The mask is one uniform shape, so crossings are not
                // darker.
                pp.Stroke = new SolidColorBrush(Color.FromArgb(120, 0, 0, 0));
                pp.StrokeThickness = penWidth;
                pp.StrokeLineJoin = PenLineJoin.Round;
                pp.StrokeStartLineCap = PenLineCap.Round;
                pp.StrokeEndLineCap = PenLineCap.Round;

                p.OpacityMask = new VisualBrush(pp);
                // Only p goes into _uiElements; pp lives only inside the VisualBrush.
                _existingHighlighters[key] = new List<Highlighter>();
                _existingHighlighters[key].Add(this);
                _uiElements.Add(p);
            }

            // Both branches leave a Path with a PathGeometry at index 0, so this cast holds here.
            _pathGeometry = ((_uiElements[0] as System.Windows.Shapes.Path).Data as PathGeometry);
        }

        /// <summary>
        /// The first point opens a figure in the shared geometry; later points extend the current
        /// polyline after transformation by _matrix. Both branches return false.
        /// </summary>
        public override bool AddPoint(InkPoint point)
        {
            if (_figure == null)
            {
                _figure = new PathFigure();
                // The first point goes through the matrix, like the later points below.
                _figure.StartPoint = _matrix.Transform(point.PointData);
                _segment = new PolyLineSegment();
                _figure.Segments.Add(_segment);
                // The base class keeps the point, which RedrawPath later reads back through
                // Points.
                base.AddPoint(point);
                _pathGeometry.Figures.Add(_figure);
                _pathFigures.Add(_figure);
            }
            else
            {
                base.AddPoint(point);
                Point newPt = _matrix.Transform(point);

                _segment.Points.Add(newPt);
            }

            return false;

        }

        /// <summary>
        /// With preserveData true, the figures leave the geometry, but _pathFigures and the
        /// registration stay for a later InsertToCanvas. With false, both are discarded.
        /// </summary>
        public override void RemoveFromCanvas(Canvas canvas, bool preserveData  = false)
        {
            if (canvas != null)
            {
                RemovePathFigures(preserveData);
                if (!preserveData)
                {
                    HighlighterKey key = new HighlighterKey(Color, PenWidth);
                    _existingHighlighters[key].Remove(this);
                    // When the last highlighter of a key goes, the key is dropped, so the next
                    // highlighter with that color and width builds a fresh Path.
                    if (_existingHighlighters[key].Count == 0)
                        _existingHighlighters.Remove(key);
                }

                // The shared Path comes off the canvas only when no figure of any highlighter of
                // the key remains. Example: with two yellow strokes, removing one keeps the Path,
                // and removing the second empties the geometry and removes it.
                if (_pathGeometry.Figures.Count == 0)
                {
                    foreach(UIElement uie in _uiElements)
                        canvas.Children.Remove(uie);
                }
 
            }
        }

        public override void AddToCanvas(Canvas canvas)
        {
            InsertToCanvas(canvas, 0);
        }

        public override void InsertToCanvas(Canvas canvas, int index)
        {
            if (canvas != null)
            {
                // Indexes outside 0..Count-1 fall back to 0, the bottom of the z-order. Example:
                // index 5 on a canvas with 3 children inserts at 0.
                int insertIndex = (index >= 0 && index < canvas.Children.Count) ? index : 0;
                foreach (UIElement uie in _uiElements)
                {
                    // Another highlighter of the same key may already have placed the shared Path,
                    // and WPF throws when an element is added twice to one panel.
                    if (!canvas.Children.Contains(uie))
                        canvas.Children.Insert(insertIndex, uie);
                }

                // Restores figures kept by a preserveData removal; the Contains check avoids
                // duplicating ones still present.
                foreach (PathFigure pf in _pathFigures)
                {
                    if (!_pathGeometry.Figures.Contains(pf))
                        _pathGeometry.Figures.Add(pf);
                }
            }
        }

        public override void Transform(Matrix mat)
        {
            Matrix = mat;
            // Points stay in untransformed coordinates; RedrawPath applies the matrix to a copy
            // each time, so repeated transforms do not compound, and it keeps erased gaps as
            // separate figures.
            RedrawPath();
        }

        public override void ApplyTransform(Matrix mat)
        {
            // Multiply applies _matrix first, then mat. Example: a current translate (10,0)
            // followed by scale 2 maps raw point (1,0) to (11,0), then to (22,0).
            Matrix applied = Matrix.Multiply(_matrix, mat);
            Transform(applied);
        }

        public override bool ValidateHitTest(Point pt)
        {
            // A temporary geometry of only this stroke's figures keeps hits on other strokes of
            // the same key from counting. Points within 20 absolute units of the stroked outline
            // count as hits.
            PathGeometry geo = new PathGeometry(_pathFigures);
            return geo.StrokeContains(new Pen((_uiElements[0] as System.Windows.Shapes.Path).Stroke, (_uiElements[0] as System.Windows.Shapes.Path).StrokeThickness), pt, 20, ToleranceType.Absolute);
        }

        private void RemovePathFigures(bool bPreserveData = false)
        {
            foreach (PathFigure pf in _pathFigures)
                _pathGeometry.Figures.Remove(pf);
            // RedrawPath uses the default false, so its figures are rebuilt from scratch rather
            // than accumulated.
            if (!bPreserveData)
                _pathFigures.Clear();
        }

        /// <summary>
        /// Rebuilds this stroke's figures from Points and starts a new figure after each point
        /// whose IsConnectedToNext is false. Example: A, B, C, D with B unconnected gives figures
        /// A→B and C→D. It returns false in every case.
        /// </summary>
        public override bool RedrawPath()
        {
            RemovePathFigures();

            if (Points.Count == 0)
            {
                return false;
            }
            _figure = new PathFigure();
            _segment = new PolyLineSegment();
            _figure.Segments.Add(_segment);
            _pathGeometry.Figures.Add(_figure);
            _pathFigures.Add(_figure);
            Point[] transformedPoints = Extensions.Transform(_matrix, Points);
            _figure.StartPoint = transformedPoints[0];

            for (int i = 1; i < Points.Count; i++)
            {
                if (!Points[i - 1].IsConnectedToNext)
                {
                    _figure = new PathFigure();
                    _pathGeometry.Figures.Add(_figure);
                    _pathFigures.Add(_figure);

                    _figure.StartPoint = transformedPoints[i];
                    _segment = new PolyLineSegment();
                    _figure.Segments.Add(_segment);
                }
                else
                {
                    _segment.Points.Add(transformedPoints[i]);
                }
    
            }
            return false;
        }

        public override InkBase NewInk()
        {
            // Passes the same dictionary, so the new stroke joins this key's group and shares its
            // Path.
            return new Highlighter(_color, _penWidth, _existingHighlighters);
        }

        public override System.Windows.Ink.Stroke ToStroke()
        {
            System.Windows.Ink.Stroke stroke = base.ToStroke();
            // Marks the exported stroke as a highlighter in its drawing attributes, matching the
            // see-through look drawn here.
            stroke.DrawingAttributes.IsHighlighter = true;
            return stroke;
        }
    }


    /// <summary>
    /// Value key pairing a color with a width. Two keys are equal only when both match exactly, so
    /// widths 4.0 and 4.0000001 map to different Paths.
    /// </summary>
    public class HighlighterKey
    {
        Color _color;
        double _width;
        internal HighlighterKey(Color c, double width)
        {
            _color = c;
            _width = width;
        }

        public override bool Equals(object obj)
        {
            HighlighterKey o = obj as HighlighterKey;
            return o != null
                    && _color == o._color
                    && _width == o._width;
        }

        public override int GetHashCode()
        {
            // Equal keys have equal parts and so equal hashes, which keeps the hash consistent
            // with Equals for dictionary use.
            return _color.GetHashCode() ^ _width.GetHashCode();
        }

        public override string ToString()
        {
            return String.Format("HighlighterKey: {0}, {1}", _color, _width);
        }
    }
}
