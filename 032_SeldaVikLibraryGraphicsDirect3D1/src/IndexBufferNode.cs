/*
 * Builds an immutable index buffer from a spread of ints and wraps it in a triangle-list Geometry
 * that has a null vertex layout, so the geometry carries indices only. Each Create first releases
 * the previous index buffer and clears the geometry. For an empty spread, Create returns the field
 * as Dispose left it, with the geometry set to null.
 */
using System;
using SeldaVik.Runtime.Attributes;
using SeldaVik.Core.Attributes;
using SeldaVik.Core.Collections;
using SeldaVik.Graphics;
using SeldaVik.Graphics.Direct3D11;
using SharpDX.Direct3D;

namespace SeldaVik.Library.Graphics.Direct3D11
{
    [ServiceImporter]
    public class IndexBufferNode : IDisposable
    {
        private Direct3D11GraphicsDevice graphicsDevice;
        private ImmutableIndexBuffer indexBuffer;
        /// <summary>
        /// Refers to the current index buffer and is cleared whenever that buffer is released.
        /// </summary>
        private SeldaVik.Graphics.Direct3D11.Geometry geoemtry;

        public IndexBufferNode(Direct3D11GraphicsDevice graphicsDevice)
        {
            if (graphicsDevice == null)
            {
                throw new ArgumentNullException(nameof(graphicsDevice));
            }
            this.graphicsDevice = graphicsDevice;
        }

        [Metadata("flt.library.graphics.direct3d11.buffers.indexbuffer", "IndexBuffer", "Direct3D11", SubCategory = "", Author = "daldetro", Help = "")]
        [Operator(false)]
        [FlowControl("Apply", true)]
        public SeldaVik.Graphics.Direct3D11.Geometry Create(Spread<int> data)
        {
            Dispose();

            if (data.SliceCount > 0)
            {
                // Uses the spread's backing buffer with SliceCount as the element count.
                indexBuffer = graphicsDevice.ResourceFactory.CreateImmutableIndexBuffer(data.Buffer, data.SliceCount);
                
                // The null vertex layout preset; its binding id is looked up in the device's
                // geometry binding cache.
                var layout = GeometryLayout.AsPreset(VertexLayoutPreset.Null);
                var id = graphicsDevice.GeometryBindingCache.GetBindingId(layout);
                // The index buffer is passed as its read view, and the argument after it is null.
                geoemtry = new SeldaVik.Graphics.Direct3D11.Geometry(PrimitiveTopology.TriangleList, 
                                                                    layout, 
                                                                    id, 
                                                                    (IndexBufferReadView)indexBuffer, null);
            }

            return geoemtry;
        }

        public void Dispose()
        {
            SeldaVik.Core.Utilities.SafeDispose(ref indexBuffer);
            // The geometry is only dropped here, so it can't be returned after its index buffer
            // has been released.
            geoemtry = null;
        }
    }
}
