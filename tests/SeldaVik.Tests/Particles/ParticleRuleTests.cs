using System;
using System.Collections.Generic;
using NorroLin.Lib.LinkedList;
using EvveTo.Particles;
using FeralTic.DX11;
using SeldaVik.DX11;
using SeldaVik.Tests.Effects;
using SharpDX.Direct3D11;
using Xunit;

namespace SeldaVik.Tests.Particles
{
    public class ParticleRuleTests
    {
        public ParticleRuleTests()
        {
            ProgramDataFolder.Use();
        }

        /// <summary>
        /// Records whether a selection existed at each Select call. Active decides what
        /// UpdateProperties returns.
        /// </summary>
        private class RecordingSelector : IParticleSelectorObject
        {
            public readonly List<bool> Calls = new List<bool>();
            public bool Active;
            /// <summary>
            /// The delegate reads Active when it is called, so changing Active after registration
            /// takes effect.
            /// </summary>
            public Func<bool> UpdateProperties { get { return () => Active; } }
            public void Select(RenderContext context, ParticleSelectorBuilderContext selectorContext)
            {
                Calls.Add(selectorContext.HasSelection);
            }
        }

        [Fact]
        public void SelectorRunsOnTheWholeSystemOnlyWhileItsPropertiesSayItCan()
        {
            using (var device = new RenderDevice(DeviceCreationFlags.None, 0))
            using (var context = new RenderContext(device))
            {
                var system = new ParticleSystem(device, EffectManager.Instance);
                var selector = new RecordingSelector { Active = true };
                system.RegisterSelector(new ParticleSelectionHandler { Selector = selector });
                system.Reset(context, new ParticleSystemProperties { ParticleCount = 64 });

                // With Active true the selector runs once, with no selection yet, on the whole
                // system.
                system.Update(context, 0.016f, true);
                selector.Active = false;
                system.Update(context, 0.016f, true);

                // One call only, made while Active was true; the second update skipped the
                // selector.
                Assert.Equal(new[] { false }, selector.Calls);
                system.Dispose();
            }
        }

        [Fact]
        public void LinkedListHashHasALinkPerElementAndAnOffsetPerCellAndKeepsBuffersOfTheSameSize()
        {
            using (var device = new RenderDevice(DeviceCreationFlags.None, 0))
            using (var hash = new LinkedList3D())
            {
                hash.Initialize(device, EffectManager.Instance);
                // 16 cells a side and 1000 elements give 1000 links and 16 * 16 * 16 = 4096
                // offsets.
                hash.SetSize(16, 1000);
                var offsets = hash.OffsetBuffer;
                Assert.Equal(1000, hash.LinkBuffer.ElementCount);
                Assert.Equal(16 * 16 * 16, offsets.ElementCount);

                hash.SetSize(16, 1000);
                // The same size again keeps the existing buffer object rather than making a new
                // one.
                Assert.Same(offsets, hash.OffsetBuffer);

                hash.SetSize(8, 1000);
                // A new cell count resizes the offsets to 8 * 8 * 8 = 512.
                Assert.Equal(8 * 8 * 8, hash.OffsetBuffer.ElementCount);
            }
        }
    }
}
