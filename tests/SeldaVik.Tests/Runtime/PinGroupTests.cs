/*
 * Checks PinGroup, which keeps a numbered row of pins made by a callback and deletes them through
 * a pin factory. A stub pin and a stub factory that records the names of deleted pins let the test
 * see naming, deletion order and index wrapping.
 */
using System;
using System.Collections.Generic;
using SeldaVik.API;
using SeldaVik.Runtime.Graph;
using Xunit;

namespace SeldaVik.Tests.Runtime
{
    public class PinGroupTests
    {
        private class Pin : IPinInstance
        {
            public string Name { get; set; }
            public PinDirection Direction => PinDirection.Sink;
            public bool IsConnected => false;
        }

        private class Factory : IPinFactory
        {
            public readonly List<string> Deleted = new List<string>();
            public void BeginBulkUpdate() { }
            public void EndBulkUpdate() { }
            public void DeletePin(IPinInstance pin) => Deleted.Add(pin.Name);
        }

        [Fact]
        public void ResizeNamesNewPinsFromOneAndDeletesFromTheEnd()
        {
            var factory = new Factory();
            // The callback receives a number starting at one, so three pins are named Input 1 to
            // Input 3.
            var group = new PinGroup<Pin>(factory, i => new Pin { Name = "Input " + i });

            group.Resize(3);
            // Index -1 wraps to the last pin.
            Assert.Equal("Input 3", group.GetPin(-1).Name);
            group.Resize(1);

            // Shrinking from 3 pins to 1 deletes from the end, last pin first.
            Assert.Equal(new[] { "Input 3", "Input 2" }, factory.Deleted);
            // With one pin left, any index wraps to it: 5 mod 1 = 0.
            Assert.Equal("Input 1", group.GetPin(5).Name);
            Assert.Throws<ArgumentOutOfRangeException>(() => group.Resize(-1));
        }
    }
}
