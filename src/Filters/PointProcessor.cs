using VelleVioBase;
using System.Collections.Generic;

namespace VellaNia.Filters
{
    /// <summary>
    /// Represents a filter of touch points. The default behavior is to pass through all points.
    /// </summary>
    public class PointProcessor
    {
        /// <summary>
        /// Called when a pointer down event occurs
        /// </summary>
        /// <param name="point">The current pointer input</param>
        /// <returns>The points that are after filtering this input</returns>
        public virtual List<InkPoint> PointerDown(InkPoint point)
        {
            // Each call returns a new single-item list, so callers may change the result freely.
            return new List<InkPoint>() { point };
        }

        /// <summary>
        /// Called when a pointer move event occurs
        /// </summary>
        /// <param name="point">The current pointer input</param>
        /// <returns>The points that are after filtering this input</returns>
        public virtual List<InkPoint> PointerMove(InkPoint point)
        {
            return new List<InkPoint>() { point };
        }

        /// <summary>
        /// Called when a pointer up event occurs
        /// </summary>
        /// <param name="point">The current pointer input</param>
        /// <returns>The points that are after filtering this input</returns>
        public virtual List<InkPoint> PointerUp(InkPoint point)
        {
            return new List<InkPoint>() { point };
        }
    };
}
