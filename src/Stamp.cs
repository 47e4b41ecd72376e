/*
 * Places an image as an annotation: the raw box is the image's size at the start position, and
 * five points trace its outline back to the start, so point-based code sees a closed rectangle.
 * Transforms and removal act on the image directly rather than on the shared element list.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Ink;
using System.Xml.Serialization;
using System.Windows.Media;
using System.Windows.Controls;
namespace VellaNia
{
    public class Stamp : InkBase
    {
        private Image _img;
        private double _startX;
        private double _startY;

        public Stamp(Image img, double startX, double startY)
            : base(Colors.Black, 0)
        {
            this._img = img;
            this._startX = startX;
            this._startY = startY;

            this._originalRect = new Rect(_startX, _startY, _img.Width, _img.Height);
            this._points.Add(new VelleVioBase.InkPoint(_startX, _startY));
            this._points.Add(new VelleVioBase.InkPoint(_startX + _img.Width, _startY));
            this._points.Add(new VelleVioBase.InkPoint(_startX + _img.Width, _startY + _img.Height));
            this._points.Add(new VelleVioBase.InkPoint(_startX, _startY + _img.Height));
            this._points.Add(new VelleVioBase.InkPoint(_startX, _startY));
        }

        public Image GetImage()
        {
            return this._img;
        }

        public override Rect GetBounds()
        {
            // Returns the raw image box without the pen padding the base adds.
            return this._originalRect;
        }

        public override Rect GetTransformedBounds()
        {
            // Rect.Transform bounds all four transformed corners, so the box stays normalised and
            // covers the image under a rotation or skew too.
            return Rect.Transform(_originalRect, _matrix);
        }

        public override void ApplyTransform(Matrix mat)
        {
            Matrix = Matrix.Multiply(_matrix, mat);
            // The image itself takes the combined matrix.
            _img.RenderTransform = new MatrixTransform(_matrix);
        }


        public override void RemoveFromCanvas(Canvas canvas, bool preserveData = false)
        {
            if (this._img != null)
            {
                // Only the image is taken off the canvas.
                canvas.Children.Remove(_img);
            }
        }
    }
}
