/*
 * Root renderer that draws the scene graph into off-screen targets and publishes the result as a
 * texture on a root pin. Each Render call works out the target size, rebuilds the targets when the
 * size or MSAA level has changed, and prepares the shared settings and main camera. It then runs
 * the inherited update and render passes and optionally draws the children again for the editor.
 * After that it pops the target and state stacks that OnRender pushes, resolves multisampling, and
 * may run a full-screen pass that writes into a separate alpha target. The camera is tracked
 * through sink connect and disconnect events. SetSubPinFactory must have run before Render or
 * Dispose, since both use the pin it creates.
 */
using FeralTic.DX11.Resources;
using System;
using EvveTo;
using EvveTo.PostProcessing.Lights;
using FeralTic.DX11;
using SeldaVik.API;
using SeldaVik.API.DX11;
using SeldaVik.Core;
using SeldaVik.Core.DX11;
using SeldaVik.Core.Graphics.Lights;
using SeldaVik.DX11;
using SeldaVik.DX11.Interfaces;
using SeldaVik.Runtime;
using SeldaVik.Runtime.Graph;
using SharpDX;
using SharpDX.Direct3D11;

namespace SeldaVik.DX11.SceneGraph.Nodes {
    [SceneGraphNode(Name = "Renderer", Category = "Single", Header = "output", SystemName = "flt.dx11.sg.single")]
    public class SceneGraphSingleNode : SceneGraphRenderObjectNode, IInletNode<IRootPatchPinFactory>, ISceneGraphRootNode {


        INodeParameter<int> msaaLevel;
        INodeParameter<int> renderwidth;
        INodeParameter<int> renderheight;
        INodeParameter<bool> resetAlpha;
        INodeParameter<Color4> clearcolor;
        INodeParameter<bool> renderEditor;
                
        IDataSource<IDxTexture2D> rootpintextureout;


        DX11RenderTarget2D msaaTarget;
        DX11RenderTarget2D mainTarget;
        DX11RenderTarget2D alphaTarget;
        DX11DepthStencil depthstencil;
        SceneGraphSettings rendersettings;
        RenderSizeListener renderSize;
        SeldaVik.DX11.Interfaces.ICameraObject cam;
        RenderState state;
        /// <summary>
        /// Set by an MSAA level change or a size mismatch and consumed at the start of the next
        /// Render, which then disposes and recreates all targets.
        /// </summary>
        bool rebuildTarget = false;
        protected override bool NeedParent {
            get { return false; }
        }
        protected override void Initialized() {
            Container.AddHandler<SeldaVik.DX11.Interfaces.ICameraObject>(false);
            Container.Sink.SubObjectConnected += Sink_SubObjectConnected;
            Container.Sink.SubObjectDisconnected += Sink_SubObjectDisconnected;

            renderSize = new RenderSizeListener(Container);


            state = new RenderState();
            rendersettings = new SceneGraphSettings(Container.RenderDevice);
            rendersettings.RenderContext = RenderContext;

            // Width and height are limited to 1 through 8192 pixels.
            renderwidth = Container.CreateParameter("Width", 1024).SetLimit(1, 8192);
            renderheight = Container.CreateParameter("Height", 768).SetLimit(1, 8192);
            // No limit is set here; any value above 1 selects the multisampled path, and each
            // change flags a target rebuild.
            msaaLevel = Container.CreateParameter("MsaaLevel", 1);
            msaaLevel.ValueChanged += OnTargetSettingsChanged;
            resetAlpha = Container.CreateParameter("Reset Alpha", false);

            renderEditor = Container.CreateParameter("Show Editor", false);

            clearcolor = Container.CreateParameter<Color4>("Clear Color", (Color4)Color.Black);

            


        }

        private void OnTargetSettingsChanged(object sender, EventArgs e) {
            rebuildTarget = true;
        }

        void hideother_ValueChanged(object sender, EventArgs e) {
            SetOutputs();

        }
        private void SetOutputs() {

            if (rootfactory == null) return;
            
        }

        /// <summary>
        /// Any camera that disconnects clears cam, so the renderer falls back to a null main
        /// camera.
        /// </summary>
        void Sink_SubObjectDisconnected(object instance) {
            if (instance is SeldaVik.DX11.Interfaces.ICameraObject) { cam = null; }
        }

        void Sink_SubObjectConnected(object instance) {
            if (instance is SeldaVik.DX11.Interfaces.ICameraObject) { cam = instance as SeldaVik.DX11.Interfaces.ICameraObject; }
        }

        IRootPatchPinFactory rootfactory;
        public void SetSubPinFactory(IRootPatchPinFactory pinfactory) {
            rootfactory = pinfactory;
            rootpintextureout = pinfactory.CreateDataSource<IDxTexture2D>(new PropertyMetadata("Texture"));
        }





