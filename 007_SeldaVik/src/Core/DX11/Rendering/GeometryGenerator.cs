/*
 * Turns an indexed mesh into structured position, normals and index buffers by drawing it through
 * the ModelConstructor shader, whose pipeline writes into unordered access views. AssignGeometry
 * stores the mesh and drops the cached input layout when the mesh changes. Initialize builds the
 * layout on demand, binds the mesh, binds the three target buffers as views and draws once.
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
    public class GeometryGenerator : IHybridInitializer
    {
        EffectInstance shader;
        RenderDevice device;
        IDxGeometry geometry;
        InputLayout inputlayout;

        public GeometryGenerator(RenderDevice device)
        {
            this.device = device;
            this.shader = ShaderManager.Instance.GetShaderInstance(device, "hybrid.ModelConstructor");
        }

        public void AssignGeometry(IDxGeometry geometry)
        {
            // Reassigning the same geometry keeps its layout, while a different one forces
            // Initialize to build a new layout.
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
            
            // Layout is cached until AssignGeometry sets a different geometry.
            if (this.inputlayout == null)
            {
                this.geometry.ValidateLayout(this.shader.GetPass(0).Description.Signature, ref this.inputlayout);
            }
            this.geometry.Bind(context, this.inputlayout);

            // The geometry must be a DX11IndexedGeometry or this cast throws. Its vertex count
            // becomes the starting counter of the position view.
            var indexcount = ((DX11IndexedGeometry)this.geometry).VertexBuffer.VerticesCount;

            this.shader.ApplyPass(context, 0);
            // Views start at slot 1, leaving slot 0 free. The initial counts set the position
            // counter to the vertex count, keep the normals counter as it is with -1, and reset
            // the index counter to 0.
            context.Context.OutputMerger.SetUnorderedAccessViews(1, new UnorderedAccessView[] { positionBuffer.UnorderedView, normalsBuffer.UnorderedView, indexBuffer.UnorderedView }, new int[] { indexcount, -1, 0 });
            
            this.geometry.Draw(context);
            // Reapplies the render target state from the stack once the draw has written the
            // buffers.
            context.RenderTargetStack.Apply();
        }

        public void Dispose()
        {
        }

        public void PushSemantics(EffectInstance effect) { }
    }
}
