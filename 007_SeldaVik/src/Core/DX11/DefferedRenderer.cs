/*
 * Draws a scene into a pooled G-buffer and then hands it to the post-processor. The G-buffer is
 * two 16-bit float colour targets plus a 24-bit depth buffer. The calls run in order:
 * PrepareGBUffers locks the buffers for a size, AttachCamera sets the main camera, Render fills
 * and post-processes them, and ReleaseGBuffers returns them to the pool. The scene settings object
 * is exposed through SceneSettings and is updated with the context, target size and render hint
 * before each draw callback.
 */
using FeralTic.DX11;
using FeralTic.DX11.Resources;
using SeldaVik.DX11.SceneGraph;
using SharpDX;
using SharpDX.Direct3D11;
using SharpDX.DXGI;
using System;

namespace SeldaVik.Core.DX11
{
    public class DefferedRenderer :IDisposable
    {
        private DX11RenderTarget2D albedotexture;
        private DX11RenderTarget2D normalstexture;
        private DX11DepthStencil depthstencil;

        private readonly RenderDevice device;
        private readonly PostProcessorSettings postProcessor;

        private SceneGraphSettings rendersettings;

        private RenderState state;

        public DefferedRenderer(RenderDevice device, RenderContext context, PostProcessorSettings postProcessor)
        {
            this.device = device;
            this.postProcessor = postProcessor;
            this.rendersettings = new SceneGraphSettings(device);
            this.rendersettings.RenderContext = context;
            this.state = new RenderState();
        }

        public DX11RenderTarget2D Albedo { get { return this.albedotexture; } }
        public DX11RenderTarget2D NormalsTexture { get { return this.normalstexture; } }
        public SceneGraphSettings SceneSettings { get { return this.rendersettings; } }
        public PostProcessorSettings PostProcessor { get { return this.postProcessor; } }

        public void PrepareGBUffers(Size2 size, Color4 clearColor, bool useStencil)
        {
            // Each call locks a fresh set from the pool, so pair it with ReleaseGBuffers before
            // the next call. The target size stored in the settings is read back from the albedo
            // target.
            albedotexture = device.ResourcePool.LockRenderTarget(size.Width, size.Height, Format.R16G16B16A16_Float).Element;
            normalstexture = device.ResourcePool.LockRenderTarget(size.Width, size.Height, Format.R16G16B16A16_Float).Element;
            depthstencil = device.ResourcePool.LockDepth(size.Width, size.Height, new SampleDescription(1, 0), eDepthFormat.D24).Element;
            rendersettings.TargetWidth = albedotexture.Width;
            rendersettings.TargetHeight = albedotexture.Height;

            // Only a true flag changes the depth-stencil state, to a less-than test that
            // increments the stencil. A false flag leaves the state as it already is.
            if (useStencil)
            {
                state.DepthStencil = this.device.DepthStencilStates.LessStencilIncrement;
            }

        }
        
        public void AttachCamera(SeldaVik.DX11.CameraSettings camera)
        {
            this.rendersettings.SetMainCamera(camera);
        }

        public void Render(RenderContext context, Color4 clearColor, bool useStencil, Action renderAction)
        {
            // Both colour targets are bound together as multiple render targets sharing one depth
            // buffer. Render needs PrepareGBUffers to have run first, or these fields are null.
            context.RenderTargetStack.Push(depthstencil, false,albedotexture, normalstexture);

            this.depthstencil.Clear(context);
            albedotexture.Clear(context, clearColor);
            // Normals start at zero, so texels that nothing draws into keep a zero normal.
            normalstexture.Clear(context, new Color4(0.0f));

            context.RenderStateStack.Push(state);

            rendersettings.RenderContext = context;
            this.rendersettings.HasStencil = useStencil;
            this.rendersettings.RenderHint = eRenderHint.MRT;
            this.rendersettings.ResetWorldMatrix();

            renderAction.Invoke();

            // Both stacks are popped before post-processing, so it runs against the targets and
            // state that were active before Render was called.
            context.RenderTargetStack.Pop();
            context.RenderStateStack.Pop();

            this.postProcessor.Prepare(rendersettings, albedotexture, depthstencil, normalstexture);
            this.postProcessor.Apply();
        }


        public void ReleaseGBuffers()
        {
            // Each buffer is unlocked and then set to null, so calling this twice, or before
            // preparing, does nothing extra.
            if (albedotexture != null)
            {
                device.ResourcePool.Unlock(albedotexture);
                albedotexture = null;
            }
            if (normalstexture != null)
            {
                device.ResourcePool.Unlock(normalstexture);
                normalstexture = null;
            }
            if (depthstencil != null)
            {
                device.ResourcePool.Unlock(depthstencil);
                depthstencil = null;
            }
        }

        public void Dispose()
        {

        }
    }
}
