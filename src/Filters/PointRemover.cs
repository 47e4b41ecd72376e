using System.Windows;
using VelleVioBase;

namespace VellaNia.Filters
{
    /// <summary>
    /// Represents a filter which removes points
    /// </summary>
    /// <remarks>
    /// This filter was first implemented for the mouse driver, which moved far 
    /// too slowly and had to filter the input instead
    /// </remarks>
    public class PointRemover
    {
        /// <summary>
        /// Default constructor, which uses default initial threshold parameters
        /// </summary>
        public PointRemover()
        {
            // The default of 2 points per second sets a time threshold of 500 ms.
            InitializePPS(2);
            // The squared threshold is kept so exact distance checks can skip the square root. For
            // example, 4 px gives 16.
            _minMoveThresholdSquared = _minMoveThreshold * _minMoveThreshold;
        }

        /// <summary>
        /// Constructor in which the time and distance can be set
        /// </summary>
        /// <param name="timeThreshold">Time threshold in milliseconds</param>
        /// <param name="moveThreshold">Move threshold in pixels</param>
        public PointRemover(double timeThreshold, double moveThreshold)
        {
            // This constructor does not call InitializePPS. A timeThreshold of 0 turns off the age
            // check, so only distance decides.
            _maxTimeThreshold = timeThreshold;
            _minMoveThreshold = moveThreshold;
            _minMoveThresholdSquared = _minMoveThreshold * _minMoveThreshold;
        }

        /// <summary>
        /// Initializes the PPS instead of using the time/move thresholds
        /// </summary>
        /// <param name="pps">PPS to calculate from</param>
        private void InitializePPS(uint pps)
        {
            if (pps > 0)
            {
                // 1 sec / number of points over that second = max time between two given points
                _maxTimeThreshold = 1000f / pps;
            }
            else
            {
                _maxTimeThreshold = 0;
            }
        }
        private double _maxTimeThreshold;
        private double _minMoveThreshold = 4.0;
        private double _minMoveThresholdSquared;

        /// <summary>
        /// Last point received by the remover, which is used to calculate
        /// whether a given point should be considered for removal.
        /// </summary>
        private InkPoint _lastPoint = InkPoint.Empty;
        private bool bUseEstimatedDistance = true;

        /// <summary>
        /// Enable/Disable estimated distance calculation. Estimation is less accurate but faster
        /// </summary>
        /// <param name="bEstimate">
        /// true: Used estimated distance 
        /// false: Gets the exact distance
        /// </param>
        public void UseEstimatedDistance(bool bEstimate)
        {
            bUseEstimatedDistance = bEstimate;
        }

        /// <summary>
        /// Called when a new pointer data needs to be considered for filtration
        /// </summary>
        /// <param name="pt">New pointer data being considered</param>
        /// <returns>True if the filter should filter out the point</returns>
        public bool ShouldRemovePoint(InkPoint pt)
        {
            // If not filtering by age (ie: too slow, and no point needs
            // to be filtered out)
            if (!ShouldFilterByAge(pt.Timestamp))
            {
                // Ignore filtering by distance
                return false;
            }

            // Output true if the point should be filtered out
            return ShouldRemovePointByDistance(pt.PointData);
        }

        /// <summary>
        /// Called when all comparisons between two given points are finished
        /// </summary>
        /// <param name="pt"></param>
        public void UpdateLastPoint(InkPoint pt)
        {
            // The caller decides when to update the last point. Distances are measured from the
            // last point the caller recorded, not from the last point it tested.
            _lastPoint = pt;
        }

        /// <summary>
        /// Determines whether a point should be filtered based on its age
        /// since the last event (ie: if the move event occurred before
        /// the milliseconds threshold _maxTimeThreshold)
        /// </summary>
        /// <param name="dwEventTimestamp">
        /// Timestamp of the event which has occurred on the filter
        /// </param>
        /// <returns></returns>
        private bool ShouldFilterByAge(long dwEventTimestamp)
        {
            // If there is no time threshold or no last point recorded yet,
            // then leave the decision to the distance filter
            if (_maxTimeThreshold == 0 || _lastPoint.IsEmpty())
            {
                return true;
            }

            // Move is too fast, start filtering these points
            if ((float)(dwEventTimestamp - _lastPoint.Timestamp) < _maxTimeThreshold)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Measures the distance between two given points based on an estimated formula.
        /// </summary>
        /// <param name="pt">First point to compare</param>
        /// <param name="lastPt">Second point to compare</param>
        /// <returns>The estimated distance between two given points</returns>
        private uint EstimateDistanceMoved(Point pt, Point lastPt)
        {
            // Each delta is cut to a whole number when cast to uint. The estimate is the Manhattan
            // distance, which is never less than the true distance. For example, a move of (3,4)
            // estimates 7 against a true 5.
            uint x = (uint)((pt.X >= lastPt.X) ? (pt.X - lastPt.X) : (lastPt.X - pt.X));
            uint y = (uint)((pt.Y >= lastPt.Y) ? (pt.Y - lastPt.Y) : (lastPt.Y - pt.Y));

            return (x + y);
        }

        /// <summary>
        /// Determines whether a point should be filtered based on the distance 
        /// traveled since the last move event (ie: if the change in pixels between
        /// the the last logged event and the current event is small enough (has a magnitude 
        /// smaller than <see cref="_minMoveThreshold"/>)
        /// </summary>
        /// <param name="pt">
        /// Current point that has been recorded in the filter, 
        /// which will be tested against the last point that has been recorded
        /// </param>
        /// <returns>True if the point should be removed from the filter</returns>
        private bool ShouldRemovePointByDistance(Point pt)
        {
            // Last point not recorded, therefore it shouldn't be filtered out
            if (_lastPoint.IsEmpty())
            {
                return false;
            }
            // The estimate is compared to the raw threshold, and the exact distance to the squared
            // threshold.
            if (bUseEstimatedDistance)
            {
                if (EstimateDistanceMoved(pt, _lastPoint.PointData) < this._minMoveThreshold)
                {
                    return true;
                }
            }
            else
            {
                double deltaX = pt.X - _lastPoint.X;
                double deltaY = pt.Y - _lastPoint.Y;

                if ((deltaX * deltaX + deltaY * deltaY) < _minMoveThresholdSquared)
                {
                    return true;
                }
            }

            return false;
        }

    }
}
