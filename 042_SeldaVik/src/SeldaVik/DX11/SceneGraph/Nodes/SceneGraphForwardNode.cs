/*
 * Acts as a root renderer that draws its scene-graph subtree into an offscreen target and exposes
 * the result as patch outputs. SetSubPinFactory creates the Texture output, plus a Depth output
 * when Hide Other is off. Each Render locks a colour target and a depth buffer from the device
 * pool, applies the connected camera, runs Update, Render and AfterRender on the subtree, then
 * post-processes and publishes the textures. OnRender and OnAfterRender push and pop the target
 * and render state around the subtree, and the end-of-frame handler returns every locked resource
 * to the pool.
 */
using FeralTic.DX11;
using FeralTic.DX11.Geometry;
using FeralTic.DX11.Resources;
using SeldaVik.API;
using SeldaVik.API.DX11;
using SeldaVik.DX11.SceneGraph.Nodes;
using SharpDX;
using SharpDX.DXGI;
using SharpDX.Mathematics.Interop;
using System;
namespace SeldaVik.DX11.SceneGraph.Nodes
{
    [SceneGraphNode(Name = "RenderForward", Category="Renderers", SystemName="flt.dx11.sg.forward")]
    public class SceneGraphForwardNode : SceneGraphRenderObjectNode, IInletNode<SeldaVik.Runtime.Graph.IRootPatchPinFactory>, ISceneGraphRootNode
    {
        /// <summary>
        /// The post-processing chain; its LastTarget holds the final texture each frame and is
        /// pooled, so it must be unlocked like the raw target.
        /// </summary>
        PostProcessorSettings post = new PostProcessorSettings();
        INodeParameter<int> width;
        INodeParameter<int> height;
        INodeParameter<bool> enabledepth;
        INodeParameter<SharpDX.Color4> clearcolor;
        INodeParameter<bool> hideother;
        INodeParameter<bool> grayscale;

        /// <summary>
        /// Output pins made by the root factory; the Depth pin exists only while Hide Other is
        /// false.
        /// </summary>
        SeldaVik.Core.IDataSource<FeralTic.DX11.IDxTexture2D> rootpintextureout;
        SeldaVik.Core.IDataSource<FeralTic.DX11.IDxTexture2D> rootpindepthout;
        /// <summary>
        /// Locked from the pool in Render and released in Context_OnEndFrame, so these are null
        /// between frames.
        /// </summary>
        DX11RenderTarget2D rendertarget;
        DX11DepthStencil depthstencil;
        SceneGraphSettings rendersettings;
        /// <summary>
        /// Held while a camera object is connected as a child; without one, Render resets the
        /// settings camera.
        /// </summary>
        Interfaces.ICameraObject cam;

        RenderState state;
        SeldaVik.Runtime.Graph.IRootPatchPinFactory rootfactory;

        /// <summary>
        /// As a root node, this renderer runs without a parent render object.
        /// </summary>
        protected override bool NeedParent
        {
            get { return false; }
        }

        protected override bool AllowControllers
        {
            get { return true; }
        }

        protected override void Initialized()
        {
           
            Container.AddHandler<Interfaces.ICameraObject>(false);
            Container.Sink.SubObjectConnected += Sink_SubObjectConnected;
            Container.Sink.SubObjectDisconnected += Sink_SubObjectDisconnected;
            (Container as ISceneGraphNodeContainer).Context.OnEndFrame += Context_OnEndFrame;
            this.state = new RenderState();
            post.Initialize(this.Container);
            rendersettings = new SceneGraphSettings(this.Container.RenderDevice);
            rendersettings.RenderContext = this.RenderContext;
            // Both sizes are limited to 1 to 8192 and set the size of the pooled target and depth
            // buffer each frame.
            width = Container.CreateParameter<int>("Width", 1024).SetLimit(1, 8192);
            height = Container.CreateParameter<int>("Height", 768).SetLimit(1, 8192);
            clearcolor = Container.CreateParameter<Color4>("Clear Color", Color.Black);
            enabledepth = Container.CreateParameter<bool>("Enable Depth", false);
            grayscale = Container.CreateParameter<bool>("GrayScale", false);
            hideother = Container.CreateParameter<bool>("Hide Other", true);
            // Toggling Hide Other adds or removes the Depth pin right away.
            hideother.ValueChanged += hideother_ValueChanged;
        }

        void hideother_ValueChanged(object sender, EventArgs e)
        {
            SetOutputs();
        }

        void SetOutputs()
        {
            // Without a pin factory there is nothing to change yet; SetSubPinFactory calls this
            // again once one is assigned, which applies the current Hide Other value.
            if (rootfactory == null)
                return;

            if (hideother.Value)
            {
                if (rootpindepthout != null)
                {
                    rootfactory.DeletePin((SeldaVik.Runtime.Graph.IPinInstance)rootpindepthout);
                    rootpindepthout = null;
                }
            }
            else
            {
                if (rootpindepthout == null)
                {
                    rootpindepthout = rootfactory.CreateDataSource<FeralTic.DX11.IDxTexture2D>(new SeldaVik.Runtime.Graph.PropertyMetadata("Depth"));
                }
            }
        }

