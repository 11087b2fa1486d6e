/*
 * Tessellates a mesh once through the StaticTesselator shader and writes the result into
 * structured position, normals and index buffers through unordered access views. AssignGeometry
 * stores the mesh and drops the cached input layout when the mesh changes. Initialize clears the
 * pipeline, builds the layout if needed, and binds the mesh as three-control-point patches. It
 * then passes the edge and inside factors from Properties, binds the target buffers, draws once
 * and reapplies the render target stack.
 */
using SharpDX.Direct3D11;
using FeralTic.DX11;
using SharpDX;
using FeralTic.DX11.Resources;
using SharpDX.Direct3D;
using SeldaVik.DX11;
using SeldaVik.Patches.DX11;
using SeldaVik.DX11.SceneGraph;
using SeldaVik.DX11.Geometry;

namespace SeldaVik.Core.DX11.Rendering
{
    public class StaticTesselateGenerator : IHybridInitializer
    {
        private EffectInstance shader;
        private RenderDevice device;
        private IDxGeometry geometry;
        private InputLayout inputlayout;

        /// <summary>
        /// Holds one factor per patch edge as a Vector3 and a single inside factor, all defaulting
        /// to 1.
        /// </summary>
        public class Prop
        {
            public Prop()
            {
                this.Edges = Vector3.One;
                this.Inside = 1;
            }
            public Vector3 Edges { get; set; }
            public float Inside { get; set; }
        }

        public StaticTesselateGenerator.Prop Properties = new StaticTesselateGenerator.Prop();

        public StaticTesselateGenerator(RenderDevice device)
        {
            this.device = device;
            this.shader = ShaderManager.Instance.GetShaderInstance(device, "hybrid.StaticTesselator");
        }
        public void AssignGeometry(IDxGeometry geometry)
        {
            if (this.geometry != geometry && this.inputlayout != null)
            {
                this.inputlayout.Dispose();
                this.inputlayout = null;
            }
            this.geometry = geometry;
        }
        public void Initialize(RenderContext context, DX11StructuredBuffer positionBuffer, DX11StructuredBuffer normalsBuffer, DX11StructuredBuffer indexBuffer)
        {
            if (this.geometry == null) return;

            context.ClearPipelineStages();
            this.shader.SelectTechnique("Process");
            // The input layout is built on first use and kept until AssignGeometry sets a
            // different geometry.
            if (this.inputlayout == null)
            {
                this.geometry.ValidateLayout(this.shader.GetPass(0).Description.Signature, ref this.inputlayout);
            }
            this.geometry.Bind(context, this.inputlayout);
            // Set after Bind, so the mesh's vertices are consumed in threes as patches whatever
            // topology Bind applied.
            context.Context.InputAssembler.PrimitiveTopology = PrimitiveTopology.PatchListWith3ControlPoints;

            // These two values are set by variable name rather than by semantic.
            this.shader.SetByName("EdgeFactor", this.Properties.Edges);
            this.shader.SetByName("InsideFactor", this.Properties.Inside);

            this.shader.ApplyPass(context, 0);
            // Views start at slot 1. The position and index counters reset to 0 and -1 keeps the
            // normals counter, so each Initialize starts the written output from an empty count.
            context.Context.OutputMerger.SetUnorderedAccessViews(1, new UnorderedAccessView[] { positionBuffer.UnorderedView, normalsBuffer.UnorderedView, indexBuffer.UnorderedView }, new int[] { 0,-1,0});
            this.geometry.Draw(context);
            context.RenderTargetStack.Apply();
        }

        public void Dispose()
        {
        }

        public void PushSemantics(EffectInstance effect)
        {
        }
    }
}
