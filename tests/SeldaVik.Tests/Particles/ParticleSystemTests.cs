/*
 * Tests a ParticleSystem built directly, with sphere emitters registered on it, stepped with
 * Update and read back from the GPU. Reset sets the particle count and age option before any step,
 * and the emit data is then copied through a staging buffer to check the counts and the write
 * offset.
 */
using EvveTo.Particles;
using FeralTic.DX11;
using SeldaVik.DX11;
using SeldaVik.Tests.Effects;
using SharpDX;
using SharpDX.Direct3D11;
using Xunit;

namespace SeldaVik.Tests.Particles
{
    public class ParticleSystemTests
    {
        public ParticleSystemTests()
        {
            ProgramDataFolder.Use();
        }

        /// <summary>
        /// Copies the GPU emit data buffer into a 32-byte CPU-readable staging buffer, maps it and
        /// reads one EmitData; the struct is copied out, so it stays valid after the unmap.
        /// </summary>
        private static EmitData ReadEmitData(RenderDevice device, RenderContext context, ParticleSystem system)
        {
            var description = new BufferDescription { SizeInBytes = 32, Usage = ResourceUsage.Staging, CpuAccessFlags = CpuAccessFlags.Read };
            using (var staging = new SharpDX.Direct3D11.Buffer(device.Device, description))
            {
                context.Context.CopyResource(system.ReaderContext.EmitDataBuffer, staging);
                context.Context.MapSubresource(staging, 0, MapMode.Read, MapFlags.None, out DataStream stream);
                var data = stream.Read<EmitData>();
                context.Context.UnmapSubresource(staging, 0);
                return data;
            }
        }

        /// <summary>
        /// Initializes the emitter with the device and the shared EffectManager before its Count
        /// and Enabled are set.
        /// </summary>
        private static SphereEmitter Emitter(RenderDevice device, int count, bool enabled)
        {
            var emitter = new SphereEmitter();
            emitter.Initialize(device, EffectManager.Instance);
            emitter.Properties.Count = count;
            emitter.Properties.Enabled = enabled;
            return emitter;
        }

        [Fact]
        public void EmitCountStopsAtTheParticleCountWhileTheOffsetWrapsAndADisabledEmitterAddsNothing()
        {
            using (var device = new RenderDevice(DeviceCreationFlags.None, 0))
            using (var context = new RenderContext(device))
            {
                var system = new ParticleSystem(device, EffectManager.Instance);
                system.RegisterEmitter(Emitter(device, 70, true));
                // Disabled, so its 500 adds nothing to any count below.
                system.RegisterEmitter(Emitter(device, 500, false));
                system.Reset(context, new ParticleSystemProperties { ParticleCount = 100, EnableAge = true });

                system.Update(context, 0.016f, true);
                // Two steps of 0.016 seconds each, so the enabled emitter runs twice.
                system.Update(context, 0.016f, true);

                var emitData = ReadEmitData(device, context, system);
                // Frame one emits 70 and frame two another 70; 140 exceeds the 100 particles, so
                // EmitCount stops at 100.
                Assert.Equal(100u, emitData.EmitCount);
                // The expected 40 is 70 + 70 wrapped past 100, that is 140 − 100.
                Assert.Equal(40u, emitData.EmitOffset);
                // ThisFrameCount is only the enabled emitter's 70.
                Assert.Equal(70u, emitData.ThisFrameCount);
                system.Dispose();
            }
        }
    }
}
