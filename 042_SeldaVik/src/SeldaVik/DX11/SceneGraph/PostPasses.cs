/*
 * Defines two post-processing passes that render the scene graph again into the previous target,
 * using the existing depth texture through a read-only depth state. Both follow the same flow in
 * Apply: save the render hint, expose the depth texture and target through the scene graph
 * settings, push target and state, request a sub-render, then pop and restore. They differ only in
 * the hint: Editor for one and DepthRead for the other.
 */
using FeralTic.DX11;
using FeralTic.DX11.Resources;
using SeldaVik.API;
using SeldaVik.API.DX11;
using SeldaVik.Core.DX11;
using SeldaVik.Core.DX11.Rendering;
using SharpDX.Direct3D11;
using System;

namespace SeldaVik.DX11.SceneGraph
{
    [SceneGraphNode(Name = "EditorPass", Category = "Post", SubCategory = "Standard",
                    SystemName = "flt.dx11.sg.post.editorpass")]
    public class EditorPassNode : SceneGraphPostProcessorNode
    {
        public override bool ApplyInPlace
        {
            get { return true; }
        }

        protected override void Initialized()
        {
            state = new RenderState();
            this.blend = Container.CreateBlendParameter("Blend", RenderDevice, "Blend");
            // LessEqual lets geometry at the same depth as the main pass still draw, and the
            // read-only state leaves the depth buffer unchanged.
            state.DepthStencil = RenderDevice.DepthStencilStates.LessEqualReadOnly;
        }

        private Func<BlendState> blend;
        private RenderState state;


        public override bool Enabled
        {
            get
            {
                return base.Enabled;
            }
        }
        public override DX11RenderTarget2D Apply(PostProcessorSettings settings)
        {
            var context = settings.RenderContext;

            var oldhint = settings.SceneGraphSettings.RenderHint;
            var set = settings.SceneGraphSettings;

            // The blend state is fetched on every Apply, so a change to the Blend parameter
            // applies on the next run.
            state.Blend = blend();

            set.RenderHint = eRenderHint.Editor;
            // Sub-rendered nodes can read ReadOnlyDepth and CurrentTarget while the pass runs;
            // both are cleared afterwards.
            set.ReadOnlyDepth = settings.DepthTexture;
            set.CurrentTarget = settings.LastTarget;


            // The depth texture is pushed with the read-only flag alongside the last target, so
            // drawing lands in LastTarget.
            context.RenderTargetStack.Push(settings.DepthTexture, true, settings.LastTarget);
            context.RenderStateStack.Push(state);

            // The sub-render runs while the target and state are pushed and the hint is Editor.
            set.RequestSubRender(null);

            // Each pop matches one push above, so later passes see the stacks as they were before.
            context.RenderTargetStack.Pop();
            context.RenderStateStack.Pop();

            // Only the render hint is restored to its old value; ReadOnlyDepth and CurrentTarget
            // are reset to null.
            set.RenderHint = oldhint;
            set.ReadOnlyDepth = null;
            set.CurrentTarget = null;

            // No new target is returned; the pass's output is what it drew into LastTarget.
            return null;
        }
    }

    [SceneGraphNode(Name = "AlphaPass", Category = "Post", SubCategory = "Standard",
                    SystemName = "flt.dx11.sg.post.alphapass")]
    public class AlphaPassNode : SceneGraphPostProcessorNode
    {
        public override bool ApplyInPlace
        {
            get { return true; }
        }

        protected override void Initialized()
        {
            state = new RenderState();
            this.blend = Container.CreateBlendParameter("Blend", RenderDevice, "Blend");
            state.DepthStencil = RenderDevice.DepthStencilStates.LessEqualReadOnly;
        }

        private Func<BlendState> blend;
        private RenderState state;


        public override bool Enabled
        {
            get
            {
                return base.Enabled;
            }
        }
        /// <summary>
        /// Same flow as EditorPassNode.Apply, with DepthRead as the hint during the sub-render.
        /// </summary>
        public override DX11RenderTarget2D Apply(PostProcessorSettings settings)
        {
            var context = settings.RenderContext;

            var oldhint = settings.SceneGraphSettings.RenderHint;
            var set = settings.SceneGraphSettings;

            state.Blend = blend();

            // The DepthRead hint is the only difference from EditorPassNode and is what
            // sub-rendered nodes see during this pass.
            set.RenderHint = eRenderHint.DepthRead;
            set.ReadOnlyDepth = settings.DepthTexture;
            set.CurrentTarget = settings.LastTarget;


            context.RenderTargetStack.Push(settings.DepthTexture, true, settings.LastTarget);
            context.RenderStateStack.Push(state);

            set.RequestSubRender(null);

            context.RenderTargetStack.Pop();
            context.RenderStateStack.Pop();

            // The hint is restored, and the depth and target fields are reset to null, as in
            // EditorPassNode.
            set.RenderHint = oldhint;
            set.ReadOnlyDepth = null;
            set.CurrentTarget = null;

            return null;
        }
    }
}
