/*
 * Tessellates assigned quad-patch geometry straight into compute buffers. The geometry is bound as
 * four-control-point patches and the "hybrid.QuadTesselator" effect runs with the edge and inside
 * factors from Properties. The shader writes positions, normals and indices into unordered views
 * bound to the output merger from slot 1. AssignGeometry must come before Initialize, which
 * returns without work when no geometry is assigned.
 */
using FeralTic.DX11;
using FeralTic.DX11.Resources;
using SharpDX;
using SharpDX.Direct3D;
using SharpDX.Direct3D11;
using System;

namespace SeldaVik.Core.DX11.Rendering
{
    public class QuadTesselateGenerator : IHybridInitializer, IDisposable
    {
        EffectInstance shader;
        RenderDevice device;
        IDxGeometry geometry;
        InputLayout layout;
        public QuadTesselateGenerator.Prop Properties = new QuadTesselateGenerator.Prop();
    

        public QuadTesselateGenerator(RenderDevice device)
        {
            this.device = device;
            this.shader = SeldaVik.DX11.ShaderManager.Instance.GetShaderInstance(device, "hybrid.QuadTesselator", null);
        }

        public void AssignGeometry(IDxGeometry geometry)
        {
            // The cached input layout was validated against the previous geometry, so it is
            // dropped when a different object is assigned.
            if (!ReferenceEquals(this.geometry, geometry)) { layout?.Dispose(); layout = null; }
            this.geometry = geometry;
        }

        public void Initialize(RenderContext context, DX11StructuredBuffer positionBuffer, DX11StructuredBuffer normalsBuffer, DX11StructuredBuffer indexBuffer)
        {
            if (geometry == null) return;

           
            context.ClearPipelineStages();
            // Flip selects the "ProcessFlip" technique instead of "Process".
            this.shader.SelectTechnique(this.Properties.Flip ? "ProcessFlip": "Process");
            // The layout is built from the first pass signature once per assigned geometry;
            // changing technique later still reuses it.
            if (layout == null) { this.geometry.ValidateLayout(shader.GetPass(0).Description.Signature, ref layout); }


            geometry.Bind(context, layout);
            context.Context.InputAssembler.PrimitiveTopology = PrimitiveTopology.PatchListWith4ControlPoints;

            

            this.shader.SetByName("EdgeFactor", Properties.Edges);
            this.shader.SetByName("InsideFactor", Properties.Inside);
       


            this.shader.ApplyPass(context, 0);

            // An initial count of 0 resets the position and index append counters, while -1 keeps
            // the normals buffer's current counter.
            context.Context.OutputMerger.SetUnorderedAccessViews(1, 
                new UnorderedAccessView[] { positionBuffer.UnorderedView,
                normalsBuffer.UnorderedView,
                indexBuffer.UnorderedView }, new int[] { 0, -1, 0 });

            if (this.Properties.PerVertex)
            {
                // Per-vertex mode issues a non-indexed draw over every vertex. It needs the
                // geometry to be a DX11IndexedGeometry, otherwise the cast throws.
                DX11IndexedGeometry indexed = (DX11IndexedGeometry)geometry;
                context.Context.Draw(indexed.VertexBuffer.VerticesCount, 0);
            } else
            {
                geometry.Draw(context);
            }



            // Reapplies the render target stack, replacing the output-merger bindings set for the
            // tessellation pass.
            context.RenderTargetStack.Apply();
        }

        public void Dispose()
        {

        }

        public void PushSemantics(EffectInstance effect)
        {

        }

        
        /// <summary>
        /// Tessellation settings: four edge factors and two inside factors, all 1 by default.
        /// PerVertex picks the draw path and Flip picks the technique.
        /// </summary>
        public class Prop
        {
            public Vector4 Edges { get; set; } = Vector4.One;
            public Vector2 Inside { get; set; } = Vector2.One;

            public bool PerVertex { get; set; } = false;

            public bool Flip { get; set; } = false;
        }
        
    }

}
