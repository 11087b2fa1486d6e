/*
 * The class owns the GPU per-vertex buffers of a compute-generated mesh, each sized to
 * MaxVertexCount. Positions and normals are always present, color and UV only when enabled in the
 * properties, and weight channels are created on demand. The position buffer is a counter buffer,
 * and its hidden counter is the live vertex count. UpdateCounter copies that count into
 * VertexCountBuffer for shaders to read. GenerateVertexDrawCall copies it into the instanced draw
 * arguments that DrawVertex uses, so DrawVertex needs GenerateVertexDrawCall to have run.
 */
using SeldaVik.DX11.SceneGraph;
using FeralTic.DX11;
using SharpDX;
using SharpDX.Direct3D11;
using FeralTic.DX11.Resources;
using System;
using System.Collections.Generic;

namespace SeldaVik.Core.DX11.Rendering
{
    public class ComputeVertexGeometry : IDisposable {

        /// <summary>
        /// Its append counter is the vertex count read by UpdateCounter and GenerateVertexDrawCall.
        /// </summary>
        private DX11StructuredBuffer positionbuffer;
        public DX11StructuredBuffer PositionBuffer { get {
                return this.positionbuffer;
            } }

        private DX11StructuredBuffer normalsbuffer;
        public DX11StructuredBuffer NormalsBuffer { get {
                return this.normalsbuffer;
            } }

        /// <summary>
        /// Null when properties.EnableColor was false.
        /// </summary>
        private DX11StructuredBuffer colorbuffer;
        public DX11StructuredBuffer ColorBuffer { get {
                return this.colorbuffer;
            }  }

        /// <summary>
        /// Null when properties.EnableUV was false.
        /// </summary>
        private DX11StructuredBuffer uvBuffer;
        public DX11StructuredBuffer UVBuffer {  get {
                return this.uvBuffer;
            } }

        /// <summary>
        /// A 16-byte raw buffer; UpdateCounter writes the vertex count at byte offset 0.
        /// </summary>
        private DX11RawBuffer vertexcountbuffer;
        public DX11RawBuffer VertexCountBuffer { get {
                return this.vertexcountbuffer;
            } }

        /// <summary>
        /// Indirect arguments for DrawVertex, filled only by GenerateVertexDrawCall.
        /// </summary>
        InstancedIndirectBuffer drawVertexBuffer;
        public InstancedIndirectBuffer PerVertexDrawer { get {
                return this.drawVertexBuffer;
            } }

        private RenderDevice device;
        private List<DX11StructuredBuffer> weightbuffers = new List<DX11StructuredBuffer>();
        public int WeightBufferCount { get {
                return this.weightbuffers.Count;
            } }

        int im;
        public int MaxVertexCount { get => im; private set => im = value; }

        /// <summary>
        /// Capacity is fixed here: every buffer, including weight buffers made later, holds
        /// properties.MaxVertexCount elements.
        /// </summary>
        public ComputeVertexGeometry(RenderDevice device, ComputeGeometryProperties properties) {
            int maxVertex = properties.MaxVertexCount;
            MaxVertexCount = maxVertex;
            this.device = device;
            this.drawVertexBuffer = new InstancedIndirectBuffer(device);
            this.positionbuffer = DX11StructuredBuffer.CreateCounter<Vector3>(device, maxVertex);
            this.normalsbuffer = DX11StructuredBuffer.CreateWriteable<Vector3>(device, maxVertex, eDxBufferMode.Default);
            this.vertexcountbuffer = DX11RawBuffer.CreateWriteable(device, 16, new RawBufferBindings { WriteMode=eRawBufferWriteMode.Default});
            
            if (properties.EnableColor) {
                this.colorbuffer = DX11StructuredBuffer.CreateWriteable<Vector4>(device, maxVertex, eDxBufferMode.Default);
            }

            if (properties.EnableUV)
            {
                this.uvBuffer = DX11StructuredBuffer.CreateWriteable<Vector2>(device, maxVertex, eDxBufferMode.Default);
            }
        }

        public void UpdateCounter(RenderContext context) {
            // Copies the position buffer's hidden counter into VertexCountBuffer so shaders can
            // read how many vertices were appended.
            context.Context.CopyStructureCount(VertexCountBuffer.Buffer, 0, PositionBuffer.UnorderedView);
        }

        public void GenerateVertexDrawCall(RenderContext context)
        {
            drawVertexBuffer.CopyVertexCount(context, positionbuffer.UnorderedView);
        }

        public void DrawVertex(RenderContext context)
        {
            // Draws with whatever arguments GenerateVertexDrawCall last wrote.
            context.Context.DrawInstancedIndirect(drawVertexBuffer.ArgumentBuffer, 0);
        }

        public void BindForWrite(EffectInstance shader) {
            shader.SetBySemantic("RWPOSITIONBUFFER", positionbuffer.UnorderedView);
            shader.SetBySemantic("RWNORMALSBUFFER", normalsbuffer.UnorderedView);

            // The optional buffers are bound only when they exist, so their semantics keep any
            // earlier binding when they are absent.
            if (colorbuffer != null) {
                shader.SetBySemantic("RWCOLORBUFFER", colorbuffer.UnorderedView);
            }
            if (uvBuffer != null) {
                shader.SetBySemantic("RWUVBUFFER", uvBuffer.UnorderedView);
            }
        }
         
        /// <summary>
        /// One float a vertex. A channel is made the first time it (or a higher one) is asked
        /// for, so channels 0 to channel exist afterwards.
        /// </summary>
        public DX11StructuredBuffer GetWeightBuffer(int channel) {
            // Example: with one channel present and channel 3 requested, three float buffers are
            // added, for channels 1, 2 and 3. A negative channel skips the loop and makes the list
            // indexer throw.
            while (this.weightbuffers.Count <= channel) {
                this.weightbuffers.Add(DX11StructuredBuffer.CreateWriteable<float>(device, MaxVertexCount, eDxBufferMode.Default));
            }
            return this.weightbuffers[channel];
        }

        public void Dispose() {
            positionbuffer.Dispose();
            normalsbuffer.Dispose();
            vertexcountbuffer.Dispose();
            drawVertexBuffer.Dispose();
            if (colorbuffer != null) { colorbuffer.Dispose(); }
            if (uvBuffer != null) { uvBuffer.Dispose(); }
            foreach (var weightbuffer in weightbuffers) { weightbuffer.Dispose(); }
            // Emptying the list sets WeightBufferCount back to 0.
            weightbuffers.Clear();
        }
    }
}
