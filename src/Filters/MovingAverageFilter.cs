/*
 * Smooths a stroke in a point-filter chain by turning each incoming move into three interpolated
 * points. Coordinates are stored multiplied by 9 in m_x1 through m_y3, and StartFilter fills all
 * three slots with the first point. Each MoveFilter blends the stored slots with the new point.
 * EndFilter sends one last move, then forwards or stores the exact end point.
 */
using System.Windows;
using VelleVioBase;
namespace VellaNia.Filters
{
    public class MovingAverageFilter:IPointFilter
    {
        float m_x1;
        float m_x2;
        float m_x3;
        float m_y1;
        float m_y2;
        float m_y3;

        bool bStarted = false;

        public override void StartFilter(InkPoint pt)
        {
            if (!_isEnabled)
            {
                base.StartFilter(pt);
                return;
            }
            m_x1 = m_x2 = m_x3 = (float)pt.X*9f;
            m_y1 = m_y2 = m_y3 = (float)pt.Y*9f;

            ClearOutputBuffer();
            OutputPoint(pt, PointFilterOutputType.OUTPUT_TYPE_START);

            bStarted = true;
        }

        public override void MoveFilter(InkPoint pt)
        {
            if (!_isEnabled)
            {
                base.MoveFilter(pt);
                return;
            }
            if (!bStarted)
            {
                StartFilter(pt);
                return;
            }
            // Trace: start at x = 0, then move to x = 9, and the outputs are 0, 1 and 2.67 while
            // m_x1 becomes 24; a second move to 9 gives 4.78, 6.19 and 7.12, closing in on 9.
            m_x3 = 9f * (float)pt.X;
            m_y3 = 9f * (float)pt.Y;

            Point pFirstPoint = new Point();
            Point pSecondPoint = new Point();
            Point pThirdPoint = new Point();

            pFirstPoint.X = (2f * m_x1 + m_x2) / 27f;
            pFirstPoint.Y = (2f * m_y1 + m_y2) / 27f;
            pSecondPoint.X = (4f * (m_x1 + m_x2) + m_x3) / 81f;
            pSecondPoint.Y = (4f * (m_y1 + m_y2) + m_y3) / 81f;
            m_x1 = (8f * (m_x1 + m_x3) + 11f * m_x2) / 27f;
            pThirdPoint.X = m_x1 / 9f;
            m_y1 = (8f * (m_y1 + m_y3) + 11f * m_y2) / 27f;
            pThirdPoint.Y = m_y1 / 9f;
            m_x2 = m_x3;
            m_y2 = m_y3;

            // Clearing first means that, at the end of a chain, the buffer holds only the three
            // points from this move.
            ClearOutputBuffer();
            OutputPoint((new InkPoint(pFirstPoint.X, pFirstPoint.Y, pt.Timestamp, 0)), PointFilterOutputType.OUTPUT_TYPE_MOVE);
            OutputPoint(new InkPoint(pSecondPoint.X, pSecondPoint.Y, pt.Timestamp, 0), PointFilterOutputType.OUTPUT_TYPE_MOVE);
            OutputPoint(new InkPoint(pThirdPoint.X, pThirdPoint.Y, pt.Timestamp, 0), PointFilterOutputType.OUTPUT_TYPE_MOVE);
        }

        public override void EndFilter(InkPoint pt)
        {
            if (!_isEnabled)
            {
                base.EndFilter(pt);
                return;
            }
            MoveFilter(pt);


            if (_pNextFilter != null)
            {
                _pNextFilter.EndFilter(pt);
            }
            else
            {
                // This writes over the last point in the buffer with the exact end point: the third
                // smoothed point, or the START point when the end arrived with no start.
                _outputBuffer[_outputBuffer.Count - 1] = pt;
            }
            // Resetting the flag makes the next MoveFilter that comes without a StartFilter begin
            // a new stroke.
            bStarted = false;
        }
    }
}
