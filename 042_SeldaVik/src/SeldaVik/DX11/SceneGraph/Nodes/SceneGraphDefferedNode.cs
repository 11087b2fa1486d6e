/*
 * Renders a scene-graph subtree into a multiple-render-target set of two 16-bit float RGBA targets
 * and a 32-bit float depth buffer. It then runs a post-processing chain over them and puts one
 * selected texture on an "Output" pin, plus Albedo, Normals and Depth pins while "Hide Other" is
 * off. The buffers are locked from the device resource pool at the start of Render and unlocked in
 * the context's end-of-frame handler, so they are valid only within the frame that produced them.
 * A camera object connected below the node supplies the camera, and each OnSubRender raised by the
 * settings renders the subtree again. The file also holds a warp-mesh root node that renders its
 * children forward into calibration targets, which it pushes in its render hook and pops in its
 * after-render hook.
 */
using SeldaVik.Runtime.Graph;
using System;
using FeralTic.DX11;
using FeralTic.DX11.Resources;
using SeldaVik.API;
using SeldaVik.API.DX11;
using SeldaVik.Core;
using SeldaVik.Core.DX11;
using SeldaVik.Core.DX11.Renderer;
using SeldaVik.Core.DX11.Rendering;
using SeldaVik.DX11.Interfaces;
using SeldaVik.DX11.SceneGraph;
using SeldaVik.Graph.Interface;
using SeldaVik.Graph.Model;
using SharpDX;
using SharpDX.Direct3D11;
using SharpDX.DXGI;

namespace SeldaVik.DX11.SceneGraph.Nodes
{
    [SceneGraphNodeAttribute(Name = "Deffered", Category = "Renderers", SystemName = "flt.dx11.sg.deffered")]
    public class SceneGraphDefferedNode : SceneGraphRenderObjectNode,IInletNode<IRootPatchPinFactory>,ISceneGraphRootNode
    {
        /// <summary>
        /// Values of the "Output Mode" enum parameter; Render maps each one to the texture placed
        /// on the Output pin.
        /// </summary>
        private enum eDefferedTextureOutput
        {
            Result,
            Albedo,
            Normals,
            Depth
        }

        /// <summary>
        /// Post-processing chain, initialised with the container; the end-of-frame handler returns
        /// its LastTarget to the pool.
        /// </summary>
        private PostProcessorSettings post = new PostProcessorSettings();

        private INodeParameter<Int32> width, height;
        private INodeParameter<bool> profile;
        private INodeParameter<Color4> clearcolor;
        private INodeParameter<bool> usestencil;
        private IEnumParameter outputmode;
        private INodeParameter<bool> hideother;

        /// <summary>
        /// Main output pin, created in SetSubPinFactory.
        /// </summary>
        private SeldaVik.Core.IDataSource<IDxTexture2D> rootpintextureout;

        /// <summary>
        /// These three pins exist only while "Hide Other" is false and are created and deleted
        /// together, so a null albedo pin means all three are absent.
        /// </summary>
        private SeldaVik.Core.IDataSource<IDxTexture2D> rootpinalbedoout;
        private SeldaVik.Core.IDataSource<IDxTexture2D> rootpinnormalsout;

        private SeldaVik.Core.IDataSource<IDxTexture2D> rootpindepthout;

        private DX11RenderTarget2D rendertarget;

        /// <summary>
        /// Pool resources locked in Render for the current frame, then unlocked and set to null in
        /// Context_OnEndFrame.
        /// </summary>
        private DX11RenderTarget2D albedotexture;
        private DX11RenderTarget2D normalstexture;
        private DX11DepthStencil depthstencil;

        /// <summary>
        /// One settings object is shared by the main pass and by every sub-render.
        /// </summary>
        private SceneGraphSettings rendersettings;

        /// <summary>
        /// Its depth-stencil becomes less-than with stencil increment while "Use Stencil" is on.
        /// </summary>
        private RenderState state;

        /// <summary>
        /// Camera object from a connected child, or null when none is connected.
        /// </summary>
        private ICameraObject cam;

        private IChildProcessor child;


