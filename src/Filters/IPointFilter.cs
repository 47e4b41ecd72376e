using VelleVioBase;
using System.Collections.Generic;
using System.Linq;

namespace VellaNia.Filters
{
    /// <summary>
    /// Base class for all point filters
    /// </summary>
    /// <remarks>
    /// Point filters are templated and are used to convert an external stream of 
    /// points into a customized stream of points to be painted.
    /// </remarks>
    public class IPointFilter
    {
        /// <summary>
        /// Each filter forwards points with one of these tags, and the tag picks which method runs
        /// on the next filter: StartFilter, MoveFilter or EndFilter.
        /// </summary>
        public enum PointFilterOutputType
        {
            OUTPUT_TYPE_START = 0,
            OUTPUT_TYPE_MOVE = 1,
            OUTPUT_TYPE_END = 2
        };

        /// <summary>
        /// Links are kept in both directions. SetNextFilter and SetPreviousFilter each set the link
        /// on the other side too.
        /// </summary>
        protected IPointFilter _pPrevFilter = null;
        protected IPointFilter _pNextFilter = null;
        /// <summary>
        /// Only the last filter in a chain ever adds to this list. A filter with a next filter
        /// passes its points on instead.
        /// </summary>
        protected List<InkPoint> _outputBuffer = new List<InkPoint>();
        protected Dictionary<string, object> _parameterMap = new Dictionary<string, object>();
        protected bool _isEnabled = true;

        /// <summary>
        /// Start point for the filter
        /// </summary>
        /// <param name="pt">First point to be processed by the filter</param>
        public virtual void StartFilter(InkPoint pt)
        {
            // Starting a stroke clears this filter's buffer. On the last filter, that drops the
            // points left over from the previous stroke.
            ClearOutputBuffer();
            OutputPoint(pt, PointFilterOutputType.OUTPUT_TYPE_START);
        }

        /// <summary>
        /// Process a point in the filter
        /// </summary>
        /// <param name=" pt">Point to be examined</param>
        public virtual void MoveFilter(InkPoint pt)
        {
            OutputPoint(pt, PointFilterOutputType.OUTPUT_TYPE_MOVE);
        }

        /// <summary>
        /// Last point to be processed in the filter
        /// </summary>
        /// <param name="pt">Final point to be processed by the filter</param>
        public virtual void EndFilter(InkPoint pt)
        {
            OutputPoint(pt, PointFilterOutputType.OUTPUT_TYPE_END);
        }

        /// <summary>
        /// Set the next filter the filter chain
        /// </summary>
        /// <param name="pNextFilter">
        /// Next filter to receive content from this filter. Set to NULL if
        /// this filter should no longer have a next filter (ie: it is the final filter in the chain)
        /// </param>
        public void SetNextFilter(IPointFilter pNextFilter)
        {
            // The equality check ends the mutual call, since SetPreviousFilter calls back into
            // this method with the same pair. Without it the two methods would recurse until the
            // stack overflowed.
            if (_pNextFilter == pNextFilter)
                return;

            // Setting null only clears this side. The old next filter still holds this filter as
            // its previous one.
            _pNextFilter = pNextFilter;

            if (_pNextFilter != null)
                _pNextFilter.SetPreviousFilter(this);
        }

        /// <summary>
        /// Set the previous filter in the filter chain
        /// </summary>
        /// <param name="pPrevFilter">
        /// Previous filter to this filter. Set to NULL if this filter 
        /// should no longer have a previous filter (ie: it is the final filter in the chain)
        /// </param>
        public void SetPreviousFilter(IPointFilter pPrevFilter)
        {
            // As in SetNextFilter, this check stops the back-and-forth between the two setters.
            if (_pPrevFilter == pPrevFilter)
                return;

            _pPrevFilter = pPrevFilter;

            if (_pPrevFilter != null)
                _pPrevFilter.SetNextFilter(this);
        }

