using System.Collections.Generic;
using System.Windows;
using VellaNia.Eraser;
using VelleVioBase;
using Xunit;

namespace VellaNia.Tests
{
    public class EraserTests
    {
        private static List<InkPoint> Stroke(params double[] xy)
        {
            List<InkPoint> points = new List<InkPoint>();
            for (int i = 0; i < xy.Length; i += 2)
                points.Add(new InkPoint(xy[i], xy[i + 1]));
            return points;
        }

        [Fact]
        public void CircleThroughTheMiddleCutsTheStrokeInTwo()
        {
            List<InkPoint> points = Stroke(0, 0, 100, 0);

            EraseResult result = EraseByCircle.Erase(points, new Point(50, 0), 10, new Rect(0, 0, 100, 1));

            Assert.True(result.IsModified);
            Assert.Equal(new[] { new Point(0, 0), new Point(40, 0), new Point(60, 0), new Point(100, 0) },
                result.Result.ToPoints());
            Assert.True(result.Result[0].IsConnectedToNext);
            Assert.False(result.Result[1].IsConnectedToNext);
            Assert.True(result.Result[2].IsConnectedToNext);
        }
    }
}
