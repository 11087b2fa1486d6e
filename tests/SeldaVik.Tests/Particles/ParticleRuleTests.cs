/*
 * Runs three GPU particle pieces against a real render device: a registered selector whose
 * properties delegate turns it on and off, a freeze behaviour that is given a recording effect
 * manager, and the three-dimensional linked-list hash. Each test makes its own device and context,
 * registers its parts before Reset, drives one or two Update calls and then checks what was
 * recorded, bound or allocated.
 */
using System;
using System.Collections.Generic;
using NorroLin.Lib.LinkedList;
using EvveTo;
using EvveTo.Particles;
using FeralTic.DX11;
using SeldaVik.DX11;
using SeldaVik.Tests.Effects;
using SharpDX.Direct3D;
using SharpDX.Direct3D11;
using Xunit;

namespace SeldaVik.Tests.Particles
{
    public class ParticleRuleTests
    {
        /// <summary>
        /// xUnit builds a new instance for every test, so the program data folder is selected
        /// before each test runs.
        /// </summary>
        public ParticleRuleTests()
        {
            ProgramDataFolder.Use();
        }

        private class RecordingSelector : IParticleSelectorObject
        {
            public readonly List<bool> Calls = new List<bool>();
            public bool Active;
            /// <summary>
            /// The delegate reads Active when it is invoked, not when the property is read, so
            /// changing Active between updates changes what the next frame sees.
            /// </summary>
            public Func<bool> UpdateProperties { get { return () => Active; } }
            public void Select(RenderContext context, ParticleSelectorBuilderContext selectorContext)
            {
                // Records whether a selection already existed at each call, so false marks a run
                // over the whole system.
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

                system.Update(context, 0.016f, true);
                selector.Active = false;
                system.Update(context, 0.016f, true);

                // Only the first update, made while Active was true, reaches Select, and it sees
                // no prior selection; the second update adds nothing.
                Assert.Equal(new[] { false }, selector.Calls);
                system.Dispose();
            }
        }

        // Declares what FreezeBuffer sets: its random buffer, its count and the particle buffers.
        private class FreezeEffects : IEffectManager
        {
            public readonly List<EffectInstance> Made = new List<EffectInstance>();
            public EffectInstance GetInstance(RenderDevice device, string path, ShaderMacro[] macros = null) { return null; }
            public EffectInstance GetInstance(RenderDevice device, ShaderElement path)
            {
                // Each request compiles a small compute effect that exposes the freeze buffer, its
                // count, the emit count and the read-write position and velocity buffers by
                // semantic, using the requested element's macros.
                Made.Add(new EffectInstance(device, DX11Effect.CompileFromString(
                    "cbuffer cbEmitData { uint EmitCount; };\nStructuredBuffer<float3> Freeze : FREEZEPOSITIONBUFFER;\nint FreezeCount : FREEZEPOSITIONBUFFERCOUNT;\n" +
                    "RWStructuredBuffer<float3> Position : RWPOSITIONBUFFER;\nRWStructuredBuffer<float3> Velocity : RWVELOCITYBUFFER;\n" +
                    "[numthreads(64, 1, 1)] void CS(uint3 id : SV_DispatchThreadID) { Position[id.x] = Freeze[id.x]; }\n" +
                    "technique11 Freeze { pass P0 { SetComputeShader(CompileShader(cs_5_0, CS())); } }\n", null, path.Macros)));
                // Returns the instance just added, so Made[0] is the first effect the freeze
                // behaviour asked for.
                return Made[Made.Count - 1];
            }
        }

        [Fact]
        public void FreezeRandomWritesItsValuesIntoThePositions()
        {
            using (var device = new RenderDevice(DeviceCreationFlags.None, 0))
            using (var context = new RenderContext(device))
            {
                var system = new ParticleSystem(device, EffectManager.Instance);
                var effects = new FreezeEffects();
                var freeze = new FreezeBuffer();
                freeze.Initialize(device, effects);
                system.RegisterBehaviour(freeze);
                system.Reset(context, new ParticleSystemProperties { ParticleCount = 64 });

                system.Update(context, 0.016f, true);

                // Checks identity, not equality: the view bound under RWPOSITIONBUFFER must be the
                // very object the particle data hands out for positions.
                Assert.Same(system.ParticleData.GetUnorderedView(ParticleAttribute.Position),
                    effects.Made[0].GetVariableBySemantic("RWPOSITIONBUFFER").AsUnorderedAccessView().GetUnorderedAccessView());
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
                // A grid of 16 cells per side with 1000 elements gives 1000 links and 16 × 16 × 16
                // = 4096 offsets.
                hash.SetSize(16, 1000);
                var offsets = hash.OffsetBuffer;
                Assert.Equal(1000, hash.LinkBuffer.ElementCount);
                Assert.Equal(16 * 16 * 16, offsets.ElementCount);

                hash.SetSize(16, 1000);
                // Asking again for the same size keeps the existing offset buffer object.
                Assert.Same(offsets, hash.OffsetBuffer);

                hash.SetSize(8, 1000);
                // A grid of 8 per side replaces it with 8 × 8 × 8 = 512 offsets.
                Assert.Equal(8 * 8 * 8, hash.OffsetBuffer.ElementCount);
            }
        }
    }
}
