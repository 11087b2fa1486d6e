/*
 * Computes a 2D distance texture from an input texture with jump flooding, drawing full-screen
 * triangles into pooled render targets. Apply seeds a two-channel float target from the input,
 * then runs one jump-flood pass per level, ping-ponging between two temporary targets, and finally
 * resolves into a single-channel float result whose read view it returns. Both temporaries go back
 * to the resource cache at the end of each call, but the result stays locked until the next Apply
 * or Dispose, so a returned view is only valid until then. Shaders come from a JumpFloodShaders
 * collection that this class creates with a factory delegate and releases on Dispose.
 */
using System;
using System.Runtime.InteropServices;
using SeldaVik.Core;
using SharpDX;
using SharpDX.Direct3D;
using SharpDX.DXGI;
using SharpDX.Direct3D11;

namespace SeldaVik.Graphics.Direct3D11.Algorithms
{
    public sealed class JumpFlood
    {
        /// <summary>
        /// Edge seeds with the edge shader and resolves with the signed-edge shader; Unsigned seeds
        /// with the plain or inverted init shader and resolves unsigned.
        /// </summary>
        public enum Mode
        {
            Unsigned,
            TwoPass,
            Edge
        }


        /// <summary>
        /// Shared by every pass of a call; only currentIter changes between passes.
        /// </summary>
        private cbuffer  cb;

        private Direct3D11GraphicsDevice graphicsDevice;

        private JumpFloodShaders shaders;

        private DynamicConstantBuffer constantBuffer;

        /// <summary>
        /// Kept locked after Apply returns so the returned read view stays backed by a live target.
        /// </summary>
        private ResourcePoolEntry<RenderTargetWithReadView, RenderTargetDesc> result;

		// Constructor.
        public JumpFlood(Direct3D11GraphicsDevice graphicsDevice)
        {
            this.graphicsDevice = graphicsDevice;
            this.shaders = this.graphicsDevice.ShaderCollectionFactory.CreateShaderCollection<JumpFloodShaders>(() => new JumpFloodShaders(this.graphicsDevice));
            this.constantBuffer = this.graphicsDevice.ResourceFactory.CreateDynamicConstantBuffer<cbuffer>();
        }