        private readonly IUIProfiler profiler;

        /// <summary>
        /// Separate GPU timers for the scene and post passes, reported as "Render" and "PostProc"
        /// while Profile is on.
        /// </summary>
        private DxProfiler renderProfile;
        private DxProfiler postProfile;

        private IRootPatchPinFactory rootfactory;
        protected override bool NeedParent
        {
            get { return false; }
        }

        /// <summary>
        /// The profiler given here receives both timer reports.
        /// </summary>
        public SceneGraphDefferedNode(IUIProfiler profiler)
        {
            this.profiler = profiler;
        }

        protected override bool AllowControllers
        {
            get { return true; }
        }

        /// <summary>
        /// Creates the parameters, hooks child connect and disconnect events and frame events, and
        /// builds the settings and post chain. Width and Height are limited to 1..8192 with
        /// defaults of 1024x768. The settings object must exist before its RenderContext and
        /// OnSubRender handler are assigned.
        /// </summary>
        protected override void Initialized()
        {
            profile = Container.CreateParameter("Profile", false);

            child = Container.SceneManager.ChildProcessor;

            Container.AddHandler<ICameraObject>();
            Container.Sink.SubObjectConnected += Sink_SubObjectConnected;
            Container.Sink.SubObjectDisconnected += Sink_SubObjectDisconnected;

            Container.Context.OnBeginFrame += Context_OnBeginFrame;
            Container.Context.OnEndFrame += Context_OnEndFrame;
            state = new RenderState();
            post.Initialize(Container);
            rendersettings = new SceneGraphSettings(Container.RenderDevice);
            rendersettings.RenderContext = RenderContext;
            width = Container.CreateParameter("Width", 1024).SetLimit(1, 8192);
            width.ValueChanged += SizeChanged;
            height = Container.CreateParameter("Height", 768).SetLimit(1, 8192);
            height.ValueChanged += SizeChanged;
            usestencil = Container.CreateParameter("Use Stencil", false);
            outputmode = Container.CreateEnumParameter("Output Mode");
            outputmode.SetEnum(new StaticEnum<eDefferedTextureOutput>());
            clearcolor = Container.CreateParameter("Clear Color", Color4.Black);
            // Defaults to true, so only the Output pin exists until the user turns it off.
            hideother = Container.CreateParameter("Hide Other", true);
            hideother.ValueChanged += hideother_ValueChanged;
            rendersettings.OnSubRender += rendersettings_OnSubRender;
            renderProfile = new DxProfiler(RenderDevice);
            postProfile = new DxProfiler(RenderDevice);
        }
        void hideother_ValueChanged(object sender, EventArgs e)
        {
            SetOutputs();
        }
        /// <summary>
        /// Returns early while no factory is set; SetSubPinFactory calls it again once one exists.
        /// Testing the albedo pin makes repeat calls harmless, because a second true deletes
        /// nothing and a second false creates no duplicates.
        /// </summary>
        private void SetOutputs()
        {
            if (rootfactory == null)
                return;
            if (hideother.Value == true)
            {
                if (rootpinalbedoout != null)
                {
                    rootfactory.DeletePin((IPinInstance)rootpinalbedoout);
                    rootfactory.DeletePin((IPinInstance)rootpinnormalsout);
                    rootfactory.DeletePin((IPinInstance)rootpindepthout);
                    rootpinalbedoout = null;
                    rootpinnormalsout = null;
                    rootpindepthout = null;
                }
            }
            else
            {
                if (rootpinalbedoout == null)
                {
                    rootpinalbedoout = rootfactory.CreateDataSource<IDxTexture2D>(new PropertyMetadata("Albedo"));
                    rootpinnormalsout = rootfactory.CreateDataSource<IDxTexture2D>(new PropertyMetadata("Normals"));
                    rootpindepthout = rootfactory.CreateDataSource<IDxTexture2D>(new PropertyMetadata("Depth"));
                }
            }
        }
        /// <summary>
        /// Returns each resource locked during the frame to the pool and clears the field, so the
        /// next Render locks fresh ones; post.LastTarget is reset after its target is unlocked.
        /// </summary>
        void Context_OnEndFrame(object sender, EventArgs e)
        {
            if (albedotexture != null)
            {              
                base.RenderDevice.ResourcePool.Unlock(albedotexture);
                albedotexture = null;
            }
            if (normalstexture != null)
            {
                base.RenderDevice.ResourcePool.Unlock(normalstexture);
                normalstexture = null;
            }
            if (depthstencil != null)
            {
                base.RenderDevice.ResourcePool.Unlock(depthstencil);
                depthstencil = null;
            }
            if (post.LastTarget != null)
            {
                base.RenderDevice.ResourcePool.Unlock(post.LastTarget);
                post.ResetLastTarget();
            }
        }

