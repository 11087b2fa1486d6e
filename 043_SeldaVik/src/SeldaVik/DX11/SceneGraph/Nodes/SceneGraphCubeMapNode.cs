/*
 * Renders this node's scene graph into a six-face cube render target from a single camera position
 * and exposes the cube as a shader resource. Rendering is lazy: reading Resource runs Render at
 * most once per frame, because the begin-frame handler clears hasRendered. Render recreates the
 * targets when Size changes and clears them once. Then, for each face, it pushes that face's
 * slice, a fixed render state and a camera aimed along that face, and runs the scene-graph Render
 * with its own settings.
 */
using FeralTic.DX11;
using FeralTic.DX11.Resources;
using SeldaVik.API;
using SeldaVik.API.DX11;
using SeldaVik.DX11;
using SeldaVik.DX11.Interfaces;
using SeldaVik.Graphics.Direct3D11;
using SharpDX;
using SharpDX.DXGI;
using System;
using RenderState = FeralTic.DX11.RenderState;
namespace SeldaVik.DX11.SceneGraph.Nodes
{
    [SceneGraphNode(Name = "Renderer", Category = "Forward", SubCategory = "CubeMap", SystemName = "flt.dx11.sg.cubemap")]
    public class SceneGraphCubeMapNode : SceneGraphRenderObjectNode, IResourceObject
    {
        INodeParameter<int> rendersize;
        INodeParameter<bool> enabledepth;
        INodeParameter<Color4> clearcolor;
        INodeParameter<Vector3> cameraPosition;
        DX11CubeRenderTarget rendertarget;
        DX11CubeDepthStencil depthstencil;
        /// <summary>
        /// Settings owned by this node. The face loop rewrites its main camera six times per
        /// render.
        /// </summary>
        SceneGraphSettings rendersettings;
        RenderState state;
        /// <summary>
        /// True once the cube has been drawn in the current frame; the begin-frame handler resets
        /// it.
        /// </summary>
        bool hasRendered;
        protected override bool NeedParent
        {
            get { return false; }
        }
        protected override void Initialized()
        {
            this.Container.BindInterface<IResourceObject>(this);
            this.state = new RenderState(); 
            this.rendersettings = new SceneGraphSettings(base.Container.RenderDevice);
            this.rendersettings.RenderContext = base.RenderContext;

            this.Container.Context.OnBeginFrame += Context_OnBeginFrame;

            // Edge length of each cube face in pixels, limited to 1..8192.
            this.rendersize = this.Container.CreateParameter("Size", 512).SetLimit(1, 8192);
            this.clearcolor = this.Container.CreateParameter("Clear Color", (Color4)Color.Black);
            this.enabledepth = this.Container.CreateParameter("Enable Depth", false);
            this.cameraPosition = this.Container.CreateParameter("Camera Position", Vector3.Zero);
        }

        void Context_OnBeginFrame(object sender, EventArgs e)
        {
            hasRendered = false;
        }

        /// <summary>
        /// Reused for all six faces; only View and Projection are rewritten per face.
        /// </summary>
        CameraSettings cameraSettings = new CameraSettings();

        public void Render()
        {
            int nsize = this.rendersize.Value;
            // For example, if Size goes from 512 to 1024, Width 512 differs from 1024, so both
            // targets are disposed and recreated at 1024 below.
            if (rendertarget != null)
            {
                if (rendertarget.Width != nsize)
                {
                    this.rendertarget.Dispose();
                    this.depthstencil.Dispose();

                    this.rendertarget = null;
                    depthstencil = null;
                }
            }
            if (rendertarget == null)
            {
                this.rendertarget = new DX11CubeRenderTarget(base.RenderDevice as DxDevice, nsize, new SampleDescription(1, 0), Format.R8G8B8A8_UNorm, false, 1);
                this.depthstencil = new DX11CubeDepthStencil(base.RenderDevice as DxDevice, nsize, new SampleDescription(1, 0), eDepthFormat.D32_Float);
            }

            // Update runs before any face is drawn, so all six faces see the same updated state.
            this.Update(this, rendersettings);

            // Depth is cleared only when enabled; otherwise the faces are pushed without depth
            // views.
            if (this.enabledepth.Value)
            {
                this.RenderContext.Context.ClearDepthStencilView(depthstencil.DepthView, SharpDX.Direct3D11.DepthStencilClearFlags.Depth, 1.0f, 0);
            }
            // Clearing happens once before the face loop, not once per face.
            this.RenderContext.Context.ClearRenderTargetView(this.rendertarget.RenderView, this.clearcolor.Value);

            

            this.rendersettings.RenderHint = eRenderHint.MRT;
            for (int i = 0; i < 6; i++)
            {
                if (this.enabledepth.Value)
                {
                    this.RenderContext.RenderTargetStack.Push(this.depthstencil.SliceDepthViews[i], false, this.rendertarget.Slices[i]);
                }
                else
                {
                    this.RenderContext.RenderTargetStack.Push(this.rendertarget.Slices[i]);
                }
                this.RenderContext.RenderStateStack.Push(this.state);
                // Face index i (0..5) selects the view direction. The projection's near plane is
                // 0.01 and its far plane 100, so anything beyond 100 units from Camera Position is
                // clipped.
                this.cameraSettings.View = SeldaVik.Core.Graphics.CubeMapTransforms.LookatLH(this.cameraPosition.Value, i);
                this.cameraSettings.Projection = SeldaVik.Core.Graphics.CubeMapTransforms.ProjectionLH(0.01f, 100f);


                this.rendersettings.SetMainCamera(cameraSettings);
                this.Render(this, rendersettings);
                // These pops mirror the two pushes, so the stacks are back to their previous state
                // before the next face.
                this.RenderContext.RenderTargetStack.Pop();
                this.RenderContext.RenderStateStack.Pop();
            }
            this.hasRendered = true;
        }


        /// <summary>
        /// Renders on the first read in a frame, so several consumers reading it in the same frame
        /// share one render.
        /// </summary>
        public IDxShaderResource Resource
        {
            get 
            {
                if (!hasRendered)
                {
                    this.Render();
                }
                return rendertarget; 
            }
        }

        protected override void OnRender(IRenderObject parent, SceneGraphSettings settings)
        {
        }

        protected override void OnUpdate(IRenderObject parent, SceneGraphSettings settings)
        {
        }

        /// <summary>
        /// Releases the GPU targets after the base cleanup; the null checks cover a node that never
        /// rendered.
        /// </summary>
        public override void Dispose()
        {
            base.Dispose();
            if (rendertarget != null)
            {
                this.rendertarget.Dispose();
                this.rendertarget = null;
            }
            if (depthstencil != null)
            {
                this.depthstencil.Dispose();
                this.depthstencil = null;
            }
        }
    }
}
