/*
 * Builds rope geometry from a RopeBuilder through a tessellation pipeline that writes positions,
 * normals and indices into unordered access views during a draw. The builder is assigned through
 * the public geometry field, and AssignGeometry ignores its argument. Initialize binds the
 * builder's geometry without an input layout and sets one-control-point patches. It then passes
 * the tessellation factor, the per-rope vertex and control point counts, and the from and to
 * buffers, binds the targets and draws once.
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
    public class RopeGenerator : IHybridInitializer
    {
        private EffectInstance shader;
        private RenderDevice device;

        public class Prop
        {
            public Prop()
            {
                // The tessellation factor defaults to 1.
                this.TesselationFactor = 1;
            }
            public float TesselationFactor { get; set; }
        }

        public RopeGenerator.Prop Properties = new RopeGenerator.Prop();



        public RopeBuilder geometry;
        public RopeGenerator(RenderDevice device)
        {
            this.device = device;
            this.shader = ShaderManager.Instance.GetShaderInstance(device, "hybrid.Splines.RopeGenerator");
        }
        public void AssignGeometry(IDxGeometry geometry)
        {

        }

        public void Initialize(FeralTic.DX11.RenderContext context, DX11StructuredBuffer positionBuffer, DX11StructuredBuffer normalsBuffer, DX11StructuredBuffer indexBuffer)
        {
            if (this.geometry == null) return;

            context.ClearPipelineStages();
            this.shader.SelectTechnique("Process");
            this.geometry.Geometry.Bind(context, null);
            
            // Set after Bind, so one-point patches are the topology in effect at the draw.
            context.Context.InputAssembler.PrimitiveTopology = PrimitiveTopology.PatchListWith1ControlPoints;


            this.shader.SetBySemantic("TESSELATIONFACTOR", this.Properties.TesselationFactor);
            this.shader.SetBySemantic("FROMBUFFER", this.geometry.FromBuffer.ShaderView);
            this.shader.SetBySemantic("TOBUFFER", this.geometry.ToBuffer.ShaderView);

            this.shader.SetBySemantic("VERTEXPERROPE", this.geometry.VertexCountPerRope);
            this.shader.SetBySemantic("CONTROLPOINTSPERROPE", this.geometry.ControlPointPerRope);

            this.shader.ApplyPass(context, 0);



            // Views start at slot 1. The position and index counters reset to 0, while -1 keeps
            // the normals counter unchanged.
            context.Context.OutputMerger.SetUnorderedAccessViews(1, new UnorderedAccessView[] { positionBuffer.UnorderedView, normalsBuffer.UnorderedView, indexBuffer.UnorderedView }, new int[] { 0, -1, 0 });
            
            this.geometry.Geometry.Draw(context);
            // Reapplies the render target state from the stack after the draw.
            context.RenderTargetStack.Apply();
        }

        public void Dispose()
        {
        }
    }
}