        void Context_OnBeginFrame(object sender, EventArgs e)
        {

        }
        /// <summary>
        /// Renders the whole subtree again with the shared settings each time the settings raise
        /// OnSubRender.
        /// </summary>
        void rendersettings_OnSubRender(object sender, EventArgs e)
        {
            base.Render(this, rendersettings);
            base.AfterRender(this, rendersettings);
        }
        /// <summary>
        /// Any ICameraObject that disconnects clears cam, whichever camera it was.
        /// </summary>
        void Sink_SubObjectDisconnected(object instance)
        {
            if (instance is ICameraObject)
            {
                cam = null;
            }
        }

        /// <summary>
        /// The most recently connected camera object replaces any earlier one.
        /// </summary>
        void Sink_SubObjectConnected(object instance)
        {
            if (instance is ICameraObject)
            {
                cam = instance as ICameraObject;
            }
        }
        private void SizeChanged(object sender, EventArgs e)
        {
        }


        /// <summary>
        /// Creates the Output pin on each call, then lets SetOutputs add the extra pins when Hide
        /// Other is off.
        /// </summary>
        public void SetSubPinFactory(IRootPatchPinFactory pinfactory)
        {
            rootfactory = pinfactory;
            rootpintextureout = pinfactory.CreateDataSource<IDxTexture2D>(new PropertyMetadata("Output"));
            SetOutputs();
        }

