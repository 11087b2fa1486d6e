/*
 * Builds and owns a G-buffer for deferred shading. It holds four same-size colour targets
 * (diffuseRough, normalOcc, specRefl, emissive) and one depth-stencil buffer with 24 depth bits
 * and 8 stencil bits. The constructor creates the textures and wraps them in two frame buffers:
 * one writes all four colour targets plus depth, the other writes depth only. It also fills a
 * binding table that exposes the colour targets and depth to pixel and compute shaders. Callers
 * write through BeginPass or BeginDepthPass, close each with EndPass, and then sample the results
 * through AttachGBuffersForRead and DetachGBuffersForRead.
 */
using SeldaVik.Core.Graphics;
using SharpDX;
using SharpDX.DXGI;
using System;

namespace SeldaVik.Graphics.Direct3D11.SceneRenderer
{
    public class DefferedFrameBuffer : ISceneFrameBuffer, IDisposable
    {
        /// <summary>
        /// The table built in the constructor takes five consecutive slots from here, so the
        /// G-buffer occupies slots 85 to 89.
        /// </summary>
        const int readTextureStartSlot = 85; // Ensure no conflict between layer rending and deffered shading

        FrameBufferView frameBuffer;
        FrameBufferView depthOnlyFrameBuffer;

        RenderTargetWithReadView diffuseRough;
        RenderTargetWithReadView normalOcc;
        RenderTargetWithReadView specRefl;
        RenderTargetWithReadView emissive;
        DepthStencil2d depthStencil;
        Texture2dDepthView depthView;
        Texture2dReadView depthReadView;
        Texture2dReadView stencilReadView;
        Texture2dDepthView readOnlyDepthView;

        ResourceBindingTable gbufferReadTable;


        public Texture2dReadView DiffuseRoughView
        {
            get { return diffuseRough.ReadView; }
        }

        public Texture2dReadView NormalOcclusionView
        {
            get { return normalOcc.ReadView; }
        }

        public Texture2dReadView SpecularReflectionView
        {
            get { return specRefl.ReadView; }
        }

        public Texture2dReadView EmissiveView
        {
            get { return emissive.ReadView; }
        }

        public Texture2dReadView DepthReadView
        {
            get { return depthReadView; }
        }

        public Texture2dReadView StencilReadView
        {
            get { return stencilReadView; }
        }

        public Texture2dDepthView DepthWriteView
        {
            get { return depthView; }
        }

        public Texture2dDepthView ReadonlyDepthView
        {
            get { return readOnlyDepthView; }
        }

        /// <summary>
        /// Size is taken from the depth read view, since every target is created with the same
        /// targetSize.
        /// </summary>
        public Size2 Size
        {
            get { return depthReadView.Size; }
        }

        public DefferedFrameBuffer(Direct3D11GraphicsDevice graphicsDevice, Size2 targetSize, bool preferHdr)
        {
            // With HDR each pixel of these targets takes 16-bit floats per channel, 8 bytes in
            // all; without it, 8-bit normalized channels, 4 bytes per pixel.
            Format formatPreferSize = preferHdr ? Format.R16G16B16A16_Float : Format.R8G8B8A8_UNorm;

            // Depth/Stencil
            {
                using (var tex = graphicsDevice.ResourceFactory.CreateRenderTarget(targetSize, formatPreferSize, false, MsaaSampleCount.One))
                {
                    depthStencil = DepthStencil2d.FromTextureReadWrite(tex, graphicsDevice.ResourceFactory.ResourceTracker, TypelessDepthFormat.d24s8);
                    // Both views read the same d24s8 resource: R24_UNorm_X8_Typeless exposes the
                    // 24 depth bits as a normalized value, and X24_Typeless_G8_UInt exposes the 8
                    // stencil bits as an unsigned integer.
                    depthReadView = depthStencil.AcquireReadView(Format.R24_UNorm_X8_Typeless);
                    stencilReadView = depthStencil.AcquireReadView(Format.X24_Typeless_G8_UInt);
                    depthView = depthStencil.AcquireDepthView();
                    diffuseRough = RenderTargetWithReadView.FromRenderTarget(tex, false);
                }
                // The normal/occlusion target is always 16-bit float per channel, whatever
                // preferHdr says.
                using (var tex = graphicsDevice.ResourceFactory.CreateRenderTarget(targetSize, Format.R16G16B16A16_Float, false, MsaaSampleCount.One))
                {
                    normalOcc = RenderTargetWithReadView.FromRenderTarget(tex, false);
                }
                using (var tex = graphicsDevice.ResourceFactory.CreateRenderTarget(targetSize, formatPreferSize, false, MsaaSampleCount.One))
                {
                    specRefl = RenderTargetWithReadView.FromRenderTarget(tex, false);
                }
                using (var tex = graphicsDevice.ResourceFactory.CreateRenderTarget(targetSize, formatPreferSize, false, MsaaSampleCount.One))
                {
                    emissive = RenderTargetWithReadView.FromRenderTarget(tex, false);
                }

                // The array order sets the render-target indices, so a pixel shader writes
                // diffuseRough to SV_Target0, normalOcc to 1, specRefl to 2 and emissive to 3.
                frameBuffer = FrameBufferView.FromDepthAndRenderViews(this.depthView, new Texture2dRenderView[]
                    { diffuseRough.RenderView, normalOcc.RenderView, specRefl.RenderView, emissive.RenderView });

                // BeginDepthPass uses this buffer to write depth with no colour outputs bound.
                depthOnlyFrameBuffer = new FrameBufferView(depthView);
            }

            // A read-only depth view allows depth testing while the same depth is being sampled as
            // a texture.
            readOnlyDepthView = depthStencil.AcquireReadonlyDepthView();

            // Read Table
            {
                var builder = new ResourceBindingTableBuilder();

                builder = builder.AddShaderResourcesEntry(readTextureStartSlot, 5, ResourceBindingStageFlags.Pixel | ResourceBindingStageFlags.Compute);

                this.gbufferReadTable = builder.Build();

                // The first argument selects the single entry added above and the second is the
                // offset within it, so slot 85 gets diffuseRough and slot 89 gets depth; the
                // stencil view is not in the table.
                gbufferReadTable.SetShaderResource(0, 0, diffuseRough.ReadView.View.NativePointer);
                gbufferReadTable.SetShaderResource(0, 1, normalOcc.ReadView.View.NativePointer);
                gbufferReadTable.SetShaderResource(0, 2, specRefl.ReadView.View.NativePointer);
                gbufferReadTable.SetShaderResource(0, 3, emissive.ReadView.View.NativePointer);
                gbufferReadTable.SetShaderResource(0, 4, depthReadView.View.NativePointer);
            }
        }

