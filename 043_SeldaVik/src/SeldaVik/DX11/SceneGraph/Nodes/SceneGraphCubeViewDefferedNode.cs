/*
 * Renders the scene graph into the six faces of a cube map with the deferred renderer and
 * publishes the result on an output pin. Initialized creates the parameters, the post processor
 * settings and a DefferedRenderer whose sub-render callback draws this node's children. Render
 * sizes a square cube target from Width, prepares the G-buffers once and updates the scene. Then,
 * for each face, it attaches the camera for that face index, renders, copies the post-processed
 * image into the face slice and hands the post target back to the resource pool. A connected
 * IMultiViewCameraObject supplies the cameras; without one the renderer gets a null camera.
 */
using FeralTic.DX11;
using FeralTic.DX11.Resources;
using SeldaVik.API;
using SeldaVik.API.DX11;
using SeldaVik.Core;
using SeldaVik.Core.DX11;
using SeldaVik.Core.DX11.Renderer;
using SeldaVik.DX11.Interfaces;
using SeldaVik.DX11.SceneGraph;
using SeldaVik.Graphics.Direct3D11;
using SeldaVik.Runtime.Graph;
using SharpDX;
using SharpDX.DXGI;
using System;
using System.ComponentModel;

namespace SeldaVik.DX11.SceneGraph.Nodes
{
    [SceneGraphNode(
          Name = "Renderer", Category = "Deferred", SubCategory = "CubeView", SystemName = SceneGraphCubeViewDefferedNode.SID)]
    public class SceneGraphCubeViewDefferedNode : SceneGraphRenderObjectNode, IInletNode<IRootPatchPinFactory>, ISceneGraphRootNode
    {
        public const string SID = "flt.dx11.sg.cubeviewdeffered";

        //Resolution
        INodeParameter<int> renderwidth;
        INodeParameter<Color4> clearcolor;
        INodeParameter<bool> usestencil;

        INodeParameter<bool> debugView;

        IDataSource<IDxTexture2D> cubeOutput;

        DX11CubeRenderTarget cubeTarget;

        DefferedRenderer defferedRenderer;

        IMultiViewCameraObject cam;

        PostProcessorSettings post = new PostProcessorSettings();


        IChildProcessor child;

        IRootPatchPinFactory rootfactory;

        protected override bool NeedParent => false;

        /// <summary>
        /// Width is limited to 1 through 8192 and sets both sides of every cube face, so 1024 gives
        /// six 1024x1024 faces.
        /// </summary>
        protected override void Initialized()
        {
            child = Container.SceneManager.ChildProcessor;
            Container.AddHandler<IMultiViewCameraObject>(false);
            Container.Sink.SubObjectConnected += Sink_SubObjectConnected;
            Container.Sink.SubObjectDisconnected += Sink_SubObjectDisconnected;

            post.Initialize(Container);

            debugView = Container.CreateParameter("Debug View", false);
            defferedRenderer = new DefferedRenderer(this.RenderDevice, this.RenderContext, post);

            renderwidth = Container.CreateParameter("Width", 1024).SetLimit(1, 8192);
            usestencil = Container.CreateParameter("Use Stencil", false);
            clearcolor = Container.CreateParameter("Clear Color", Color4.Black);
            defferedRenderer.SceneSettings.OnSubRender += rendersettings_OnSubRender;
        }

        /// <summary>
        /// Called by the renderer's scene settings when a sub-render is requested, so that same
        /// settings object reaches this node's Render.
        /// </summary>
        private void rendersettings_OnSubRender(object sender, EventArgs e)
        {
            this.Render(this, defferedRenderer.SceneSettings);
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

        /// <summary>
        /// Receives the root pin factory and creates the single Output pin that Render writes to.
        /// </summary>
        public void SetSubPinFactory(IRootPatchPinFactory pinfactory)
        {
            this.rootfactory = pinfactory;
            this.cubeOutput = pinfactory.CreateDataSource<IDxTexture2D>(new PropertyMetadata("Output", 0));
        }

        /// <summary>
        /// Draws lastTarget onto the chosen cube face with a full-screen triangle under default
        /// render state. The target and state pushes are popped in reverse order, and the pixel
        /// shader stage is cleaned up afterwards.
        /// </summary>
        private void CopySlice(RenderContext context, IDxTexture2D lastTarget, int slice)
        {
            context.RenderTargetStack.Push(this.cubeTarget.Slices[slice]);
            context.RenderStateStack.PushDefault();
            context.ClearShaderStages();
            RenderDevice.Primitives.ApplyFullTri(context, lastTarget.ShaderView);
            this.RenderDevice.Primitives.FullScreenTriangle.Draw(context);
            context.RenderStateStack.Pop();
            context.RenderTargetStack.Pop();
            context.CleanUpPS();
        }

        void DoRender()
        {
            this.Render(this, defferedRenderer.SceneSettings);
        }

        public void Render()
        {
            var argetsize = new Size2(renderwidth.Value, renderwidth.Value);

        
            // A width change disposes the old cube target so a new one is made at the new size.
            // For example, changing Width from 1024 to 512 rebuilds the target with 512x512 faces.
            if (cubeTarget != null)
            {
                if (cubeTarget.Width != argetsize.Width)
                {
                    cubeTarget.Dispose();
                    cubeTarget = null;

                }
            }

            if (cubeTarget == null)
            {
                cubeTarget = new DX11CubeRenderTarget(this.RenderDevice, argetsize.Width, new SampleDescription(1, 0), Format.R8G8B8A8_UNorm, false, 1);
            }

            defferedRenderer.PrepareGBUffers(argetsize, this.clearcolor.Value, usestencil.Value);

            

            // The scene is updated once for all six faces, before the loop starts.
            this.Update(this, defferedRenderer.SceneSettings);
            int i = 0;
            for (i = 0; i < 6; i++)
            {
                if (cam != null)
                {
                    // The camera is fetched inside the child processor with face index i, so face
                    // 0 uses GetCamera(0) up to face 5 with GetCamera(5).
                    child.ProcessChild(cam, () =>
                    {
                        defferedRenderer.AttachCamera( cam.GetCamera(i));
                    }, true);                 
                }
                else
                {
                    defferedRenderer.AttachCamera(null);
                }
                defferedRenderer.Render(this.RenderContext,this.clearcolor.Value,this.usestencil.Value, DoRender);
                this.CopySlice(this.RenderContext, defferedRenderer.PostProcessor.LastTarget, i);
                // After each face is copied, the post target is unlocked and reset, so the next
                // face's post processing starts from a new pooled target.
                RenderDevice.ResourcePool.Unlock(defferedRenderer.PostProcessor.LastTarget);
                defferedRenderer.PostProcessor.ResetLastTarget();
            }

            defferedRenderer.ReleaseGBuffers();
            // Debug View outputs only face 0 as a plain 2D slice instead of the whole cube.
            if (this.debugView.Value)
            {
                this.cubeOutput.Value = cubeTarget.Slices[0];
            }
            else
            {
                this.cubeOutput.Value = cubeTarget;
            }

        }
       
        protected override void OnRender(IRenderObject parent, SceneGraphSettings settings)
        {
            
        }

        protected override void OnUpdate(IRenderObject parent, SceneGraphSettings settings)
        {
           
        }

        public override void Dispose()
        {
            cubeTarget?.Dispose();
            cubeTarget = null;
            base.Dispose();
        }
    }
}
