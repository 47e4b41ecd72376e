namespace VelleVioBase
{
    using System;
    using System.Windows;
    using Screen = System.Windows.Forms.Screen;

    /// <summary>
    /// Maps screen coordinates to displays. A display's number is its index in
    /// Screen.AllScreens.
    /// </summary>
    public static class DisplayMapper
    {
        /// <summary>
        /// The display that holds the point, or else the one whose bounds are nearest to it.
        /// </summary>
        public static int GetDisplayNumForScreenPoint(Point point)
        {
            Screen[] screens = Screen.AllScreens;
            int nearest = 0;
            double nearestDistance = double.MaxValue;
            for (int i = 0; i < screens.Length; i++)
            {
                Rect bounds = GetScreenBoundsForDisplay(i);
                double dx = Math.Max(0, Math.Max(bounds.Left - point.X, point.X - bounds.Right));
                double dy = Math.Max(0, Math.Max(bounds.Top - point.Y, point.Y - bounds.Bottom));
                double distance = dx * dx + dy * dy;
                if (distance < nearestDistance)
                {
                    nearest = i;
                    nearestDistance = distance;
                }
            }
            return nearest;
        }

        /// <summary>
        /// The display that holds the largest part of the rect; one it misses entirely falls to
        /// the display nearest its centre.
        /// </summary>
        public static int MapRectToDisplay(Rect rect)
        {
            int best = -1;
            double bestArea = 0;
            for (int i = 0; i < Screen.AllScreens.Length; i++)
            {
                Rect overlap = Rect.Intersect(rect, GetScreenBoundsForDisplay(i));
                if (!overlap.IsEmpty && overlap.Width * overlap.Height > bestArea)
                {
                    best = i;
                    bestArea = overlap.Width * overlap.Height;
                }
            }
            return best >= 0 ? best : GetDisplayNumForScreenPoint(new Point(rect.X + rect.Width / 2, rect.Y + rect.Height / 2));
        }

        public static Rect GetScreenBoundsForDisplay(int displayNum)
        {
            System.Drawing.Rectangle bounds = Screen.AllScreens[displayNum].Bounds;
            return new Rect(bounds.X, bounds.Y, bounds.Width, bounds.Height);
        }
    }
}