        /// <summary>
        /// Runs one frame: lock buffers at the current size, choose the camera, update, render into
        /// the MRT set, post-process, then publish textures.
        /// </summary>
        public void Render()
        {
            // Both colour targets use R16G16B16A16_Float at Width x Height, for example 1024x768
            // by default.
            albedotexture = base.RenderDevice.ResourcePool.LockRenderTarget(width.Value, height.Value,
                                                                            SharpDX.DXGI.Format.R16G16B16A16_Float, false).
                Element;
            normalstexture = base.RenderDevice.ResourcePool.LockRenderTarget(width.Value, height.Value,
                                                                            SharpDX.DXGI.Format.R16G16B16A16_Float, false).
                Element;
            // Single-sample depth at the same size, matching the non-multisampled colour targets
            // bound with it.
            depthstencil = base.RenderDevice.ResourcePool.LockDepth(width.Value, height.Value, new SampleDescription(1,0), eDepthFormat.D32_Float).Element;

            if (cam != null)
            {
                // The camera is copied inside the action given to the child processor for the
                // camera object; with no camera, the settings camera is reset instead.
                child.ProcessChild<ICameraObject>(cam, () => rendersettings.Camera = cam.Camera, false);
            }
            else
            {
                rendersettings.Camera.Reset();
            }

            // Update runs before any targets are bound, so children update with the chosen camera.
            Update(this, rendersettings);

            // Binds depth and both colour targets as one MRT set; the Pop after rendering restores
            // the previous targets.
            base.RenderContext.RenderTargetStack.Push(depthstencil, false, albedotexture, normalstexture);
            // Depth is cleared to 1 and stencil to 0, albedo to Clear Color and normals to
            // transparent.
            depthstencil.Clear(base.RenderContext, true, true, 1, 0);
            albedotexture.Clear(base.RenderContext, clearcolor.Value);
            normalstexture.Clear(base.RenderContext, Color.Transparent);
            // This push is matched by the pop after the targets are popped.
            if (usestencil.Value == true)
            {
                state.DepthStencil = base.RenderDevice.DepthStencilStates.LessStencilIncrement;
                base.RenderContext.RenderStateStack.Push(state);
            }

            // Children see whether a stencil is in use and that they draw into multiple render
            // targets.
            rendersettings.HasStencil = usestencil.Value;
            rendersettings.RenderHint = eRenderHint.MRT;
            // Profiling wraps only Render and AfterRender, not the target clears.
            if (profile.Value == true)
            {
                renderProfile.Begin(RenderContext);
            }
            base.Render(this, rendersettings);
            base.AfterRender(this, rendersettings);
            if (profile.Value == true)
            {
                renderProfile.End(RenderContext);
                renderProfile.Report(base.RenderContext, "Render", profiler);
            }
            base.RenderContext.RenderTargetStack.Pop();

            if (usestencil.Value == true)
            {
                base.RenderContext.RenderStateStack.Pop();
            }
            rendertarget = albedotexture;
            if (profile.Value == true)
            {
                postProfile.Begin(RenderContext);
            }
            // Post-processing runs after the G-buffer is unbound and reads albedo, depth and
            // normals as inputs.
            post.Prepare(rendersettings, albedotexture, depthstencil, normalstexture);
            post.Apply();
            if (profile.Value == true)
            {
                postProfile.End(RenderContext);
                postProfile.Report(base.RenderContext, "PostProc", profiler);
            }

            // For example, Output Mode Normals puts normalstexture on the Output pin, while Result
            // puts post.LastTarget there.
            switch ((eDefferedTextureOutput)outputmode.Value)
            {
                case eDefferedTextureOutput.Result:
                    rootpintextureout.Value = post.LastTarget;
                    break;
                case eDefferedTextureOutput.Albedo:
                    rootpintextureout.Value = albedotexture;
                    break;
                case eDefferedTextureOutput.Normals:
                    rootpintextureout.Value = normalstexture;
                    break;
                case eDefferedTextureOutput.Depth:
                    rootpintextureout.Value = depthstencil;
                    break;
            }

            // The three extra pins are always non-null together, so checking the albedo pin is
            // enough.
            if (rootpinalbedoout != null)
            {
                rootpindepthout.Value = depthstencil;
                rootpinalbedoout.Value = albedotexture;
                rootpinnormalsout.Value = normalstexture;
            }

        }
        /// <summary>
        /// These hooks are empty; the drawing comes from Render calling base.Render and
        /// base.AfterRender.
        /// </summary>
        protected override void OnAfterRender(IRenderObject parent, SceneGraphSettings settings)
        {

        }

        protected override void OnRender(IRenderObject parent, SceneGraphSettings settings)
        {

        }

        protected override void OnUpdate(IRenderObject parent, SceneGraphSettings settings)
        {

        }

        /// <summary>
        /// Deletes the main pin and, when they exist, the three extra pins.
        /// </summary>
        public override void Dispose()
        {
            base.Dispose();
            rootfactory.DeletePin((IPinInstance)rootpintextureout);
            if (rootpinalbedoout != null)
            {
                rootfactory.DeletePin((IPinInstance)rootpindepthout);
                rootfactory.DeletePin((IPinInstance)rootpinalbedoout);
                rootfactory.DeletePin((IPinInstance)rootpinnormalsout);
            }
        }
    }
	
	/// <summary>
	/// Root node that renders its children forward into calibration render targets of Width x
	/// Height and puts the result on a "Texture" pin. It also binds itself as an ICameraObject
	/// whose Camera is always a fresh default CameraSettings.
	/// </summary>
	[SceneGraphNodeAttribute(Name = "WarpMesh", Category = "Renderers", SystemName = "flt.dx11.sg.meshwarping")]
	public class SceneGraphWarpMeshNode : SceneGraphRenderObjectNode,IInletNode<IRootPatchPinFactory>,ISceneGraphRootNode,ICameraObject
	{
        private INodeParameter<Int32> width, height;
		
        private SeldaVik.Core.IDataSource<IDxTexture2D> rootpintextureout;


