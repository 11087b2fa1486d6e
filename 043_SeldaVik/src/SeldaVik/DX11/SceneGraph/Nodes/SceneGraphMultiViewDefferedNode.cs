/*
 * Renders the scene graph twice per Render call, once for each of two cameras from a connected
 * IMultiViewCameraObject, and publishes each post-processed image on its own output pin. Each pass
 * fills an albedo target, a normals target and a depth stencil, all locked from the device
 * resource pool at the same size, and then runs the post processor over them. The G-buffers are
 * unlocked at the end of Render. The two post results stay referenced in rendertarget1 and
 * rendertarget2 until the end-of-frame handler unlocks them. Without a camera child both passes
 * render with a null main camera.
 */
using FeralTic.DX11;
using FeralTic.DX11.Resources;
using SeldaVik.API;
using SeldaVik.API.DX11;
using SeldaVik.Core;
using SeldaVik.Core.DX11;
using SeldaVik.Core.DX11.Renderer;
using SeldaVik.Core.Graphics;
using SeldaVik.DX11.Interfaces;
using SeldaVik.DX11.SceneGraph;
using SeldaVik.Graphics.Direct3D11;
using SeldaVik.Runtime.Graph;
using SharpDX;
using SharpDX.DXGI;
using System;
using RenderState = FeralTic.DX11.RenderState;

namespace SeldaVik.DX11.SceneGraph.Nodes
{
    [SceneGraphNode(
         Name = "Renderer", Category = "Deferred ", SubCategory = "DualView", SystemName = SceneGraphMultiViewDefferedNode.SID)]
    public class SceneGraphMultiViewDefferedNode : SceneGraphRenderObjectNode, IInletNode<IRootPatchPinFactory>, ISceneGraphRootNode
    {
        public const string SID = "flt.dx11.sg.multiviewdeffered";

        private PostProcessorSettings post = new PostProcessorSettings();

        DX11RenderTarget2D albedotexture;
        DX11RenderTarget2D normalstexture;
        DX11DepthStencil depthstencil;

        INodeParameter<int> renderwidth;
        INodeParameter<int> renderheight;
        INodeParameter<Color4> clearcolor;
        INodeParameter<bool> usestencil;

        IDataSource<IDxTexture2D> textureout1;
        IDataSource<IDxTexture2D> textureout2;

        DX11RenderTarget2D rendertarget1;
        DX11RenderTarget2D rendertarget2;

        /// <summary>
        /// This node's own scene settings, reused for both passes. Its sub-render callback leads
        /// back into this node's Render.
        /// </summary>
        SceneGraphSettings rendersettings;

        RenderSizeListener renderSize;

        /// <summary>
        /// One RenderState object shared by both passes; only its depth stencil mode and reference
        /// are set.
        /// </summary>
        RenderState state;


        IMultiViewCameraObject cam;

        IChildProcessor child;

        IRootPatchPinFactory rootfactory;

        protected override bool NeedParent => false;

        protected override void Initialized()
        {
            child = Container.SceneManager.ChildProcessor;
            Container.AddHandler<IMultiViewCameraObject>(false);
            renderSize = new RenderSizeListener(this.Container);
            Container.Sink.SubObjectConnected += Sink_SubObjectConnected;
            Container.Sink.SubObjectDisconnected += Sink_SubObjectDisconnected;
            Container.Context.OnEndFrame += Context_OnEndFrame;
            state = new RenderState();
            post.Initialize(Container);

            rendersettings = new SceneGraphSettings(this.Container.RenderDevice);
            rendersettings.RenderContext = this.RenderContext;

            renderwidth = Container.CreateParameter("Width", 1024).SetLimit(1, 8192);
            renderwidth.ValueChanged += SizeChanged;
            renderheight = Container.CreateParameter("Height", 768).SetLimit(1, 8192);
            renderheight.ValueChanged += SizeChanged;
            usestencil = Container.CreateParameter("Use Stencil", false);
            clearcolor = Container.CreateParameter("Clear Color", Color4.Black);
            rendersettings.OnSubRender += rendersettings_OnSubRender;
        }