        /// <summary>
        /// Pushes the four-target frame buffer; every push must be matched by EndPass. A null
        /// clearColor or clearDepthValue skips that clear.
        /// </summary>
        public void BeginPass(Direct3D11GraphicsContext graphicsContext, Color4? clearColor, float? clearDepthValue)
        {
            // Bind GBuffer for write
            graphicsContext.PushFrameBuffer(frameBuffer);

            // Clear color if needed
            if (clearColor != null)
            {
                // The same colour is written to all four targets, including normals and emissive.
                var color = clearColor.Value;

                graphicsContext.ClearRenderTarget(diffuseRough.RenderView, ref color);
                graphicsContext.ClearRenderTarget(normalOcc.RenderView, ref color);
                graphicsContext.ClearRenderTarget(specRefl.RenderView, ref color);
                graphicsContext.ClearRenderTarget(emissive.RenderView, ref color);
            }

            // Clear depth
            if (clearDepthValue != null)
            {
                // The stencil is always reset to 0 together with depth.
                graphicsContext.ClearDepth(depthView, clearDepthValue.Value, 0);
            }
        }

        public void BeginDepthPass(Direct3D11GraphicsContext graphicsContext, float? clearDepthValue)
        {
            graphicsContext.PushFrameBuffer(depthOnlyFrameBuffer);

            // Clear depth
            if (clearDepthValue != null)
            {
                graphicsContext.ClearDepth(depthView, clearDepthValue.Value, 0);
            }
        }

        /// <summary>
        /// Pops whichever frame buffer the last BeginPass or BeginDepthPass pushed.
        /// </summary>
        public void EndPass(Direct3D11GraphicsContext graphicsContext)
        {
            graphicsContext.PopFrameBuffer();
        }

        /// <summary>
        /// Call this after EndPass, so the G-buffer textures are no longer bound as render targets
        /// while shaders read them at slots 85 to 89.
        /// </summary>
        public void AttachGBuffersForRead(Direct3D11GraphicsContext graphicsContext)
        {
            graphicsContext.ResourceBindings.AttachTable(ref this.gbufferReadTable);
        }

        public void DetachGBuffersForRead(Direct3D11GraphicsContext graphicsContext)
        {
            graphicsContext.ResourceBindings.DetachTable(ref this.gbufferReadTable);
        }

        public void Dispose()
        {
            // All views are released together with the depth-stencil resource and the colour
            // wrappers; the fields are passed by ref so SafeDispose can act on the stored
            // reference.
            SeldaVik.Core.Utilities.SafeDispose(ref depthView);
            SeldaVik.Core.Utilities.SafeDispose(ref depthReadView);
            SeldaVik.Core.Utilities.SafeDispose(ref this.depthStencil);
            SeldaVik.Core.Utilities.SafeDispose(ref this.readOnlyDepthView);
            SeldaVik.Core.Utilities.SafeDispose(ref this.stencilReadView);
            SeldaVik.Core.Utilities.SafeDispose(ref this.diffuseRough);
            SeldaVik.Core.Utilities.SafeDispose(ref this.normalOcc);
            SeldaVik.Core.Utilities.SafeDispose(ref this.specRefl);
            SeldaVik.Core.Utilities.SafeDispose(ref this.emissive);
            SeldaVik.Core.Utilities.SafeDispose(ref this.gbufferReadTable);
        }
    }
}
