using VelleVioBase;
using System.Collections.Generic;

namespace VellaNia.Filters
{
    /// <summary>
    /// Represents a linked list object which separates the start and end
    /// objects for the filters and handles adding/removing objects from the 
    /// linked list.
    /// </summary>
    public class PointFilterChain
    {
        private IPointFilter _pStartFilter = null;
        private IPointFilter _pEndFilter = null;
        /// <summary>
        /// This list is shared by every chain through the static field. Callers that add to the
        /// list returned for an empty chain change it for all chains.
        /// </summary>
        private static List<InkPoint> _pEmptyBuffer = new List<InkPoint>();

        /// <summary>
        /// Get the start filter in the chain
        /// </summary>
        /// <returns>
        /// The start filter in the filter chain, or NULL if the 
        /// filter list is empty
        /// </returns>
        private IPointFilter GetStartFilter()
        {
            return _pStartFilter;
        }

        /// <summary>
        /// Gets the end filter in the chain
        /// </summary>
        /// <returns>
        /// The end filter in the filter chain, or NULL if the 
        /// filter list is empty.
        /// </returns>
        private IPointFilter GetEndFilter()
        {
            return _pEndFilter;
        }

        /// <summary>
        /// Appends a filter to the end of the filter chain
        /// </summary>
        /// <param name="pFilter">
        /// New filter to append. NULL appends nothing and leaves the chain as it is
        /// </param>
        public void AppendFilter(IPointFilter pFilter)
        {
            // The first filter appended becomes both the start and the end of the chain.
            if (_pStartFilter == null)
            {
                _pStartFilter = pFilter;
                _pEndFilter = pFilter;
                return;
            }
            IPointFilter prevFilter = _pStartFilter;
            IPointFilter curFilter = _pStartFilter.GetNextFilter();

            // The chain is walked to its real tail rather than trusting _pEndFilter. This still
            // works if links were changed on the filters directly.
            while (curFilter != null)
            {
                prevFilter = curFilter;
                curFilter = prevFilter.GetNextFilter();
            }

            // SetNextFilter also sets the appended filter's previous link. The tail stays the end
            // filter when pFilter is null.
            prevFilter.SetNextFilter(pFilter);
            _pEndFilter = pFilter ?? prevFilter;
        }

        /// <summary>
        /// Insert a filter after the given filter
        /// </summary>
        /// <param name="pPrevFilter"> 
        /// Filter which will be the previous filter in the chain
        /// </param>
        /// <param name="pNewFilter"> 
        /// Filter which will be the new filter in the chain
        /// </param>
        private void InsertFilterAfter(IPointFilter pPrevFilter, IPointFilter pNewFilter)
        {
            if (pPrevFilter == null || pNewFilter == null)
            {
                return;
            }
            IPointFilter curFilter = _pStartFilter;

            // Nothing happens if pPrevFilter is not in this chain.
            while (curFilter != null && curFilter != pPrevFilter)
            {
                curFilter = curFilter.GetNextFilter();
            }

            if (curFilter != null)
            {
                IPointFilter nextFilter = curFilter.GetNextFilter();

                // The new filter is linked after curFilter first, then linked to the old
                // successor.
                curFilter.SetNextFilter(pNewFilter);

                if (nextFilter != null)
                {
                    pNewFilter.SetNextFilter(nextFilter);
                }
                else
                {
                    _pEndFilter = pNewFilter;
                }
            }
        }

