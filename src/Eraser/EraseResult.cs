/*
 * Pairs a modified flag with the point list an eraser produced; NotModified carries a null list,
 * so check IsModified before using Result.
 */
using System.Collections.Generic;
using VelleVioBase;

namespace VellaNia.Eraser
{
    public struct EraseResult
    {
        public EraseResult(bool modified, List<InkPoint> result)
        {
            _modified = modified;
            _result = result;
        }

        private bool _modified;
        private List<InkPoint> _result;

        public static EraseResult NotModified
        {
            get { return new EraseResult(false, null); }
        }

        public bool IsModified
        {
            get { return _modified; }
        }

        public List<InkPoint> Result
        {
            get { return _result; }
        }
    }
}
