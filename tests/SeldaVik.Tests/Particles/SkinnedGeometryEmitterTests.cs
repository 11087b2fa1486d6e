/*
 * Tests the skinned geometry emitters against a fake mesh that reports fixed subset vertex counts
 * and records which subsets are drawn per vertex and with which input layout. Each test registers
 * the emitter on a ParticleSystem, resets it with a particle count, steps it, and reads the emit
 * data back through a CPU-readable staging buffer. The recorded draws let a test see whether the
 * emitter touched the geometry at all.
 */
using System.Collections.Generic;
using EvveTo.Particles;
using FeralTic.DX11;
using SeldaVik.Core.DX11.Interfaces;
using SeldaVik.DX11;
using SeldaVik.DX11.Nodes;
using SeldaVik.Tests.Effects;
using SharpDX;
using SharpDX.Direct3D;
using SharpDX.Direct3D11;
using SharpDX.DXGI;
using Xunit;

namespace SeldaVik.Tests.Particles
{
    public class SkinnedGeometryEmitterTests
    {
        public SkinnedGeometryEmitterTests()
        {
            ProgramDataFolder.Use();
        }

        /// <summary>A skinned mesh as an animated geometry source hands it: subsets of known vertex counts.</summary>
        private class Mesh : IAnimatedSkinnedGeometry, ISkinnedGeometry
        {
            /// <summary>
            /// Vertices per subset; its length is the subset count, and each entry is both what
            /// GetVertexCount reports and how many vertices the per-vertex draw issues.
            /// </summary>
            public int[] VertexCounts;
            /// <summary>
            /// Subset indices in the order AttachAndDrawPerVertex was called, across all updates.
            /// </summary>
            public List<int> DrawnSubsets = new List<int>();
            /// <summary>
            /// Layout of the latest per-vertex draw, kept so the test can check where it came from.
            /// </summary>
            public InputLayout LastLayout;

            /// <summary>
            /// The mesh is its own skinned geometry, so the emitter reaches these same members
            /// through Geometry.
            /// </summary>
            public ISkinnedGeometry Geometry { get { return this; } }
            /// <summary>
            /// No animation transforms, bind pose or bone lookup table are given, and BoneCount is
            /// 0.
            /// </summary>
            public ShaderResourceView AnimationTransforms { get { return null; } }
            public void UpdateBoneMatrixBuffer(RenderContext context) { }
            /// <summary>
            /// Interleaved layout in slot 0 with byte offsets: position 16 bytes at 0, normal 12 at
            /// 16, texcoord 8 at 28, blend indices 16 at 36, blend weights 16 at 52, so a vertex
            /// spans 68 bytes. The property returns the same array each time, which the Same
            /// assertion depends on.
            /// </summary>
            public InputElement[] InputElements { get; } =
            {
                new InputElement("POSITION", 0, Format.R32G32B32A32_Float, 0, 0),
                new InputElement("NORMAL", 0, Format.R32G32B32_Float, 16, 0),
                new InputElement("TEXCOORD", 0, Format.R32G32_Float, 28, 0),
                new InputElement("BLENDINDICES", 0, Format.R32G32B32A32_UInt, 36, 0),
                new InputElement("BLENDWEIGHT", 0, Format.R32G32B32A32_Float, 52, 0),
            };
            public int SubsetCount { get { return VertexCounts.Length; } }
            public int BoneCount { get { return 0; } }
            public string[] BoneNames { get { return new string[0]; } }
            public int GetVertexCount(int subsetIndex) { return VertexCounts[subsetIndex]; }
            /// <summary>
            /// The indexed draw path does nothing; only the per-vertex path is recorded.
            /// </summary>
            public void AttachAndDraw(RenderContext context, InputLayout layout, int subsetIndex, PrimitiveTopology topology = PrimitiveTopology.Undefined) { }
            public void AttachAndDrawPerVertex(RenderContext context, InputLayout layout, int subsetIndex, PrimitiveTopology topology = PrimitiveTopology.Undefined)
            {
                LastLayout = layout;
                DrawnSubsets.Add(subsetIndex);
                // Issues a real non-indexed draw of the subset's vertices on the context.
                context.Context.Draw(VertexCounts[subsetIndex], 0);
            }
            public ShaderResourceView BindPose { get { return null; } }
            public ShaderResourceView BoneLookupTable { get { return null; } }
        }

        /// <summary>
        /// Copies the emit data into a staging buffer, maps it, reads one EmitData and unmaps
        /// before returning.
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

        [Fact]
        public void SkinnedEmitterWritesOneParticleForEveryVertexOfEverySubset()
        {
            using (var device = new RenderDevice(DeviceCreationFlags.None, 0))
            using (var context = new RenderContext(device))
            {
                // Two subsets of 10 and 6 vertices make 16 particles a step.
                var mesh = new Mesh { VertexCounts = new[] { 10, 6 } };
                var emitter = new SkinnedGeometryEmitter();
                emitter.Initialize(device, EffectManager.Instance);
                emitter.Properties.Enabled = true;
                emitter.Geometry = mesh;
                var system = new ParticleSystem(device, EffectManager.Instance);
                system.RegisterEmitter(emitter);
                system.Reset(context, new ParticleSystemProperties { ParticleCount = 100, EnableColor = true });

                system.Update(context, 0.016f, true);
                system.Update(context, 0.016f, true);

                var emitData = ReadEmitData(device, context, system);
                // Two steps of 16 give 32, below the 100 particles, so no clamping takes place.
                Assert.Equal(32u, emitData.EmitCount);
                Assert.Equal(16u, emitData.ThisFrameCount);
                // Each step draws subset 0 then subset 1 once, so two steps record 0, 1, 0, 1.
                Assert.Equal(new[] { 0, 1, 0, 1 }, mesh.DrawnSubsets);
                // The layout the emitter drew with carries the mesh's own InputElements array.
                Assert.Same(mesh.InputElements, mesh.LastLayout.Elements);
                system.Dispose();
            }
        }

        [Fact]
        public void StrandEmitterAddsNothingToASystemWithoutStrandCounters()
        {
            using (var device = new RenderDevice(DeviceCreationFlags.None, 0))
            using (var context = new RenderContext(device))
            {
                var mesh = new Mesh { VertexCounts = new[] { 10 } };
                var emitter = new SkinnedGeometryStrandEmitter();
                emitter.Initialize(device, EffectManager.Instance);
                emitter.Properties.Enabled = true;
                emitter.Properties.StrandResolution = 8;
                emitter.Geometry = mesh;
                var system = new ParticleSystem(device, EffectManager.Instance);
                system.RegisterEmitter(emitter);
                system.Reset(context, new ParticleSystemProperties { ParticleCount = 100 });

                system.Update(context, 0.016f, true);

                // With only a particle count set at reset, the strand emitter emits nothing and
                // never draws the mesh.
                Assert.Equal(0u, ReadEmitData(device, context, system).EmitCount);
                Assert.Empty(mesh.DrawnSubsets);
                system.Dispose();
            }
        }
    }
}
