/*
 * Draws one point per light from a structured buffer that a controller supplies through
 * SetLightBuffer. OnRender sizes a vertex-less geometry to the buffer's element count, binds the
 * buffer to the effect, draws with additive blending and depth off, and restores the previous
 * render state. OnUpdate does nothing, and without a buffer nothing is drawn.
 */
using SeldaVik.DX11;
using SeldaVik.DX11.Interfaces;
using SeldaVik.DX11.SceneGraph;
using SeldaVik.API.DX11;

using FeralTic.DX11;
using FeralTic.DX11.Geometry;
using FeralTic.DX11.Resources;

namespace EvveTo.Nodes.Deffered
{
    /// <summary>
    /// Draws the point lights that its light controllers hand over as a GPU buffer (SetLightBuffer,
    /// before the draw), one point a light, added onto the current target.
    /// </summary>
    [SceneGraphNode(Name = "MultiPointLight", Category = "RenderObjects", SubCategory = "Deffered", SystemName = "flt.dx11.sg.multipointlight")]
    public class MultiPointLightNode : SceneGraphRenderObjectNode
    {
        private DX11StructuredBuffer lightBuffer;
        private DX11NullGeometry points;
        /// <summary>
        /// The element count the points geometry was built for, so it is rebuilt only when the
        /// buffer's count changes.
        /// </summary>
        private int pointCount;
        private EffectInstance shader;
        private RenderSemanticCache cache = new RenderSemanticCache();
        private RenderState state;

        protected override bool AllowControllers
        {
            get { return true; }
        }

        protected override void Initialized()
        {
            base.Initialized();
            var effect = ShaderManager.Instance.GetShader("deffered.post.MultiPointLight");
            this.cache.Initialize(effect);
            this.shader = new EffectInstance(RenderDevice, effect);
            this.state = new RenderState();
            // Additive blending adds each light's result onto what the target already holds; depth
            // testing is off, so no light is hidden by scene depth.
            this.state.Blend = RenderDevice.BlendStates.Additive;
            this.state.DepthStencil = RenderDevice.DepthStencilStates.Disabled;
        }

        /// <summary>
        /// The buffer stays the controller's; the node only draws from it.
        /// </summary>
        public void SetLightBuffer(DX11StructuredBuffer buffer)
        {
            this.lightBuffer = buffer;
        }

        protected override void OnUpdate(IRenderObject parent, SceneGraphSettings settings)
        {
        }

        protected override void OnRender(IRenderObject parent, SceneGraphSettings settings)
        {
            if (this.lightBuffer == null)
            {
                return;
            }
            // Example: a buffer of 64 lights, then one of 128, rebuilds the geometry once for
            // each; further frames at 128 reuse it.
            if (this.points == null || this.pointCount != this.lightBuffer.ElementCount)
            {
                this.pointCount = this.lightBuffer.ElementCount;
                this.points = new DX11NullGeometry(RenderDevice, this.pointCount);
            }

            var context = settings.RenderContext;
            settings.SetGlobalSemantics(this.shader, this.cache);
            this.shader.SetBySemantic("POINTLIGHTBUFFER", this.lightBuffer.ShaderView);
            // Push and Pop bracket the draw, so the blend and depth states do not carry over to
            // objects drawn later.
            context.RenderStateStack.Push(this.state);
            this.points.Bind(context);
            this.shader.ApplyPass(context, 0);
            this.points.Draw(context);
            context.RenderStateStack.Pop();
        }
    }
}