        /// <summary>
        /// Unlocks every pooled resource still held at frame end and nulls its field, so each is
        /// released once. After a normal Render only rendertarget1 and rendertarget2 remain,
        /// because Render has already unlocked the G-buffers.
        /// </summary>
        private void Context_OnEndFrame(object sender, EventArgs e)
        {
            if (albedotexture != null)
            {
                this.RenderDevice.ResourcePool.Unlock(albedotexture);
                albedotexture = null;
            }
            if (normalstexture != null)
            {
                this.RenderDevice.ResourcePool.Unlock(normalstexture);
                normalstexture = null;
            }

            if (depthstencil != null)
            {
                this.RenderDevice.ResourcePool.Unlock(depthstencil);
                depthstencil = null;
            }

            if (rendertarget1 != null)
            {
                this.RenderDevice.ResourcePool.Unlock(rendertarget1);
                rendertarget1 = null;
            }

            if (rendertarget2 != null)
            {
                this.RenderDevice.ResourcePool.Unlock(rendertarget2);
                rendertarget2 = null;
            }
        }

        private void rendersettings_OnSubRender(object sender, EventArgs e)
        {
            this.Render(this, rendersettings);
        }

        private void Sink_SubObjectDisconnected(object instance)
        {
            if (instance is IMultiViewCameraObject)
            {
                cam = null;
            }
        }

        private void Sink_SubObjectConnected(object instance)
        {
            if (instance is IMultiViewCameraObject)
            {
                cam = instance as IMultiViewCameraObject;
            }
        }