        /// <summary>
        /// Get the next filter in the chain
        /// </summary>
        /// <returns>
        /// The next filter in the chain, or NULL if no next filter has been set
        /// </returns>
        public IPointFilter GetNextFilter()
        {
            return _pNextFilter;
        }

        /// <summary>
        /// Gets the previous filter in the chain
        /// </summary>
        /// <returns>
        /// The previous filter in the chain, or NULL if no next filter has been set
        /// </returns>
        public IPointFilter GetPreviousFilter()
        {
            return _pPrevFilter;
        }

        /// <summary>
        /// This function should only be called on the end filter in the filter,
        /// as the output buffer on the calling filter will be used in order to generate
        /// the list of points thus far
        /// </summary>
        /// <returns>
        /// List of points that have been set to the end of the filter chain containing this filter
        /// </returns>
        public List<InkPoint> GetOutputBuffer()
        {
            return _outputBuffer;
        }

        /// <summary>
        /// Clears the output buffer of the filter chain. This function should only be called on the 
        /// end filter in the filter, as the output buffer on the calling filter will be cleared out.
        /// </summary>
        public void ClearOutputBuffer()
        {
            _outputBuffer.Clear();
        }

        /// <summary>
        /// Outputs a point to be processed by potential later filters in the list
        /// </summary>
        /// <param name="pt">Point to be sent to the next filter</param>
        /// <param name="outType">The type of output for the point</param>
        /// <remarks>
        /// As a case-specific solution to the problem, we need to not specify all the potential 
        /// filters as members of the filter, since the chain should only contain what it needs.
        /// Therefore, we have the filter outputting the resulting points onto a common bus, 
        /// which will then be flowed through the filters
        /// </remarks>
        public void OutputPoint(InkPoint pt, PointFilterOutputType outType)
        {
            // With a next filter, a point is passed straight through as a call, so a chain of
            // filters runs in one call stack per input point.
            switch (outType)
            {
                case PointFilterOutputType.OUTPUT_TYPE_START:
                    if (_pNextFilter != null)
                    {
                        _pNextFilter.StartFilter(pt);
                    }
                    else
                    {
                        _outputBuffer.Add(pt);
                     }
                    break;
                case PointFilterOutputType.OUTPUT_TYPE_MOVE:
                    if (_pNextFilter != null)
                    {
                        _pNextFilter.MoveFilter(pt);
                    }
                    else
                    {
                        _outputBuffer.Add(pt);
                    }
                    break;
                case PointFilterOutputType.OUTPUT_TYPE_END:
                    if (_pNextFilter != null)
                    {
                        _pNextFilter.EndFilter(pt);
                    }
                    else
                    {
                        _outputBuffer.Add(pt);
                    }
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Gets the parameter map for the filter
        /// </summary>
        /// <returns></returns>
        public Dictionary<string, object> GetFilterParameterMap()
        {
            return _parameterMap;
        }

        /// <summary>
        /// Sets a specific parameter value for the filter
        /// </summary>
        /// <param name="paramName"></param>
        /// <param name="paramValue"></param>
        public void SetFilterParameter(string paramName, object paramValue)
        {
            _parameterMap[paramName] = paramValue;
        }

        /// <summary>
        /// Set the enabled value for the given filter. Disabled filters will not be considered for running the point
        /// </summary>
        /// <param name="enabled"></param>
        public void SetEnabled(bool enabled)
        {
            _isEnabled = enabled;
        }

        /// <summary>
        /// Gets the enabled value for the filter
        /// </summary>
        /// <returns></returns>
        public bool IsEnabled()
        {
            return _isEnabled;
        }

        /// <summary>
        /// Gets a specific parameter value from the filter
        /// </summary>
        /// <param name="paramName"></param>
        /// <returns></returns>
        public object GetFilterParameter(string paramName)
        {
            // A missing key returns null rather than throwing. A stored null value also comes back
            // as null, so the two cases look the same to the caller.
            if (_parameterMap.Keys.Contains(paramName))
            {
                return _parameterMap[paramName];
            }

            return null;
        }

    }
}
