/*
 * Checks Spread: indices wrap modulo the slice count in both directions, enumeration stops at
 * SliceCount, UpdateOrAppend updates kept slots while creating only new ones, and SafeDisposeAll
 * disposes each item once and clears its slot.
 */
using System;
using SeldaVik.Core.Collections;
using Xunit;

namespace SeldaVik.Tests.Core
{
    public class SpreadTests
    {
        [Fact]
        public void SliceIndicesWrapBothWays()
        {
            var spread = new Spread<int>(new[] { 10, 20, 30 });
            // With 3 slices, -1 maps to slot 2 and -3 to slot 0.
            Assert.Equal(30, spread[-1]);
            Assert.Equal(10, spread[-3]);
            // Writing also wraps: 4 maps to slot 1 and 5 to slot 2.
            Assert.Equal(20, spread[4]);
            spread[5] = 99;
            Assert.Equal(99, spread[2]);
        }

        [Fact]
        public void EnumerationStopsAtSliceCount()
        {
            var spread = new Spread<int>(new[] { 10, 20, 30 });
            // Shrinking to 2 keeps the first two items, and enumeration yields only those.
            spread.SliceCount = 2;
            Assert.Equal(new[] { 10, 20 }, spread);
        }

        [Fact]
        public void UpdateOrAppendUpdatesKeptItemsAndCreatesOnlyNewOnes()
        {
            var spread = new Spread<int[]>(new[] { new[] { 0 } });
            // Slot 0 exists, so it is only updated (0 to 1); slots 1 and 2 are created with 100 +
            // index, giving 101 and 102.
            spread.UpdateOrAppend(3, i => new[] { 100 + i }, (i, item) => item[0]++);
            Assert.Equal(new[] { 1, 101, 102 }, new[] { spread[0][0], spread[1][0], spread[2][0] });

            // Shrinking to one slice creates nothing, so the creator returning null is never used;
            // the kept slot is updated from 1 to 2.
            spread.UpdateOrAppend(1, i => null, (i, item) => item[0]++);
            Assert.Equal(1, spread.SliceCount);
            Assert.Equal(2, spread[0][0]);
        }

        [Fact]
        public void SafeDisposeAllDisposesOnceAndClearsSlots()
        {
            var item = new CountingDisposable();
            // The null slot must be skipped without throwing.
            var spread = new Spread<CountingDisposable>(new[] { item, null });
            spread.SafeDisposeAll();
            // The second call finds the slots already cleared, so nothing is disposed again.
            spread.SafeDisposeAll();
            Assert.Equal(1, item.Count);
            Assert.Null(spread[0]);
        }

        class CountingDisposable : IDisposable
        {
            public int Count;
            public void Dispose() => Count++;
        }
    }
}