        private void SizeChanged(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// Creates the two output pins: the first pass writes Output 1 and the second pass writes
        /// Output 2.
        /// </summary>
        public void SetSubPinFactory(IRootPatchPinFactory pinfactory)
        {
            this.rootfactory = pinfactory;
            this.textureout1 = pinfactory.CreateDataSource<IDxTexture2D>(new PropertyMetadata("Output 1", 0));
            this.textureout2 = pinfactory.CreateDataSource<IDxTexture2D>(new PropertyMetadata("Output 2", 0));
        }

        public void Render()
        {
            // The Width and Height parameters form the base size, which renderSize resolves with
            // index 0 into the size used for all three locked resources.
            var baseSize = new Size2(renderwidth.Value, renderheight.Value);
            var size = renderSize.GetRenderSize(0, baseSize
                );

            // Both G-buffer targets use a 16-bit float per channel format; depth uses D24 without
            // multisampling.
            albedotexture = RenderDevice.ResourcePool.LockRenderTarget(size.Width, size.Height,
            Format.R16G16B16A16_Float, false, 1).Element;

            normalstexture = RenderDevice.ResourcePool.LockRenderTarget(size.Width, size.Height,
              Format.R16G16B16A16_Float, false, 1).Element;

            depthstencil = RenderDevice.ResourcePool.LockDepth(size.Width, size.Height,
               new SampleDescription(1, 0), eDepthFormat.D24).Element;

            // The target size given to the scene is read back from the locked albedo texture.
            rendersettings.TargetWidth = albedotexture.Width;
            rendersettings.TargetHeight = albedotexture.Height;

            //ObjectBuffer
            this.Update(this, rendersettings);

            // The scene update has just run once for both passes; camera index 0 drives this first
            // pass.
            if (cam != null)
            {
                rendersettings.SetMainCamera(cam.GetCamera(0));
            }
            else
            {

                rendersettings.SetMainCamera(null);
            }

            //Render
            RenderContext.RenderTargetStack.Push(depthstencil, false, albedotexture, normalstexture);
            // Each pass clears depth to 1, stencil to 0, albedo to the clear color and normals to
            // zero, so the second pass starts from empty G-buffers.
            depthstencil.Clear(RenderContext, true, true, 1.0f, 0);
            albedotexture.Clear(RenderContext, new Color4(this.clearcolor.Value.ToVector4()));
            normalstexture.Clear(RenderContext, new Color4(0, 0, 0, 0));

            // With Use Stencil on, drawing increments the stencil with reference 1. The state push
            // is popped only after the render target pop.
            if (this.usestencil.Value)
            {
                this.state.DepthStencil = RenderDevice.RenderStates.DepthStencil.StencilIncrement;
                this.state.DepthStencilReference = 1;
                this.RenderContext.RenderStateStack.Push(this.state);
            }

            rendersettings.HasStencil = usestencil.Value;
            rendersettings.RenderHint = eRenderHint.MRT;
            this.Render(this, rendersettings);
            this.RenderContext.RenderTargetStack.Pop();
            if (this.usestencil.Value)
            {
                this.RenderContext.RenderStateStack.Pop();
            }

            // Prepare takes this pass's G-buffers, and after Apply the LastTarget property holds
            // the post-processed result.
            post.Prepare(this.rendersettings, this.albedotexture, this.depthstencil, this.normalstexture);
            post.Apply();

            textureout1.Value = post.LastTarget;
            // Kept so Context_OnEndFrame can unlock it. ResetLastTarget then clears the post
            // processor's reference, so the second pass's result is tracked on its own.
            rendertarget1 = post.LastTarget;

            post.ResetLastTarget();




            // The second pass repeats the first with camera index 1 and the same G-buffers. The
            // stencil reference of 1 set in the first pass stays on the shared state object.
            if (cam != null)
            {
                rendersettings.SetMainCamera(cam.GetCamera(1));
            }
            else
            {

                rendersettings.SetMainCamera(null);
            }
            //Render
            RenderContext.RenderTargetStack.Push(depthstencil, false, albedotexture, normalstexture);
            depthstencil.Clear(RenderContext, true, true, 1.0f, 0);

            albedotexture.Clear(RenderContext, new Color4(this.clearcolor.Value.ToVector4()));
            normalstexture.Clear(RenderContext, new Color4(0, 0, 0, 0));

            if (usestencil.Value)
            {
                this.state.DepthStencil = RenderDevice.RenderStates.DepthStencil.StencilIncrement;
                this.RenderContext.RenderStateStack.Push(this.state);
            }

            rendersettings.HasStencil = usestencil.Value;
            rendersettings.RenderHint = eRenderHint.MRT;
            this.Render(this, rendersettings);
            this.RenderContext.RenderTargetStack.Pop();

            if (usestencil.Value)
            {
                this.RenderContext.RenderStateStack.Pop();
            }

            post.Prepare(this.rendersettings, this.albedotexture, this.depthstencil, this.normalstexture);
            post.Apply();

            this.textureout2.Value = post.LastTarget;
            rendertarget2 = post.LastTarget;

            // The G-buffers are unlocked here and their fields nulled, so the end-of-frame handler
            // skips them, while rendertarget2 keeps the second post result.
            if (albedotexture != null)
            {
                RenderDevice.ResourcePool.Unlock(albedotexture);
                albedotexture = null;
            }

            if (depthstencil != null)
            {
                RenderDevice.ResourcePool.Unlock(depthstencil);
                depthstencil = null;
            }
            if (normalstexture != null)
            {
                RenderDevice.ResourcePool.Unlock(normalstexture);
                normalstexture = null;
            }

            // Clears the post processor's reference to the second result, which rendertarget2
            // still holds.
            this.post.ResetLastTarget();
        }


        protected override void OnRender(IRenderObject parent, SceneGraphSettings settings)
        {

        }

        protected override void OnUpdate(IRenderObject parent, SceneGraphSettings settings)
        {

        }

        public override void Dispose()
        {
            base.Dispose();
        }
    }
}
