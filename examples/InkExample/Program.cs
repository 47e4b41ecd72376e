namespace InkExample
{
    using System;
    using System.Collections.Generic;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media;
    using System.Windows.Threading;
    using VellaNia;
    using VellaNia.Eraser;
    using VellaNia.Stubs;
    using VelleVioBase;

    /// <summary>
    /// Does the ink layer's part for the library: hands it the shape engine and a canvas that is
    /// an IInkLayer, draws strokes on it and prints what comes back. Runs on Windows.
    /// </summary>
    public static class Program
    {
        [STAThread]
        public static void Main()
        {
            HWRUtils.GetInstance(new ShapeRecognitionEngine());
            InkLayer layer = new InkLayer();
            Window window = new Window { Title = "InkExample", Width = 640, Height = 480, Content = layer };
            window.Show();

            // A line erased in its middle by a round eraser comes apart into two pieces.
            Ink ink = new Ink(Colors.Black, 4);
            ink.AddPoint(new InkPoint(20, 50));
            ink.AddPoint(new InkPoint(220, 50));
            ink.CompleteStroke(new InkPoint(220, 50));
            ink.AddToCanvas(layer);
            if (EraseByCircle.Erase(ink.Points, new Point(120, 50), 10, ink.GetBounds()).IsModified)
            {
                ink.RedrawPath();
                ink.RemoveFromCanvas(layer);
                foreach (InkBase piece in ink.SplitAnnotation())
                {
                    piece.AddToCanvas(layer);
                    Console.WriteLine("Piece from {0} to {1}", piece.Points[0].PointData, piece.Points[piece.Points.Count - 1].PointData);
                }
            }

            // A magic circle asks the layer for a spotlight, then leaves the layer.
            MagicInk magic = new MagicInk(Colors.Red, 4, 6);
            DispatcherFrame frame = new DispatcherFrame();
            magic.AnnotationCompletedActionRequired += (sender, e) => magic.PerformCompletedAction(layer);
            magic.TemporaryAnnotationShouldBeRemoved += (sender, e) =>
            {
                magic.RemoveFromCanvas(layer);
                frame.Continue = false;
            };
            for (int i = 0; i <= 36; i++)
                magic.AddPoint(new InkPoint(320 + 60 * Math.Cos(i * Math.PI / 18), 240 + 60 * Math.Sin(i * Math.PI / 18)));
            magic.CompleteStroke(magic.Points[magic.Points.Count - 1]);
            magic.AddToCanvas(layer);
            Dispatcher.PushFrame(frame);

            // A square drawn by hand becomes a ShapeInk of the rectangle recognised in it.
            Ink square = new Ink(Colors.Blue, 2);
            foreach (Point point in new[] { new Point(400, 300), new Point(500, 302), new Point(498, 400), new Point(401, 398), new Point(400, 301) })
                square.AddPoint(new InkPoint(point));
            square.CompleteStroke(square.Points[square.Points.Count - 1]);
            object rectangle = HWRUtils.GetInstance(null).RecognizeShapeFromStrokes(new List<InkBase> { square });
            ShapeInk shape = new ShapeInk(Colors.Blue, 2, rectangle);
            shape.AddToCanvas(layer);
            Console.WriteLine("Shape bounds: {0}", shape.GetBounds());

            window.Close();
        }
    }

    /// <summary>
    /// The ink layer: a canvas that prints each spotlight or magnifier request.
    /// </summary>
    public class InkLayer : Canvas, IInkLayer
    {
        public bool HasSpotlightMagnifierListener()
        {
            return true;
        }

        public void RaiseSpotlightMagnifierTriggered(bool isSpotlight, int displayNum, Rect rcTargetScreen, Color? penColor)
        {
            Console.WriteLine("{0} requested on display {1} at {2}", isSpotlight ? "Spotlight" : "Magnifier", displayNum, rcTargetScreen);
        }
    }
}
