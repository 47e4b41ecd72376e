namespace VellaNia
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Windows;

    /// <summary>
    /// Handwriting-recognition helper: hands strokes to the shape recognition engine that the ink
    /// layer gives it and turns the engine's result into a shape.
    /// </summary>
    /// <remarks>
    /// The engine's result is <c>polyline x1 y1 x2 y2 ...</c> or
    /// <c>circle|ellipse|arc cx cy maxRadius minRadius orientation startAngle sweepAngle</c>, with
    /// whitespace between the parts and numbers in the invariant culture. The orientation and the
    /// angles are in radians. Any other result names no shape.
    /// </remarks>
    public class HWRUtils
    {
        private static readonly HWRUtils _instance = new HWRUtils();
        private IShapeRecognitionEngine _shapeEngine;

        /// <summary>
        /// Returns the shared instance. A non-null engine replaces the one it holds; null leaves it
        /// unchanged.
        /// </summary>
        public static HWRUtils GetInstance(IShapeRecognitionEngine shapeEngine)
        {
            if (shapeEngine != null)
                _instance._shapeEngine = shapeEngine;
            return _instance;
        }

        /// <summary>
        /// Recognises the strokes as one shape.
        /// </summary>
        /// <returns>
        /// A <see cref="PolyLineFromHWR"/> or an <see cref="EllipseFromHWR"/>, or null when there is
        /// no available engine or its result names no shape.
        /// </returns>
        public object RecognizeShapeFromStrokes(List<InkBase> strokes)
        {
            if (_shapeEngine == null || !_shapeEngine.IsAvailable() || !_shapeEngine.StartSession())
                return null;

            string result = _shapeEngine.AddStrokes(strokes) ? _shapeEngine.GetResult() : null;
            _shapeEngine.EndSession();
            return ParseShape(result);
        }

        private static object ParseShape(string result)
        {
            string[] parts = (result ?? string.Empty).Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
            if (parts.Length == 0)
                return null;

            double[] values = new double[parts.Length - 1];
            for (int i = 0; i < values.Length; i++)
            {
                if (!double.TryParse(parts[i + 1], NumberStyles.Float, CultureInfo.InvariantCulture, out values[i]))
                    return null;
            }

            if (parts[0] == "polyline" && values.Length >= 2 && values.Length % 2 == 0)
            {
                PolyLineFromHWR polyLine = new PolyLineFromHWR();
                for (int i = 0; i < values.Length; i += 2)
                    polyLine.Points.Add(new Point(values[i], values[i + 1]));
                return polyLine;
            }

            if ((parts[0] == "circle" || parts[0] == "ellipse" || parts[0] == "arc") && values.Length == 7)
            {
                return new EllipseFromHWR
                {
                    type = parts[0],
                    CenterX = values[0],
                    CenterY = values[1],
                    MaxRadius = values[2],
                    MinRadius = values[3],
                    Orientation = values[4],
                    StartAngle = values[5],
                    SweepAngle = values[6]
                };
            }
            return null;
        }

        /// <summary>
        /// A recognised polyline, its points in order.
        /// </summary>
        public class PolyLineFromHWR
        {
            public List<Point> Points { get; } = new List<Point>();
        }

        /// <summary>
        /// A recognised circle, ellipse or arc; the orientation and the angles are in radians.
        /// </summary>
        public class EllipseFromHWR
        {
            /// <summary>"circle", "ellipse" or "arc".</summary>
            public string type { get; set; }
            public double CenterX { get; set; }
            public double CenterY { get; set; }
            public double MaxRadius { get; set; }
            public double MinRadius { get; set; }
            public double Orientation { get; set; }
            public double StartAngle { get; set; }
            public double SweepAngle { get; set; }
        }
    }
}
