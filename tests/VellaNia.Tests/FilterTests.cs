/*
 * Tests of point filtering: a PointFilterChain fed by start, move and end calls, with
 * MovingAverageFilter smoothing and a plain IPointFilter collecting. They also check
 * PointProcessor, which hands points back, and PointRemover, which drops input points that come
 * too near and too soon after the last kept one.
 */
using System.Collections.Generic;
using System.Linq;
using VellaNia.Filters;
using VelleVioBase;
using Xunit;

namespace VellaNia.Tests
{
    public class FilterTests
    {
        /// <summary>
        /// Compares only the X values, to three decimal places.
        /// </summary>
        private static void AssertXs(double[] expected, List<InkPoint> points)
        {
            Assert.Equal(expected.Length, points.Count);
            for (int i = 0; i < expected.Length; i++)
                Assert.Equal(expected[i], points[i].X, 3);
        }

        [Fact]
        public void MovingAverageSmoothsMovesAndEndsOnTheExactEndPoint()
        {
            PointFilterChain chain = new PointFilterChain();
            chain.AppendFilter(new MovingAverageFilter());

            chain.StartFilter(new InkPoint(0, 0));
            // A start passes its point through unsmoothed.
            AssertXs(new[] { 0.0 }, chain.GetOutputBuffer());
            chain.MoveFilter(new InkPoint(9, 0));
            // A move yields three points, the first being the start again.
            AssertXs(new[] { 0, 1, 24.0 / 9 }, chain.GetOutputBuffer());
            chain.EndFilter(new InkPoint(18, 0));
            // The buffer holds only this call's points. The end yields two smoothed values and
            // then the exact end point, 18, where a third would be.
            AssertXs(new[] { 129.0 / 27, 582.0 / 81, 18 }, chain.GetOutputBuffer());
        }

        [Fact]
        public void MovingAverageStartsOnAMoveOrEndWithoutAStart()
        {
            PointFilterChain chain = new PointFilterChain();
            chain.AppendFilter(new MovingAverageFilter());

            // With no start before it, a move acts as the start and passes its point through.
            chain.MoveFilter(new InkPoint(5, 0));

            AssertXs(new[] { 5.0 }, chain.GetOutputBuffer());

            PointFilterChain endOnly = new PointFilterChain();
            endOnly.AppendFilter(new MovingAverageFilter());
            endOnly.EndFilter(new InkPoint(7, 0));
            AssertXs(new[] { 7.0 }, endOnly.GetOutputBuffer());
        }

        [Fact]
        public void DisabledFilterPassesPointsThrough()
        {
            MovingAverageFilter filter = new MovingAverageFilter();
            // When disabled, each start, move and end point passes through unchanged.
            filter.SetEnabled(false);
            PointFilterChain chain = new PointFilterChain();
            chain.AppendFilter(filter);

            chain.StartFilter(new InkPoint(0, 0));
            chain.MoveFilter(new InkPoint(9, 0));
            chain.EndFilter(new InkPoint(18, 0));

            Assert.Equal(new[] { 0.0, 9, 18 }, chain.GetOutputBuffer().Select(p => p.X));
        }

        [Fact]
        public void LastFilterOfAChainCollectsWhatTheFirstSends()
        {
            PointFilterChain chain = new PointFilterChain();
            chain.AppendFilter(new MovingAverageFilter());
            // The second filter's buffer keeps the points of every call, so it holds all eight
            // values.
            chain.AppendFilter(new IPointFilter());
            // Appending null leaves the chain, and the filter that collects its output, as they are.
            chain.AppendFilter(null);

            chain.StartFilter(new InkPoint(0, 0));
            chain.MoveFilter(new InkPoint(9, 0));
            chain.EndFilter(new InkPoint(18, 0));

            // The start, three smoothed points for each move (the end is smoothed too), then the
            // raw end point.
            AssertXs(new[] { 0, 0, 1, 24.0 / 9, 129.0 / 27, 582.0 / 81, 2379.0 / 243, 18 }, chain.GetOutputBuffer());
        }

        [Fact]
        public void ChainWithNoFilterGivesTheEmptyBuffer()
        {
            PointFilterChain chain = new PointFilterChain();

            chain.StartFilter(new InkPoint(0, 0));
            chain.EndFilter(new InkPoint(9, 0));

            // With no filter the chain has no buffer to fill, so the points go nowhere.
            Assert.Empty(chain.GetOutputBuffer());
        }

        [Fact]
        public void PointProcessorHandsEachPointBack()
        {
            PointProcessor processor = new PointProcessor();
            InkPoint point = new InkPoint(3, 4, 1000, 0);

            // Each call returns a one-point sequence holding the point given.
            Assert.Equal(new[] { point }, processor.PointerDown(point));
            Assert.Equal(new[] { point }, processor.PointerMove(point));
            Assert.Equal(new[] { point }, processor.PointerUp(point));
        }

        [Fact]
        public void PointRemoverDropsPointsTooNearAndTooSoon()
        {
            // In this test, points within 100 time units of the last point and within distance 4
            // of it are removed.
            PointRemover remover = new PointRemover(100, 4);
            // With no last point set, nothing is removed.
            Assert.False(remover.ShouldRemovePoint(new InkPoint(1, 1, 1000, 0)));

            remover.UpdateLastPoint(new InkPoint(0, 0, 1000, 0));
            Assert.True(remover.ShouldRemovePoint(new InkPoint(1, 1, 1050, 0)));
            // The point is 10 away, so it is kept.
            Assert.False(remover.ShouldRemovePoint(new InkPoint(10, 0, 1050, 0)));
            // The point is 200 units later, past the age limit, so it is kept even though it is
            // near.
            Assert.False(remover.ShouldRemovePoint(new InkPoint(1, 1, 1200, 0)));

            // The estimate adds the whole parts of the deltas (2 + 2 = 4, kept); the exact distance
            // is about 3.5 (removed).
            InkPoint diagonal = new InkPoint(2.5, 2.5, 1050, 0);
            Assert.False(remover.ShouldRemovePoint(diagonal));
            remover.UseEstimatedDistance(false);
            Assert.True(remover.ShouldRemovePoint(diagonal));

            PointRemover noAgeCheck = new PointRemover(0, 4);
            noAgeCheck.UpdateLastPoint(new InkPoint(0, 0, 1000, 0));
            // An age limit of 0 turns the time check off, so a near point is removed however late
            // it comes.
            Assert.True(noAgeCheck.ShouldRemovePoint(new InkPoint(1, 1, 99000, 0)));
        }
    }
}