        // Apply.
        public Texture2dReadView Apply(Direct3D11GraphicsContext graphicsContext, Texture2dReadView inputTexture, Mode mode, bool invert, float referenceValue, bool enableDiagonals, float scale)
        {
            ComputeLevels(inputTexture.Size);

            // The previous result is handed back before a new one is locked, which ends the
            // validity of any view returned earlier.
            if (this.result != null)
            {
                this.result.Unlock();
                this.result = null;
            }
            // Result is single-channel R32_Float; the two temporaries below are R32G32_Float and
            // are only held for this call.
            this.result = this.graphicsDevice.ResourceCache.LockRenderTarget(new RenderTargetDesc() { Format = Format.R32_Float, Size = inputTexture.Size, });
            var tempA = this.graphicsDevice.ResourceCache.LockRenderTarget(new RenderTargetDesc() { Format = Format.R32G32_Float, Size = inputTexture.Size, });
            var tempB = this.graphicsDevice.ResourceCache.LockRenderTarget(new RenderTargetDesc() { Format = Format.R32G32_Float, Size = inputTexture.Size, });

            this.cb.currentIter = 0;
            this.cb.diagonals = enableDiagonals ? 1 : 0;
            this.cb.height = inputTexture.Size.Height;
            // Number of halvings until either side reaches 1, e.g. 512x256 gives 8 passes.
            this.cb.maxLevel = this.ComputeLevels(inputTexture.Size);
            this.cb.referenceValue = referenceValue;
            this.cb.scale = scale;
            this.cb.width = inputTexture.Size.Width;

            // No input layout or vertex buffer: each DrawPoints(3, 0) below issues three vertices
            // that the full-screen-triangle vertex shader turns into one triangle covering the
            // target.
            graphicsContext.AttachNullLayout(PrimitiveTopology.TriangleList);
            graphicsContext.ResourceBindings.AttachConstantBuffer(this.constantBuffer, 0, ResourceBindingStageFlags.Pixel);
            // Uploads the constants with currentIter = 0 for the seed pass.
            graphicsContext.WriteConstantBuffer(this.constantBuffer, ref this.cb);

            if (mode == Mode.Unsigned || mode == Mode.Edge)
            {
                // Init.
                graphicsContext.PushFrameBuffer(tempB.Resource.FrameBuffer);
                // The input stays at pixel slot 0 for every pass; intermediate targets are read
                // from slot 1.
                graphicsContext.ResourceBindings.AttachTextureReadView(inputTexture, 0, ResourceBindingStageFlags.Pixel);
                if (mode == Mode.Edge)
                {
                    graphicsContext.SetPipelineState(this.shaders.GetPipelineState_Edge());
                }
                else
                {
                    if (invert)
                    {
                        graphicsContext.SetPipelineState(this.shaders.GetPipelineState_Init_Invert());
                    }
                    else
                    {
                        graphicsContext.SetPipelineState(this.shaders.GetPipelineState_Init());
                    }
                }
                graphicsContext.DrawPoints(3, 0);
                graphicsContext.PopFrameBuffer();

                // Iterate.
                SeldaVik.Core.Utilities.Swap(ref tempB, ref tempA);
                for (int i = 0; i < this.cb.maxLevel; i++)
                {
                    // The pass index is rewritten and uploaded before each draw, since the shader
                    // reads it from the constant buffer.
                    this.cb.currentIter = i;
                    graphicsContext.WriteConstantBuffer(this.constantBuffer, ref this.cb);
                    graphicsContext.ResourceBindings.AttachTextureReadView(tempA.Resource.ReadView, 1, ResourceBindingStageFlags.Pixel);
                    graphicsContext.PushFrameBuffer(tempB.Resource.FrameBuffer);
                    graphicsContext.SetPipelineState(this.shaders.GetPipelineState_JumpFlood());
                    graphicsContext.DrawPoints(3, 0);
                    graphicsContext.PopFrameBuffer();
                    // Slot 1 is cleared before the swap so the target just drawn can become the
                    // next input without also being bound for reading.
                    graphicsContext.ResourceBindings.DetachResourceReadView(1, ResourceBindingStageFlags.Pixel);
                    SeldaVik.Core.Utilities.Swap(ref tempB, ref tempA);
                }

                // Get.
                graphicsContext.PushFrameBuffer(this.result.Resource.FrameBuffer);
                // Resolves the final field in tempA into the result target.
                graphicsContext.ResourceBindings.AttachTextureReadView(tempA.Resource.ReadView, 1, ResourceBindingStageFlags.Pixel);
                if (mode == Mode.Edge)
                {
                    graphicsContext.SetPipelineState(this.shaders.GetPipelineState_Get_Signed_Edge());
                }
                else
                {
                    graphicsContext.SetPipelineState(this.shaders.GetPipelineState_Get_Unsigned());
                }
                graphicsContext.DrawPoints(3, 0);
                graphicsContext.PopFrameBuffer();
            }

            // Temporaries return to the cache; only the result stays locked.
            tempA.Unlock();
            tempB.Unlock();

            // Clears pixel slots 0 to 2, covering the input at 0 and the final field at 1.
            graphicsContext.ResourceBindings.DetachResourceReadViews(0, 3, ResourceBindingStageFlags.Pixel);

            return this.result.Resource.ReadView;
        }

        // ComputeLevels.
        private int ComputeLevels(Size2 size)
        {
            int levels = 0;
            // Halves both sides until either reaches 1, so a 1xN or smaller input yields 0 levels
            // and the iteration loop is skipped. Size2 is a struct, so the caller's size is
            // unchanged.
            while (size.Width > 1 && size.Height > 1)
            {
                levels++;
                size.Width /= 2;
                size.Height /= 2;
                size.Width = Math.Max(1, size.Width);
                size.Height = Math.Max(1, size.Height);

            }
            return levels;
        }

        // Dispose.
        public void Dispose()
        {
            // Releases the locked result back to the cache before freeing the constant buffer and
            // returning the shader collection.
            if (this.result != null)
            {
                this.result.Unlock();
                this.result = null;
            }
            SeldaVik.Core.Utilities.SafeDispose(ref this.constantBuffer);
            this.graphicsDevice.ShaderCollectionFactory.Release(this.shaders);
        }

        #region - BufferData zone-

        /// <summary>
        /// Seven 4-byte members uploaded in this order as the pixel-stage constants.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private struct cbuffer
        {
            public int diagonals;
            public float referenceValue;
            public int maxLevel;
            public int currentIter;
            public int width;
            public int height;
            public float scale;
        }
        #endregion
    }
}