        void Context_OnEndFrame(object sender, EventArgs e)
        {
            // Returning the pooled resources at frame end lets the next Render lock them again;
            // the fields are nulled so nothing is unlocked twice.
            if (rendertarget != null)
            {
                RenderDevice.ResourcePool.Unlock(rendertarget);
                rendertarget = null;
            }

            if (depthstencil != null)
            {
                RenderDevice.ResourcePool.Unlock(depthstencil);
                depthstencil = null;
            }

            // The post-processed texture comes from the pool too, so it is unlocked here and
            // cleared from the processor.
            if (post.LastTarget != null)
            {
                RenderDevice.ResourcePool.Unlock(post.LastTarget);
                post.ResetLastTarget();
            }
        }

        void Sink_SubObjectDisconnected(object instance)
        {
            if (instance is Interfaces.ICameraObject)
            {
                this.cam = null;
            }
        }

        void Sink_SubObjectConnected(object instance)
        {
            if (instance is Interfaces.ICameraObject)
            {
                this.cam = instance as Interfaces.ICameraObject;
            }
        }


        /// <param name="pinfactory"></param>
        public void SetSubPinFactory(SeldaVik.Runtime.Graph.IRootPatchPinFactory pinfactory)
        {
            this.rootfactory = pinfactory;
            // The Texture pin is created in every case; Render writes to it, so this must run
            // before the first Render.
            this.rootpintextureout = pinfactory.CreateDataSource<FeralTic.DX11.IDxTexture2D>(new SeldaVik.Runtime.Graph.PropertyMetadata("Texture"));
            SetOutputs();
        }


        public void Render()
        {
            // Grayscale renders into a single 8-bit channel instead of RGBA.
            Format format = grayscale.Value ? Format.R8_UNorm : Format.R8G8B8A8_UNorm;

            rendertarget = RenderDevice.ResourcePool.LockRenderTarget(width.Value,height.Value, format).Element;
            depthstencil = RenderDevice.ResourcePool.LockDepth(width.Value, height.Value,new SampleDescription(1,0),eDepthFormat.D24).Element;

            // A connected camera's Camera is assigned to the settings; with no camera connected,
            // the settings camera is reset instead.
            if (this.cam != null)
            this.rendersettings.Camera = this.cam.Camera;
            else
            {
                this.rendersettings.Camera.Reset();
            }

            rendersettings.UpdateCBuffer();

            rendersettings.TargetWidth = width.Value;
            rendersettings.TargetHeight = height.Value;

            // Runs the three passes on the subtree in this order; OnRender pushes the target and
            // state that OnAfterRender pops.
            Update(this, this.rendersettings);
            Render(this, this.rendersettings);
            AfterRender(this, this.rendersettings);

            // Post-processing reads the rendered colour and depth, and its LastTarget, not the raw
            // target, becomes the Texture output.
            post.Prepare(this.rendersettings, this.rendertarget, this.depthstencil, null);
            post.Apply();

            if (rootpindepthout != null)
            {
                // The Depth output gets the raw depth buffer, without post-processing.
                rootpindepthout.Value = depthstencil;
            }

            rootpintextureout.Value = post.LastTarget;
        }

        protected override void OnAfterRender(Interfaces.IRenderObject parent, SceneGraphSettings settings)
        {
            // These pops mirror the two pushes in OnRender and must stay balanced with them.
            RenderContext.RenderTargetStack.Pop();
            RenderContext.RenderStateStack.Pop();
        }

        protected override void OnRender(Interfaces.IRenderObject parent, SceneGraphSettings settings)
        {
            if (enabledepth.Value)
            {
                // With depth enabled, the depth buffer is bound together with the colour target
                // and cleared to depth 1 and stencil 0 each frame.
                RenderContext.RenderTargetStack.Push(depthstencil, false, rendertarget);
                depthstencil.Clear(RenderContext, true, true, 1, 0);
            }
            else
            {
                RenderContext.RenderTargetStack.Push(rendertarget);
            }
            
            // The colour target is cleared to Clear Color every frame, whether or not depth is
            // used.
            rendertarget.Clear(RenderContext, clearcolor.Value);
            
            
            // Marks the pass as forward rendering for children that read the hint.
            settings.RenderHint = SceneGraph.eRenderHint.Forward;
            RenderContext.RenderStateStack.Push(state);
        }

        protected override void OnUpdate(Interfaces.IRenderObject parent, SceneGraphSettings settings)
        {
        }

        public override void Dispose()
        {
            base.Dispose();
            // The Texture pin is always removed; the Depth pin is removed only if it currently
            // exists.
            rootfactory.DeletePin((SeldaVik.Runtime.Graph.IPinInstance)this.rootpintextureout);
            if (rootpindepthout != null)
            {
                rootfactory.DeletePin((SeldaVik.Runtime.Graph.IPinInstance)this.rootpindepthout);
            }
        }
    }
}