        public void Render() {
            var size = new SharpDX.Size2(renderwidth.Value, renderheight.Value);
            // The render-size listener may replace the Width and Height parameters with another
            // size for output 0.
            size = renderSize.GetRenderSize(0, size);

            // For example, targets built at 1024x768 and a new size of 1280x720 force a rebuild
            // this frame.
            if (mainTarget != null) if (mainTarget.Width != size.Width || mainTarget.Height != size.Height) {
                    rebuildTarget = true;
                }

            if (rebuildTarget) {
                // All four resources are disposed and nulled together, so the mainTarget null
                // check below recreates a matching set.
                if (msaaTarget != null) { msaaTarget.Dispose(); msaaTarget = null; }
                if (mainTarget != null) { mainTarget.Dispose(); mainTarget = null; }
                if (alphaTarget != null) { alphaTarget.Dispose(); alphaTarget = null; }
                if (depthstencil != null) { depthstencil.Dispose(); depthstencil = null; }
                rebuildTarget = false;
            }

            if (mainTarget == null) {
                // With MSAA, for example level 4, the colour target and depth buffer get 4
                // samples, while mainTarget and alphaTarget stay single-sampled so the result can
                // be resolved and sampled.
                if (msaaLevel.Value > 1) {
                    msaaTarget = new DX11RenderTarget2D(RenderDevice, size.Width, size.Height, new SharpDX.DXGI.SampleDescription(msaaLevel.Value, 0), SharpDX.DXGI.Format.R8G8B8A8_UNorm);

                    mainTarget = new DX11RenderTarget2D(RenderDevice, size.Width, size.Height, new SharpDX.DXGI.SampleDescription(1, 0), SharpDX.DXGI.Format.R8G8B8A8_UNorm);
                    alphaTarget = new DX11RenderTarget2D(RenderDevice, size.Width, size.Height, new SharpDX.DXGI.SampleDescription(1, 0), SharpDX.DXGI.Format.R8G8B8A8_UNorm);
                    depthstencil = new DX11DepthStencil(RenderDevice, size.Width, size.Height, new SharpDX.DXGI.SampleDescription(msaaLevel.Value, 0), eDepthFormat.D24);
                } else {
                    // Without MSAA, msaaTarget stays null, and the resolve step below is skipped
                    // because it tests that field.
                    mainTarget = new DX11RenderTarget2D(RenderDevice, size.Width, size.Height, new SharpDX.DXGI.SampleDescription(1, 0), SharpDX.DXGI.Format.R8G8B8A8_UNorm);
                    alphaTarget = new DX11RenderTarget2D(RenderDevice, size.Width, size.Height, new SharpDX.DXGI.SampleDescription(1, 0), SharpDX.DXGI.Format.R8G8B8A8_UNorm);
                    depthstencil = new DX11DepthStencil(RenderDevice, size.Width, size.Height, new SharpDX.DXGI.SampleDescription(1, 0), eDepthFormat.D24);
                }
            }
            rendersettings.ResetWorldMatrix();
            

            // With no connected camera, a null camera is passed on.
            rendersettings.SetMainCamera(cam != null ? cam.Camera : null);

            rendersettings.TargetWidth = size.Width;
            rendersettings.TargetHeight = size.Height;
            rendersettings.RenderHint = eRenderHint.Forward;
            // Scene nodes draw into the multisampled target when MSAA is on, and otherwise
            // straight into mainTarget.
            rendersettings.CurrentTarget = msaaLevel.Value > 1 ? msaaTarget : mainTarget;
            Update(this, rendersettings);

            Render(this, rendersettings);

            // Editor mode draws the children a second time into the same target before the stacks
            // are popped.
            if (renderEditor.Value) {
                rendersettings.RenderHint = eRenderHint.Forward;
                children.ForEach(o => o.Render(this, rendersettings));

            }

            // These pops match the depth/target push and the state push made in OnRender; removing
            // either pair leaves the stacks unbalanced.
            RenderContext.RenderTargetStack.Pop();
            RenderContext.RenderStateStack.Pop();


            // msaaTarget is non-null only on the MSAA path; the resolve folds its samples into
            // single-sample mainTarget, which the later steps read.
            if (msaaTarget != null) {
                RenderContext.Context.ResolveSubresource(msaaTarget.Resource, 0, mainTarget.Resource, 0, SharpDX.DXGI.Format.R8G8B8A8_UNorm);
            }

            // Reset Alpha clears pipeline stages first so no scene bindings linger, then draws a
            // full-screen triangle that reads mainTarget and writes alphaTarget, and publishes
            // alphaTarget instead of mainTarget.
            if (resetAlpha.Value) {
                RenderContext.ClearPipelineStages();
                RenderContext.RenderTargetStack.Push(alphaTarget);
                RenderContext.RenderStateStack.Push(state);

                var dev = RenderDevice;
                dev.Primitives.ApplyFullTriAlphaSet(RenderContext, mainTarget);
                dev.Primitives.FullScreenTriangle.Draw(RenderContext);


                RenderContext.RenderTargetStack.Pop();
                RenderContext.RenderStateStack.Pop();
                rootpintextureout.Value = (alphaTarget);
            } else {
                rootpintextureout.Value = (mainTarget);
                    
            }




        }

        protected override void OnRender(IRenderObject parent, SceneGraphSettings settings) {

            // Clears whichever colour target Render set as current, using the Clear Color
            // parameter.
            if (msaaLevel.Value > 1) {
                msaaTarget.Clear(RenderContext, clearcolor.Value);
            } else {
                mainTarget.Clear(RenderContext, clearcolor.Value);
            }


            // Binds the depth stencil together with the same colour target that was just cleared,
            // and then clears depth and stencil.
            RenderContext.RenderTargetStack.Push(depthstencil, false, msaaTarget != null ? msaaTarget : mainTarget);
            depthstencil.Clear(RenderContext, true, true);

            settings.RenderHint = eRenderHint.Forward;

            RenderContext.RenderStateStack.Push(state);

        }

        protected override void OnUpdate(IRenderObject parent, SceneGraphSettings settings) {

        }


        public override void Dispose() {
            base.Dispose();
            // Removes the Texture pin; this needs rootfactory to have been set by
            // SetSubPinFactory.
            rootfactory.DeletePin((IPinInstance)rootpintextureout);
        }

    }
}