		/// <summary>
		/// Locked at the current size in each Render and unlocked in the end-of-frame handler.
		/// </summary>
		private CalibrationRenderTargets targets;
        private SceneGraphSettings rendersettings;

        /// <summary>
        /// Camera object from a connected child; Render copies its camera when it is present.
        /// </summary>
        private ICameraObject editorcamera;
		private RenderState state;
        private IRootPatchPinFactory rootfactory;

        protected override bool NeedParent
        {
            get { return false; }
        }
		
		/// <summary>
		/// Returns a new default instance on every access.
		/// </summary>
		public CameraSettings Camera
		{
			get { return new CameraSettings();}
		}

        protected override bool AllowControllers
        {
            get { return false; }
        }

        protected override void Initialized()
        {
			Container.BindInterface<ICameraObject>(this);
			targets = new CalibrationRenderTargets(Container.RenderDevice);
		
            Container.AddHandler<ICameraObject>();
            Container.Sink.SubObjectConnected += Sink_SubObjectConnected;
            Container.Sink.SubObjectDisconnected += Sink_SubObjectDisconnected;

            Container.Context.OnEndFrame += Context_OnEndFrame;

            rendersettings = new SceneGraphSettings(Container.RenderDevice);
            rendersettings.RenderContext = RenderContext;
            width = Container.CreateParameter("Width", 1024).SetLimit(1, 8192);
            height = Container.CreateParameter("Height", 768).SetLimit(1, 8192);

			state = new RenderState();
        }

		/// <summary>
		/// Releases the targets locked in Render.
		/// </summary>
		void Context_OnEndFrame(object sender, EventArgs e)
        {
			targets.Unlock();
        }

        void Sink_SubObjectDisconnected(object instance)
        {
            if (instance is ICameraObject)
            {
                editorcamera = null;
            }
        }

        void Sink_SubObjectConnected(object instance)
        {
            if (instance is ICameraObject)
            {
                editorcamera = instance as ICameraObject;
            }
        }

        public void SetSubPinFactory(IRootPatchPinFactory pinfactory)
        {
            rootfactory = pinfactory;
            rootpintextureout = pinfactory.CreateDataSource<IDxTexture2D>(new PropertyMetadata("Texture"));
        }

        /// <summary>
        /// Locks the targets, chooses the camera, refreshes the constant buffer and target size,
        /// then runs update, render and after-render before publishing targets.RenderTarget.
        /// </summary>
        public void Render()
        {
			targets.Lock(width.Value,height.Value);
			if (editorcamera != null)
                {
                    rendersettings.Camera = editorcamera.Camera;
                }
                else
                {
                    rendersettings.Camera.Reset();
                }
			
			rendersettings.UpdateCBuffer();
			rendersettings.TargetWidth = width.Value;
			rendersettings.TargetHeight = height.Value;
            Update(this, rendersettings);

            base.Render(this, rendersettings);
            base.AfterRender(this, rendersettings);
			
            rootpintextureout.Value = targets.RenderTarget;
        }
		
        /// <summary>
        /// Pops the targets and the state pushed in OnRender, so the two hooks must run in pairs to
        /// keep both stacks balanced.
        /// </summary>
        protected override void OnAfterRender(IRenderObject parent, SceneGraphSettings settings)
        {
           RenderContext.RenderTargetStack.Pop();
		   RenderContext.RenderStateStack.Pop();
        }

        /// <summary>
        /// Binds the calibration targets, sets forward rendering for the children and pushes this
        /// node's render state.
        /// </summary>
        protected override void OnRender(IRenderObject parent, SceneGraphSettings settings)
        {
			targets.BindForEditor(RenderContext);
			settings.RenderHint = eRenderHint.Forward;
			RenderContext.RenderStateStack.Push(state);
        }

        protected override void OnUpdate(IRenderObject parent, SceneGraphSettings settings)
        {

        }

        /// <summary>
        /// Base teardown runs first, then the Texture pin is deleted.
        /// </summary>
        public override void Dispose()
        {
            base.Dispose();
            rootfactory.DeletePin((IPinInstance)rootpintextureout);
        }
    }
}
