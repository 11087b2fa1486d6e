/*
 * xUnit tests of the particle scene graph nodes. Each test builds nodes from the registry by id
 * with Create, sets their pins with Set and wires them with Connect. It then either steps the
 * particle system inside a frame and reads its GPU buffers back, or calls an emitter's or
 * behaviour's UpdateProperties directly. Every test opens its own RenderDevice on adapter 0 and a
 * RenderContext over it, both disposed by using blocks, while the system node is disposed by hand
 * inside them. GPU data is read by copying into a CPU-readable staging buffer, then mapping,
 * reading and unmapping it.
 */
using System;
using System.Linq;
using EvveTo.Particles;
using FeralTic.DX11;
using FeralTic.DX11.Resources;
using SeldaVik.API;
using SeldaVik.API.DX11;
using SeldaVik.Core.Application;
using SeldaVik.Core.DX11.Renderer;
using SeldaVik.Core.Model.Graph;
using SeldaVik.DX11.Nodes;
using SeldaVik.DX11.SceneGraph;
using SeldaVik.Runtime;
using SeldaVik.Tests.Effects;
using SharpDX;
using SharpDX.Direct3D11;
using Xunit;
using static SeldaVik.Tests.SceneGraph.SceneGraphNodes;

namespace SeldaVik.Tests.Particles
{
    public class ParticleNodeTests
    {
        /// <summary>
        /// xUnit makes a new instance for each test, so ProgramDataFolder.Use() runs before every
        /// test in the class.
        /// </summary>
        public ParticleNodeTests()
        {
            ProgramDataFolder.Use();
        }

        /// <summary>
        /// Exposes the source node's pin as interface T through its pin factory and connects that
        /// to the sink node's Sink; the pin factory has to be a SceneGraphPinFactory or the cast
        /// throws.
        /// </summary>
        static void Connect<T>(SceneGraphNodeContainer source, SceneGraphNodeContainer sink)
        {
            sink.Sink.Connect(((SceneGraphPinFactory)source.PinFactory).BindInterface<T>());
        }

        // The registry's particle system (flt.dx11.sg.particles.system) with a box emitter and
        // gravity connected to it: its buffers are made with its count and it emits the emitter's count.
        [Fact]
        public void ParticleSystemNodeEmitsTheConnectedEmittersCountIntoBuffersOfItsParticleCount()
        {
            using (var device = new RenderDevice(DeviceCreationFlags.None, 0))
            using (var context = new RenderContext(device))
            {
                // The application context is made in embedded mode; its BeginFrame below marks the
                // frame that the system steps in.
                var flare = new FlareApplicationContext(new CompositeLogger(), AppMode.Embedded);
                var system = Create(device, context, flare, "flt.dx11.sg.particles.system");
                var emitter = Create(device, context, flare, "flt.dx11.sg.particles.emit.random");
                var gravity = Create(device, context, flare, "flt.dx11.sg.particles.fx.gravity");
                // The system's Count (500) and the emitter's Count (40) differ so each assertion
                // shows which one it reads.
                Set(system, "Count", 500);
                Set(system, "Enable Age", true);
                Set(emitter, "Count", 40);
                Set(emitter, "Enabled", true);
                Set(gravity, "Enabled", true);
                Connect<IParticleEmitterObject>(emitter, system);
                Connect<IParticleBehaviourObject>(gravity, system);

                // The frame is begun before Update; the once-a-frame test relies on a second
                // Update in the same frame not stepping again.
                flare.BeginFrame();
                var node = (IParticleSystemObject)system.Instance;
                // Update takes a null first argument here, and the settings carry the render
                // context used for the GPU work.
                node.Update(null, new SceneGraphSettings(device) { RenderContext = context });

                var particles = node.Particles;
                // The position buffer holds one element per particle of the system's Count, 500,
                // not the emitter's 40.
                Assert.Equal(500, ((DX11StructuredBuffer)particles.ParticleData.GetBuffer(ParticleAttribute.Position)).ElementCount);
                // A 32-byte staging buffer the CPU can read, because the emit data buffer lives on
                // the GPU and cannot be mapped directly.
                var description = new BufferDescription { SizeInBytes = 32, Usage = ResourceUsage.Staging, CpuAccessFlags = CpuAccessFlags.Read };
                using (var staging = new SharpDX.Direct3D11.Buffer(device.Device, description))
                {
                    context.Context.CopyResource(particles.ReaderContext.EmitDataBuffer, staging);
                    context.Context.MapSubresource(staging, 0, MapMode.Read, MapFlags.None, out DataStream stream);
                    // After one step the emit count is the emitter's 40, well under the 500
                    // capacity, so nothing is cut off.
                    Assert.Equal(40u, stream.Read<EmitData>().EmitCount);
                    // Unmapped before the using block disposes the staging buffer.
                    context.Context.UnmapSubresource(staging, 0);
                }
                ((IDisposable)system.Instance).Dispose();
            }
        }

