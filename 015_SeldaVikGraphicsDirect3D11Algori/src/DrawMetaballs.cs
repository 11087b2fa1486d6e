/*
 * Fills a 3D texture with a metaball field by running one compute kernel over every cell of the
 * volume, reading the balls from a structured buffer. The constructor obtains the shader pair and
 * a dynamic constant buffer. Apply uploads the grid reciprocal and ball count, picks the cubic or
 * blob kernel, binds the buffers, dispatches in 4x4x4 groups and unbinds again. Dispose frees the
 * constant buffer and hands the shader collection back to the device factory.
 */
using System;
using System.Runtime.InteropServices;
using SharpDX;
using SharpDX.Direct3D;
using SharpDX.Direct3D11;
using SharpDX.DXGI;
using SeldaVik.Core;
using SeldaVik.Core.Collections;
using SeldaVik.Core.Graphics;

namespace SeldaVik.Graphics.Direct3D11.Algorithms
{
    public class DrawMetaballs : IDisposable
    {

        /// <summary>
        /// Threads per group along each axis, so each group covers 4x4x4 = 64 cells; passed to
        /// DispatchXYZ together with the volume size.
        /// </summary>
        private const int Group_Size = 4;

        private Direct3D11GraphicsDevice graphicsDevice;

        private DrawMetaballsShaders shaders;

        private DynamicConstantBuffer constantBuffer;
        /// <summary>
        /// Reused across calls; Apply overwrites both members before each upload.
        /// </summary>
        private cbuffer cb;


        public DrawMetaballs(Direct3D11GraphicsDevice graphicsDevice)
        {
            this.graphicsDevice = graphicsDevice;
            this.shaders = this.graphicsDevice.ShaderCollectionFactory.CreateShaderCollection<DrawMetaballsShaders>();
            this.constantBuffer = graphicsDevice.ResourceFactory.CreateDynamicConstantBuffer<cbuffer>();
        }


        public void Apply(Direct3D11GraphicsContext graphicsContext, StructuredBufferReadView metaballBuffer, int metaballsCount, Texture3dUnorderedView writeView,
            bool attachView, bool cubic)
        {

            // Reciprocal of each axis, e.g. a 64x32x16 volume gives (1/64, 1/32, 1/16).
            cb.InverseGridSize = new Vector3(1f/writeView.Size.X,1f/writeView.Size.Y, 1f/writeView.Size.Z);
            cb.MetaballCount = metaballsCount;

            // The upload happens before the kernel is bound and dispatched, so the dispatch sees
            // this call's values.
            graphicsContext.WriteConstantBuffer(constantBuffer, ref cb);

            if(cubic)
            {
                graphicsContext.SetComputeState(shaders.Cubic());
            }
            else
            {
                graphicsContext.SetComputeState(shaders.Blob());
            }

            graphicsContext.ResourceBindings.AttachConstantBuffer(constantBuffer, 0, ResourceBindingStageFlags.Compute);
            graphicsContext.ResourceBindings.AttachBufferReadView(metaballBuffer, 0, ResourceBindingStageFlags.Compute);
            // When false, the caller must already have bound the target at compute write slot 0;
            // the matching detach below is skipped too, so that binding stays in place.
            if (attachView) {
                graphicsContext.ResourceBindings.AttachComputeTextureWriteView(writeView, 0);
            }

            graphicsContext.DispatchXYZ(writeView.Size, new Int3(Group_Size, Group_Size, Group_Size));

            // Only the read slot is cleared here; the constant buffer stays bound.
            graphicsContext.ResourceBindings.DetachResourceReadView(0, ResourceBindingStageFlags.Compute);
            if (attachView) {
                graphicsContext.ResourceBindings.DetachComputeResourceWriteView(0);
            }


        }


        // Dispose.
        public void Dispose()
        {
            SeldaVik.Core.Utilities.SafeDispose(ref constantBuffer);
            this.graphicsDevice.ShaderCollectionFactory.Release(shaders);
        }


        #region - BufferData-

        /// <summary>
        /// Sequential layout keeps the 12-byte Vector3 directly followed by the 4-byte int, 16
        /// bytes in total.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private struct cbuffer
        {
            public Vector3 InverseGridSize;
            public int MetaballCount;
        }
        #endregion

    }
}