        /// <summary>
        /// Insert a filter before the given filter
        /// </summary>
        /// <param name="pPrevFilter">
        /// Filter which will be the next filter in the chain
        /// </param>
        /// <param name="pNewFilter">
        /// Filter which will be the new filter in the chain
        /// </param>
        private void InsertFilterBefore(IPointFilter pPrevFilter, IPointFilter pNewFilter)
        {
            if (pPrevFilter == null || pNewFilter == null)
            {
                return;
            }
            IPointFilter curFilter = _pStartFilter;

            while (curFilter != null && curFilter != pPrevFilter)
            {
                curFilter = curFilter.GetNextFilter();
            }

            if (curFilter != null)
            {
                IPointFilter prevFilter = curFilter.GetPreviousFilter();

                // This mirrors InsertFilterAfter, going backwards. A new filter that has no
                // previous filter becomes the start of the chain.
                curFilter.SetPreviousFilter(pNewFilter);

                if (prevFilter != null)
                {
                    pNewFilter.SetPreviousFilter(prevFilter);
                }
                else
                {
                    _pStartFilter = pNewFilter;
                }
            }
        }

        /// <summary>
        /// Remove a specific filter from the list
        /// </summary>
        /// <param name="pFilter">Filter to remove from the list</param>
        private void RemoveFilter(IPointFilter pFilter)
        {
            if (pFilter == null)
            {
                return;
            }
            IPointFilter curFilter = _pStartFilter;

            while (curFilter != null && curFilter != pFilter)
            {
                curFilter = curFilter.GetNextFilter();
            }

            if (curFilter != null)
            {
                IPointFilter prevFilter = curFilter.GetPreviousFilter();
                IPointFilter nextFilter = curFilter.GetNextFilter();

                // The removed filter keeps its own links, and its next filter's previous link is
                // not cleared when nextFilter is null.
                if (prevFilter != null)
                {
                    prevFilter.SetNextFilter(nextFilter);
                }
                else
                {
                    _pStartFilter = nextFilter;
                }

                // When the tail is removed, its predecessor becomes the end. If it was the only
                // filter, the end becomes null.
                if (nextFilter == null)
                {
                    _pEndFilter = prevFilter;
                }
            }
        }

        #region PointProcessor

        /// <summary>
        /// Start point for the filter
        /// </summary>
        /// <param name="pt">First point to be processed by the filter</param>
        public void StartFilter(InkPoint pt)
        {
            // With no filters, points are dropped, and GetOutputBuffer returns the shared empty
            // list.
            if (_pStartFilter != null)
            {
                _pStartFilter.StartFilter(pt);
            }
        }

        /// <summary>
        /// Process a point in the filter
        /// </summary>
        /// <param name="pt">Point to be examined</param>
        public void MoveFilter(InkPoint pt)
        {
            if (_pStartFilter != null)
            {
                _pStartFilter.MoveFilter(pt);
            }
        }

        /// <summary>
        /// Last point to be processed in the filter
        /// </summary>
        /// <param name="pt">Final point to be processed by the filter</param>
        public void EndFilter(InkPoint pt)
        {
            if (_pStartFilter != null)
            {
                _pStartFilter.EndFilter(pt);
            }
        }
        #endregion

        #region Helper Functions

        /// <summary>
        /// Gets the output buffer of the end filter in the chain, which 
        /// will be up-to-date with the full sequence of points that has come out of the filter chain
        /// into the end of the final filter
        /// </summary>
        /// <returns>
        /// List of points gained from the output buffer of the end buffer, or a dummy value if 
        /// the end buffer is null
        /// </returns>
        public List<InkPoint> GetOutputBuffer()
        {
            // The buffer is read from the end filter, since only the last filter stores points.
            if (_pEndFilter != null)
            {
                return _pEndFilter.GetOutputBuffer();
            }

            // If not initialized yet, return this dummy value
            return _pEmptyBuffer;
        }

        /// <summary>
        /// Clears the output buffer of the end filter in the chain
        /// </summary>
        /// <remarks>
        /// Care needs to be taken when comparing the list reference between this and other 
        /// filters, because the reference does not actually change
        /// </remarks>
        public void ClearOutputBuffer()
        {
            if (_pEndFilter != null)
            {
                _pEndFilter.ClearOutputBuffer();

            }
        }

        #endregion
    }
}