        // Two parents updating the registry's particle system in one frame step it once: its emitter
        // runs once a frame.
        [Fact]
        public void ParticleSystemNodeStepsOnceAFrame()
        {
            using (var device = new RenderDevice(DeviceCreationFlags.None, 0))
            using (var context = new RenderContext(device))
            {
                var flare = new FlareApplicationContext(new CompositeLogger(), AppMode.Embedded);
                var system = Create(device, context, flare, "flt.dx11.sg.particles.system");
                var emitterNode = Create(device, context, flare, "flt.dx11.sg.particles.emit.random");
                Set(system, "Enable Age", true);
                Set(emitterNode, "Enabled", true);
                Connect<IParticleEmitterObject>(emitterNode, system);
                // Reaches the emitter object behind the random emitter node's pin; the cast
                // expects a PositionEmitter.
                var emitter = (PositionEmitter)((SceneGraphPinFactory)emitterNode.PinFactory).BindInterface<IParticleEmitterObject>().Value;
                var update = emitter.UpdateProperties;
                int runs = 0;
                // Wraps the UpdateProperties delegate so each call is counted while the original
                // still runs and its result is returned.
                emitter.UpdateProperties = () => { runs++; return update(); };

                var node = (IParticleSystemObject)system.Instance;
                var settings = new SceneGraphSettings(device) { RenderContext = context };
                flare.BeginFrame();
                node.Update(null, settings);
                // A second Update in the same frame, as a second parent would make it.
                node.Update(null, settings);
                // One run shows the second Update did not step the emitter again.
                Assert.Equal(1, runs);
                ((IDisposable)system.Instance).Dispose();
            }
        }

        // A behaviour node's Enabled pin decides whether the system runs its behaviour this frame.
        [Fact]
        public void BehaviourNodeRunsOnlyWhileEnabled()
        {
            using (var device = new RenderDevice(DeviceCreationFlags.None, 0))
            using (var context = new RenderContext(device))
            {
                var flare = new FlareApplicationContext(new CompositeLogger(), AppMode.Embedded);
                var gravity = Create(device, context, flare, "flt.dx11.sg.particles.fx.gravity");
                // The gravity node's behaviour object is checked on its own, with no system or
                // frame.
                var behaviour = ((SceneGraphPinFactory)gravity.PinFactory).BindInterface<IParticleBehaviourObject>().Value;
                Set(gravity, "Enabled", false);
                // UpdateProperties returns false while Enabled is off, so the behaviour is not run
                // this frame.
                Assert.False(behaviour.UpdateProperties());
                Set(gravity, "Enabled", true);
                Assert.True(behaviour.UpdateProperties());
                // Once enabled, gravity reports the force accumulator mode.
                Assert.Equal(BehaviourMode.ForceAccumulator, behaviour.Mode);
            }
        }

        // The texture emitter emits nothing until a texture is connected.
        [Fact]
        public void TextureEmitterNodeDoesNotRunWithoutATexture()
        {
            using (var device = new RenderDevice(DeviceCreationFlags.None, 0))
            using (var context = new RenderContext(device))
            {
                var flare = new FlareApplicationContext(new CompositeLogger(), AppMode.Embedded);
                var node = Create(device, context, flare, "flt.dx11.sg.particles.emit.texture");
                // The cast expects the texture emitter node to hand a TextureEmitter through its
                // pin.
                var emitter = (TextureEmitter)((SceneGraphPinFactory)node.PinFactory).BindInterface<IParticleEmitterObject>().Value;
                Set(node, "Enabled", true);
                // Enabled is on, yet with no texture connected UpdateProperties still returns
                // false.
                Assert.False(emitter.UpdateProperties());
                // Its Count property reads 32 even though it will not run.
                Assert.Equal(32, emitter.Properties.Count);
            }
        }
    }
}
