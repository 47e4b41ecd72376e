/*
 * Temporary ink that, once finished and placed on a canvas, tries to read itself as a circle or
 * ellipse or as a five-point polyline. On a match it records a target box in screen coordinates
 * relative to the display it falls on, marks the result as spotlight for an ellipse or not for a
 * polyline, and queues the completed-action and removal events; PerformCompletedAction later hands
 * that result to the ink layer. Otherwise, or when the layer has no spotlight/magnifier listener,
 * the ink waits FadeTimeSeconds, fades over one second and asks to be removed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media.Animation;
using System.Windows.Ink;
using System.Xml.Serialization;
using System.Windows.Media;
using System.Windows.Controls;
using System.Windows.Threading;

namespace VellaNia
{
	public class MagicInk : Ink
    {
        private double         _fadeTimeSeconds = DefaultFadeTimeSeconds;
        private Storyboard     _sb;
        /// <summary>
        /// Null until a shape is matched; true for an ellipse, false for a five-point polyline.
        /// PerformCompletedAction acts only when it has a value.
        /// </summary>
        private bool?          _isSpotlight;
        private int            _displayNum;
        /// <summary>
        /// Target box in screen units, offset to the origin of the display area it maps to.
        /// </summary>
        private Rect           _rcTargetScreen         = new Rect();

        private const double   DefaultFadeTimeSeconds  = 6.0;
        private const double   MinimumFadeTimeSeconds  = 2.0;
        private const double   DefaultFadeDurationMillis = 1000;
        private const double   EighthPI                = Math.PI / 8;

        public double FadeTimeSeconds
        {
            get 
            { 
                return _fadeTimeSeconds; 
            }
        }

        public bool? IsSpotlight
        {
            get { return _isSpotlight; }
        }

        public Rect RectTargetScreen
        {
            get { return _rcTargetScreen; }
        }

        public int DisplayNum
        {
            get { return _displayNum; }
        }

        public MagicInk(Color color, double penWidth, double fadeTimeS ) 
			: base(color, penWidth)
		{
            // The fade delay is at least two seconds: 1.5 becomes 2.0, while 6.0 stays.
            _fadeTimeSeconds        = Math.Max(MagicInk.MinimumFadeTimeSeconds, fadeTimeS);
			_eraseable				= false;
			_groupable				= false;
			_temporary				= true;
			_hasActionOnCompleted	= true;
			_shouldHaveClickHelper	= false;
		}
		
        public override bool CompleteStroke(VelleVioBase.InkPoint point)
        {
            return base.CompleteStroke(point);
        }

		public override void RemoveFromCanvas(Canvas canvas, bool preserveData = false)
		{
		    // Stopping the fade first clears _sb, so a later Completed from the old storyboard
		    // cannot request removal again.
		    RemoveAnimation();             
			foreach (UIElement el in _uiElements)
			{
				canvas.Children.Remove(el);
			}
		}

        public override void AddToCanvas(Canvas canvas)
        {
            if (canvas != null)
            {
                foreach (UIElement el in _uiElements)
                {
                    if (!canvas.Children.Contains(el))
                        canvas.Children.Add(el);
                }

                // Recognition runs only once the stroke is finished; while it is still being drawn
                // the elements are just shown.
                if (!IsActiveStroke)
                    ProcessMagic(canvas);
            }
        }

        public override void InsertToCanvas(Canvas canvas, int index)
        {
            if (canvas != null)
            {
                if (index >= 0 && index < canvas.Children.Count)
                {
                    foreach (UIElement el in _uiElements)
                    {
                        if (!canvas.Children.Contains(el))
                            canvas.Children.Insert(index, el);
                    }

                    if (!IsActiveStroke)
                        ProcessMagic(canvas);
                }
                else
                {
                    AddToCanvas(canvas);
                }
            }
        }

        public override void PerformCompletedAction(IInkLayer layer)
        {
            // Only a matched shape is forwarded to the layer.
            if( _isSpotlight.HasValue )
                layer.RaiseSpotlightMagnifierTriggered(_isSpotlight.Value, _displayNum, _rcTargetScreen, _color);

            base.PerformCompletedAction(layer);
        }

        private void ProcessMagic(Canvas c)
        {
            bool bStartAnimation = true;
            // Clears any earlier result, because each add to a canvas reruns recognition.
            _isSpotlight = null;

            List<InkBase> listStrokes = new List<InkBase>();
            listStrokes.Add( this );

            IInkLayer mainLayer = c as IInkLayer;
            // Recognition runs when the canvas is not an ink layer or when the layer reports a
            // spotlight/magnifier listener; otherwise the ink goes straight to the fade.
            if( mainLayer == null || mainLayer.HasSpotlightMagnifierListener() )
            {
                object shape = HWRUtils.GetInstance(null).RecognizeShapeFromStrokes(listStrokes);

                if (shape != null)
                {
                    if (shape is HWRUtils.EllipseFromHWR)
                    {
                        HWRUtils.EllipseFromHWR eShape = shape as HWRUtils.EllipseFromHWR;
                        if (eShape.type != null && (eShape.type == "circle" || eShape.type == "ellipse"))
                        {
                            double dOrientation = eShape.Orientation;
                            bool? normalizationRect = null;

                            // Orientation is moved into 0..2π so the sectors below see each angle
                            // once. Example: -π/2 becomes 3π/2.
                            if (dOrientation < 0)
                                dOrientation += Math.PI * 2;

                            // Within π/8 of 0 or π the major axis lies horizontal, so the box is
                            // MaxRadius wide; within π/8 of π/2 or 3π/2 it lies vertical and is
                            // MinRadius wide. Diagonal ellipses leave normalizationRect null and
                            // fall through to the fade. Example: 3π/2 lies in (11π/8, 13π/8],
                            // giving true.
                            if ((dOrientation >= 0 && dOrientation <= EighthPI) || (dOrientation > EighthPI * 15 && dOrientation <= Math.PI * 2))
                            {
                                //  Normalization rectangle is of W x H
                                normalizationRect = false;
                            }
                            else if (dOrientation > EighthPI * 7 && dOrientation <= EighthPI * 9)
                            {
                                //  Normalization rectangle is of W x H
                                normalizationRect = false;
                            }
                            else if (dOrientation > EighthPI * 3 && dOrientation <= EighthPI * 5)
                            {
                                //  Normalization rectangle is of H x W
                                normalizationRect = true;
                            }
                            else if (dOrientation > EighthPI * 11 && dOrientation <= EighthPI * 13)
                            {
                                //  Normalization rectangle is of H x W
                                normalizationRect = true;
                            }

                            if (normalizationRect != null)
                            {
                                double halfWidth = (bool)normalizationRect ? eShape.MinRadius : eShape.MaxRadius;
                                double halfHeight = (bool)normalizationRect ? eShape.MaxRadius : eShape.MinRadius;

                                Point topLeft = new Point(eShape.CenterX - halfWidth, eShape.CenterY - halfHeight);
                                Point bottomRight = new Point(eShape.CenterX + halfWidth, eShape.CenterY + halfHeight);
                                topLeft = c.PointToScreen(topLeft);
                                bottomRight = c.PointToScreen(bottomRight);

                                // The display number comes from the converted top-left corner; the
                                // box is rebuilt from minimums and absolute differences so it
                                // stays valid whatever order the converted corners come in.
                                int targetDisplayNum = VelleVioBase.DisplayMapper.GetDisplayNumForScreenPoint(topLeft);
                                Rect targetMagRect = new Rect(new Point(Math.Min(topLeft.X, bottomRight.X), Math.Min(topLeft.Y, bottomRight.Y)), new Size(Math.Abs(bottomRight.X - topLeft.X), Math.Abs(bottomRight.Y - topLeft.Y)));
                                Rect displayArea = VelleVioBase.DisplayMapper.GetScreenBoundsForDisplay(VelleVioBase.DisplayMapper.MapRectToDisplay(targetMagRect));

                                // Shifts the box so it is relative to the origin of the area
                                // returned for its display.
                                targetMagRect.Offset(-displayArea.X, -displayArea.Y);

                                _isSpotlight = true;
                                _displayNum = targetDisplayNum;
                                _rcTargetScreen = targetMagRect;

                                // Queued rather than raised now, so handlers run after this canvas
                                // call returns; it is queued ahead of the removal request below.
                                Dispatcher.CurrentDispatcher.BeginInvoke(new Action(RaiseAnnotationCompletedActionRequired));

                                bStartAnimation = false;
                            }
                        }
                    }
                    else
                    {
                        HWRUtils.PolyLineFromHWR polyLine = shape as HWRUtils.PolyLineFromHWR;
                        // Only a polyline of exactly five points is used; any other count falls
                        // through to the fade.
                        if (polyLine.Points.Count == 5)
                        {
                            polyLine.Points.AveragePoint();

                            double leftMost = double.MaxValue;
                            double rightMost = double.MinValue;
                            double topMost = double.MaxValue;
                            double bottomMost = double.MinValue;
                            for (int i = 0; i < 5; i++)
                            {
                                Point pt = polyLine.Points[i];

                                leftMost = Math.Min(leftMost, pt.X);
                                rightMost = Math.Max(rightMost, pt.X);
                                topMost = Math.Min(topMost, pt.Y);
                                bottomMost = Math.Max(bottomMost, pt.Y);
                            }

                            Point topLeft = c.PointToScreen(new Point(leftMost, topMost));
                            Point bottomRight = c.PointToScreen(new Point(rightMost, bottomMost));
                            Rect targetMagRect = new Rect(new Point(Math.Min(topLeft.X, bottomRight.X), Math.Min(topLeft.Y, bottomRight.Y)), new Size(Math.Abs(bottomRight.X - topLeft.X), Math.Abs(bottomRight.Y - topLeft.Y)));
                            // In this branch the display number comes from the normalised box's
                            // top-left.
                            int targetDisplayNum = VelleVioBase.DisplayMapper.GetDisplayNumForScreenPoint(targetMagRect.TopLeft);
                            Rect displayArea = VelleVioBase.DisplayMapper.GetScreenBoundsForDisplay(VelleVioBase.DisplayMapper.MapRectToDisplay(targetMagRect));

                            targetMagRect.Offset(-displayArea.X, -displayArea.Y);

                            _isSpotlight = false;
                            _displayNum = targetDisplayNum;
                            _rcTargetScreen = targetMagRect;

                            Dispatcher.CurrentDispatcher.BeginInvoke(new Action(RaiseAnnotationCompletedActionRequired));

                            bStartAnimation = false;
                        }
                    }
                }
            }

            // Without a match the ink fades; with one, removal is queued right behind the
            // completed action.
            if (bStartAnimation)
            {
                StartAnimation();
            }
            else
            {
                Dispatcher.CurrentDispatcher.BeginInvoke(new Action(RaiseTemporaryAnnotationShouldBeRemoved));
            }
        }

        private void RemoveAnimation()
        {
            if (_sb != null)
            {
                // The field is cleared before Remove so sb_Completed, seeing null, raises nothing
                // for a cancelled storyboard.
                Storyboard sb = _sb;
                _sb = null;
                sb.Remove();
            }
        }

        private void StartAnimation()
        {
            RemoveAnimation();

            Storyboard sb = new Storyboard();
            // BeginTime delays the whole fade. Example: a 6 second delay plus the 1000 ms
            // animation leaves the ink invisible after 7 seconds.
            sb.BeginTime = TimeSpan.FromSeconds(_fadeTimeSeconds);
             
            foreach (UIElement el in _uiElements)
            {
                // One animation per element takes its Opacity from the current value to 0.
                DoubleAnimation da = new DoubleAnimation(0, TimeSpan.FromMilliseconds(MagicInk.DefaultFadeDurationMillis));
                Storyboard.SetTarget(da, el);
                Storyboard.SetTargetProperty(da, new PropertyPath(UIElement.OpacityProperty));
                sb.Children.Add(da);
            }

            sb.Completed += sb_Completed;
            _sb = sb;
            sb.Begin();
        }

        private void sb_Completed(object sender, EventArgs e)
        {
            // The null check lets only the live storyboard request removal, and only once.
            if (_sb != null)
            {
                _sb = null;

                RaiseTemporaryAnnotationShouldBeRemoved();                
            }
        }
    }
}
