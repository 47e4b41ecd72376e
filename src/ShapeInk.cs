/*
 * Turns a recognised shape into ordinary ink: a polyline's points are copied as they are, a circle
 * or ellipse becomes a closed outline and any other ellipse type an open arc. The points then go
 * through AddPoint and CompleteStroke so bounds and stroke state build as if drawn. Any other
 * object, or degenerate radii or sweep, leaves the ink with no points.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Ink;
using System.Xml.Serialization;
using System.Windows.Media;
using System.Windows.Controls;
namespace VellaNia
{
    public class ShapeInk : Ink
    {
        private List<Point> _generatedPoints;

        private const double EllipseStepLength = 3.0;

        public ShapeInk(Color color, double penWidth, object recognizedShape )
            : base( color, penWidth )
        {
            _groupable = false;
            _generatedPoints = new List<Point>();

            int nGeneratePointsNumber = 0;

            if (recognizedShape is HWRUtils.PolyLineFromHWR)
            {
                HWRUtils.PolyLineFromHWR pShape = recognizedShape as HWRUtils.PolyLineFromHWR;
                nGeneratePointsNumber = pShape.Points.Count;
                for (int i = 0; i < nGeneratePointsNumber; i++)
                {
                    _generatedPoints.Add(pShape.Points[i]);
                }
            }
            else if (recognizedShape is HWRUtils.EllipseFromHWR)
            {
                HWRUtils.EllipseFromHWR eShape = recognizedShape as HWRUtils.EllipseFromHWR;
                if (eShape.type != null && (eShape.type == "circle" || eShape.type == "ellipse"))
                {
                    // Full shapes sweep 0 to 2π and close the path; other types sweep from
                    // StartAngle by SweepAngle and stay open.
                    ConvertEllipseToPoints(new Point(eShape.CenterX, eShape.CenterY), eShape.MaxRadius, eShape.MinRadius, EllipseStepLength, 0, 2 * Math.PI, eShape.Orientation, true);
                }
                else
                {
                    ConvertEllipseToPoints(new Point(eShape.CenterX, eShape.CenterY), eShape.MaxRadius, eShape.MinRadius, EllipseStepLength, eShape.StartAngle, eShape.StartAngle + eShape.SweepAngle, eShape.Orientation, false);
                }

            }

            nGeneratePointsNumber = _generatedPoints.Count;
            if (nGeneratePointsNumber > 0)
            {
                for (int i = 0; i < nGeneratePointsNumber; i++)
                {
                    // AddPoint drops a point equal to the one before it, so fewer points can be
                    // stored than were generated.
                    this.AddPoint(new VelleVioBase.InkPoint(_generatedPoints[i]));
                }
                this.CompleteStroke(new VelleVioBase.InkPoint(_generatedPoints[nGeneratePointsNumber - 1]));
            }
        }

        private void ConvertEllipseToPoints(Point center, double radiusX, double radiusY, double stepLength, double startAngle, double endAngle, double rotation, bool bClosePath)
        {
            // Degenerate input returns without adding points.
            if (radiusX <= 0 || radiusY <= 0 || stepLength <= 0 || (startAngle == endAngle))
                return;

            // Direction follows the sign of the sweep; both loops stop before reaching endAngle.
            int ndirection = startAngle < endAngle ? 1 : -1;

            // The step angle is asin(stepLength/2 / r) for the larger radius, the angle whose
            // chord on that circle is stepLength. Example: radius 100 and step 3 give about 0.015
            // rad, roughly 419 points for a full turn plus the closing one.
            double radius = (radiusX > radiusY ? radiusX : radiusY);
            // The sweep supposed as pie, so step angle should be corrected; a radius below half
            // the step is capped at a quarter turn
            double step = Math.Asin(Math.Min(1, stepLength/2 / radius));
            step *= ndirection;

            _generatedPoints.Clear();
            if (ndirection > 0)
            {
                for (double a = startAngle; a < endAngle; a += step)
                {
                    double x = radiusX * Math.Cos(a);
                    double y = radiusY * Math.Sin(a);
                    _generatedPoints.Add(new Point(center.X + x, center.Y + y));
                }
            }
            else
            {
                for (double a = startAngle; a > endAngle; a += step)
                {
                    double x = radiusX * Math.Cos(a);
                    double y = radiusY * Math.Sin(a);
                    _generatedPoints.Add(new Point(center.X + x, center.Y + y));
                }
            }
            // Repeating the first point makes the outline meet itself.
            if (bClosePath && _generatedPoints.Count > 0)
                _generatedPoints.Add(new Point(_generatedPoints[0].X, _generatedPoints[0].Y));

            // Points are built on an axis-aligned ellipse, then rotated about the centre; rotation
            // is in radians and RotateTransform takes degrees.
            if (rotation != 0)
            {
                RotateTransform trans = new RotateTransform(rotation / Math.PI * 180, center.X, center.Y);
                int nCount = _generatedPoints.Count;
                Point pt;

                for (int i = 0; i < nCount; i++)
                {
                    pt = trans.Transform(_generatedPoints[i]);
                    _generatedPoints[i] = pt;
                }
            }
        }
    }
}
