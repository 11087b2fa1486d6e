/*
 * Computes per-element rotation data and position/length data on the GPU and stores them in the
 * two writeable buffers of an AxisAngleDataStore. The input can be consecutive position pairs,
 * separate from/to buffers, or a position buffer read through an edge index buffer. Each Apply
 * method works the same way. It first resizes the store to its element count, then selects a
 * technique of one shared effect instance, binds its inputs and the store's two unordered views,
 * dispatches over that count with 64 as the group argument, and clears the compute bindings. The
 * store is caller-owned and can be reused across calls of the same size.
 */
using System;
using System.Linq;

using SharpDX;
using SharpDX.Direct3D11;
using SharpDX.Direct3D;
using SharpDX.DXGI;

using FeralTic.DX11.Resources;
using FeralTic.DX11;
using FeralTic.DX11.Geometry;

using SeldaVik.DX11;

namespace SeldaVik.Core.DX11.Rendering
{
    public class AxisAngleTupleBuilder : IDisposable
    {
        /// <summary>
        /// Kept for the lifetime of the builder; the effect instance below is created once against
        /// it.
        /// </summary>
        private readonly RenderDevice device;

        EffectInstance shader;

        public AxisAngleTupleBuilder(RenderDevice device)
        {
            this.device = device;
            this.shader = ShaderManager.Instance.GetShaderInstance(this.device, "misc.aabuilder.AxisAngleBuilder");
        }

       
        /// <summary>
        /// Treats the position buffer as pairs of positions, so the output has one entry per pair.
        /// </summary>
        public void ApplyTuple(RenderContext context, DX11StructuredBuffer tuplePositionBuffer, AxisAngleDataStore dataStore)
        {
            // The entry count is the element count halved with integer division, so an odd count
            // rounds down: 7 positions give 3 entries.
            dataStore.Update(tuplePositionBuffer.ElementCount/2);

            shader.SelectTechnique("ApplyTuple");            

            shader.SetBySemantic("POSITIONBUFFER", tuplePositionBuffer.ShaderView);
            shader.SetBySemantic("RWROTATIONBUFFER", dataStore.RotationBuffer.UnorderedView);
            shader.SetBySemantic("RWPOSITIONLENGTHBUFFER", dataStore.PosLengthBuffer.UnorderedView);
            shader.ApplyPass(context,0);
            
            // Uses the same halved count that sized the store, so the dispatch and the output
            // buffers agree.
            context.DispatchX(tuplePositionBuffer.ElementCount/2, 64);
            context.CleanUpCS();
        }

        public void ApplyFromTo(RenderContext context, DX11StructuredBuffer fromBuffer, DX11StructuredBuffer toBuffer, AxisAngleDataStore dataStore)
        {
            // The output size and the dispatch come only from fromBuffer's count; toBuffer's count
            // is never read here.
            dataStore.Update(fromBuffer.ElementCount);

            shader.SelectTechnique("ApplyFromTo");

            shader.SetBySemantic("FROMBUFFER", fromBuffer.ShaderView);
            shader.SetBySemantic("TOBUFFER", toBuffer.ShaderView);
            shader.SetBySemantic("RWROTATIONBUFFER", dataStore.RotationBuffer.UnorderedView);
            shader.SetBySemantic("RWPOSITIONLENGTHBUFFER", dataStore.PosLengthBuffer.UnorderedView);
            shader.ApplyPass(context,0);

            context.DispatchX(fromBuffer.ElementCount, 64);
            context.CleanUpCS();
        }

       

        //** Construct from index buffer
        public void ApplyIndexed(RenderContext context, DX11StructuredBuffer positionBuffer, DX11StructuredBuffer edgeBuffer, AxisAngleDataStore dataStore)
        {
            // One output entry per element of the edge buffer, independent of how many positions
            // there are.
            dataStore.Update(edgeBuffer.ElementCount);

            shader.SelectTechnique("ApplyIndexed");
            shader.SetBySemantic("POSITIONBUFFER", positionBuffer.ShaderView);
            shader.SetBySemantic("EDGEINDEXBUFFER", edgeBuffer.ShaderView);
            shader.SetBySemantic("RWROTATIONBUFFER", dataStore.RotationBuffer.UnorderedView);
            shader.SetBySemantic("RWPOSITIONLENGTHBUFFER", dataStore.PosLengthBuffer.UnorderedView);
            shader.ApplyPass(context,0);

            context.DispatchX(edgeBuffer.ElementCount, 64);
            context.CleanUpCS();
        }

       

        public void Dispose()
        {
            // Releases only the effect instance; any AxisAngleDataStore passed in belongs to the
            // caller and is left alone.
            shader.Dispose();
            shader = null;
        }
    }

    /// <summary>
    /// Holds the rotation and position/length output buffers as a matched pair, always created and
    /// released together at the same element count.
    /// </summary>
    public class AxisAngleDataStore
    {
        private readonly RenderDevice device;

        DX11StructuredBuffer rotationBuffer;
        DX11StructuredBuffer posLengthBuffer;

        public AxisAngleDataStore(RenderDevice device)
        {
            this.device = device;
        }

        //checks if datastore can be updated
        public void Update(int elementCount)
        {            
            // Reallocates only on a size change. The first Update(100) creates both buffers, a
            // second Update(100) does nothing, and Update(50) disposes both and recreates them at
            // 50.
            if (rotationBuffer != null)
            {
                if (rotationBuffer.ElementCount != elementCount)
                {
                    rotationBuffer.Dispose();
                    rotationBuffer = null;

                    posLengthBuffer.Dispose();
                    posLengthBuffer = null;
                }
            }

            if (rotationBuffer == null)
            {
                // Rotation elements use a 36-byte stride, while position/length elements are one
                // Vector4 (16 bytes) each.
                rotationBuffer = DX11StructuredBuffer.CreateWriteable(device, elementCount, 36);
                posLengthBuffer = DX11StructuredBuffer.CreateWriteable<Vector4>(device, elementCount);
                
            }
        }

        /// <summary>
        /// Valid only after Update has run; before that rotationBuffer is null and reading this
        /// throws.
        /// </summary>
        public int EdgeCount { get { return rotationBuffer.ElementCount; } }

        public DX11StructuredBuffer RotationBuffer
        {
            get { return rotationBuffer; }
        }

        public DX11StructuredBuffer PosLengthBuffer
        {
            get { return posLengthBuffer; }
        }
    }
}
