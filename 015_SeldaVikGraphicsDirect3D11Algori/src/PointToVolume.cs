/*
 * Splats points from a position buffer into a single-channel float volume and keeps the outcome in
 * a persistent volume exposed through DistanceFieldView. The constructor creates that volume with
 * both a read view and an unordered view, plus a dynamic constant buffer. Apply locks a temporary
 * volume from the resource cache, clears it and lets the caller issue the draw through a VS/GS/PS
 * pipeline. It then either blurs the temporary into the persistent volume with a compute pass or
 * copies it across, and finally unlocks the temporary. Dispose frees both views, the constant
 * buffer and the shader collection.
 */
using System;
using System.Runtime.InteropServices;
using SharpDX;
using SharpDX.Direct3D;
using SharpDX.Direct3D11;
using SharpDX.DXGI;
using SeldaVik.Core.Graphics;

namespace SeldaVik.Graphics.Direct3D11.Algorithms
{
    public class PointToVolume : IDisposable
    {

        /// <summary>
        /// 8x8x8 = 512 threads per compute group in the blur dispatch.
        /// </summary>
        private const int Group_Size = 8;

        private Direct3D11GraphicsDevice graphicsDevice;

        private SpriteToVolumeShaders shaders;

        /// <summary>
        /// Apply reads this for the temporary volume and the blur dispatch, while the persistent
        /// volume keeps the size given to the constructor.
        /// </summary>
        public Int3 volumeSize;

        private Texture3dReadView distanceFieldView;

        public Texture3dReadView DistanceFieldView
        {
            get
            {
                return distanceFieldView;
            }
        }

        /// <summary>
        /// Write side of the same volume that DistanceFieldView reads; the blur pass writes through
        /// it.
        /// </summary>
        private Texture3dUnorderedView distanceWriteView;

        private DynamicConstantBuffer constantBuffer;
        private cbuffer cb;

        // Constructor.
        public PointToVolume(Direct3D11GraphicsDevice graphicsDevice, Int3 volumeSize)
        {
            this.graphicsDevice = graphicsDevice;
            this.shaders = graphicsDevice.ShaderCollectionFactory.CreateShaderCollection<SpriteToVolumeShaders>();
            this.volumeSize = volumeSize;

            // The writeable volume object is disposed when the using block ends; only the two
            // views are kept and freed in Dispose.
            using (var writeableVolume = graphicsDevice.ResourceFactory.CreateWriteableVolume(volumeSize, Format.R32_Float))
            {
                this.distanceFieldView = writeableVolume.AcquireReadView();
                this.distanceWriteView = writeableVolume.AcquireUnorderedView();
            }

            // Volume depth is fixed at construction, so this is set once and re-uploaded with
            // every Apply.
            this.cb.SliceCount = volumeSize.Z;
            this.constantBuffer = graphicsDevice.ResourceFactory.CreateDynamicConstantBuffer<cbuffer>();
        }


        public void Apply(Direct3D11GraphicsContext graphicsContext, StructuredBufferReadView positionBuffer, Matrix transform, float power, bool blur, Action<Direct3D11GraphicsContext> drawAction)
        {
            // Pushed only around the caller's draw and popped right after it.
            var state = this.graphicsDevice.RenderStates.Combined.GetState(RenderStatePreset.AddAll);
            var volumeTemp = graphicsDevice.ResourceCache.LockVolume(
                new RenderVolumeDesc()
                {
                    Format = Format.R32_Float,
                    Size = this.volumeSize,
                    WriteMode = VolumeWriteMode.Both,
                });

            // Pooled volumes can hold earlier contents, so the temporary is cleared to zero before
            // drawing.
            graphicsContext.ClearRenderTarget(volumeTemp.Resource.RenderView, Color4.Black);

            // SharpDX matrices are row-major while HLSL constant buffers pack column-major by
            // default, so the transform is transposed before upload.
            this.cb.SDFTransform = Matrix.Transpose(transform);
            this.cb.power = power;


            graphicsContext.WriteConstantBuffer(this.constantBuffer, ref this.cb);
            // Bound to the compute stage as well so the blur pass sees the same constants.
            graphicsContext.ResourceBindings.AttachConstantBuffer(this.constantBuffer, 0, ResourceBindingStageFlags.Vertex | ResourceBindingStageFlags.Geometry | ResourceBindingStageFlags.Compute);
            graphicsContext.ResourceBindings.AttachBufferReadView(positionBuffer, 0, ResourceBindingStageFlags.Vertex);
            // No vertex buffer: the vertex stage reads positions from the structured buffer bound
            // at vertex slot 0.
            graphicsContext.AttachNullLayout(PrimitiveTopology.PointList);
            graphicsContext.SetPipelineState(this.shaders.Render());
            graphicsContext.PushState(state);

            graphicsContext.PushFrameBuffer(volumeTemp.Resource.FrameBuffer);
            // The callback issues the draw itself and so decides how many points are drawn;
            // pipeline, constants, state and target are already set.
            drawAction(graphicsContext);
            graphicsContext.PopState();

            graphicsContext.ResourceBindings.DetachResourceReadView(0, ResourceBindingStageFlags.Vertex);

            graphicsContext.PopFrameBuffer();

            // Either path fills the persistent volume from the temporary: blurred through the
            // compute kernel, or copied unchanged.
            if (blur)
            {
                graphicsContext.SetComputeState(this.shaders.Blur());

                graphicsContext.ResourceBindings.AttachTextureReadView(volumeTemp.Resource.ReadView, 0, ResourceBindingStageFlags.Compute);
                graphicsContext.ResourceBindings.AttachComputeTextureWriteView(this.distanceWriteView, 0);
                graphicsContext.DispatchXYZ(this.volumeSize, new Int3(Group_Size, Group_Size, Group_Size));
                graphicsContext.ResourceBindings.DetachResourceReadView(0, ResourceBindingStageFlags.Compute);
                graphicsContext.ResourceBindings.DetachComputeResourceWriteView(0);
            }
            else
            {
                graphicsContext.Copy(volumeTemp.Resource.ReadView, this.distanceFieldView);
            }


            // Unlocked only after the blur or copy has consumed it.
            volumeTemp.Unlock();

        }


        // Dispose.
        public void Dispose()
        {
            SeldaVik.Core.Utilities.SafeDispose(ref this.distanceFieldView);
            SeldaVik.Core.Utilities.SafeDispose(ref this.distanceWriteView);
            SeldaVik.Core.Utilities.SafeDispose(ref this.constantBuffer);
            this.graphicsDevice.ShaderCollectionFactory.Release(shaders);
        }


        #region - BufferData-

        /// <summary>
        /// 64-byte matrix followed by an int and a float, uploaded in this order.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private struct cbuffer
        {
            public Matrix SDFTransform;
            public int SliceCount;
            public float power;
        }
        #endregion
    }
}
