/*
 * Fills caller-supplied position, normal and index structured buffers with tubes wrapped around
 * splines. It does this by drawing an open cylinder once per spline, instanced, through the
 * CylinderSpline effect while those buffers are bound as unordered access views.
 * InitializeVertices only stores the position and normal buffers and InitializeIndices then runs
 * the draw, so the two must be called in that order. The cylinder mesh is cached and rebuilt only
 * when the resolution in Properties changes. Nothing happens while SplineGenerator is null.
 */
namespace SeldaVik.Core.DX11.Rendering
{
    using FeralTic.DX11;
    using FeralTic.DX11.Resources;
    using SeldaVik.DX11.SceneGraph;
    using SharpDX.Direct3D11;
    using System;

    public class CylinderSplineGenerator : IComputeGeometryInitializer
    {
        public ISplineGeometryObject SplineGenerator { get; set; }

        private EffectInstance shader;
        private RenderDevice device;
        private DX11Geometry cylinder;

        /// <summary>
        /// Resolution the cached cylinder was built with, compared against Properties to detect a
        /// change.
        /// </summary>
        private int rX;
        private int rY;
        /// <summary>
        /// Created once from the first built cylinder's layout and the signature of pass 0, then
        /// kept across cylinder rebuilds.
        /// </summary>
        private InputLayout layout;

        private DX11StructuredBuffer positionBuffer;
        private DX11StructuredBuffer normalsBuffer;

        #region Dipose
        /// <summary>
        /// Releases the cached cylinder, when one was built, and the effect instance.
        /// </summary>
        public void Dispose()
        {
            if (cylinder != null) this.cylinder.Dispose();

            shader.Dispose();
        }
        #endregion

        /// <summary>
        /// Tube settings; a resolution change takes effect on the next Initialize, which rebuilds
        /// the cylinder.
        /// </summary>
        public Prop Properties = new Prop();

        public CylinderSplineGenerator(RenderDevice device)
        {
            this.device = device;
            this.shader = SeldaVik.DX11.EffectManager.Instance.GetInstance(this.device, "hybrid.splines.CylinderSpline");
        }


        public void Initialize(RenderContext context, 
            DX11StructuredBuffer positionBuffer, 
            DX11StructuredBuffer normalsBuffer, 
            DX11StructuredBuffer indexBuffer)
        {

            if (this.SplineGenerator == null) return;

            // A resolution change, for example ResolutionY going from 32 to 64, disposes the
            // cached cylinder so the block below builds a new one.
            if (this.cylinder != null)
            {
                if (rX != Properties.ResolutionX || rY != Properties.ResolutionY)
                {
                    this.cylinder.Dispose();
                    cylinder = null;
                }
            }

            if (this.cylinder == null)
            {
                // Open cylinder with diameter 1, no caps and zero length, used as the template
                // drawn for every spline.
                var cyl = new SeldaVik.Core.Graphics.Geometry.Cylinder()
                {
                    Caps = false,
                    Center = false,
                    Cycles=1.0f,
                    Length=0.0f,
                    Radius1=0.5f,
                    Radius2=0.5f,
                    ResolutionX=this.Properties.ResolutionX,
                    ResolutionY=this.Properties.ResolutionY,
                };
                
                rX = this.Properties.ResolutionX;
                rY = this.Properties.ResolutionY;

                cylinder = this.device.Primitives.Cylinder(cyl);

                if (layout == null)
                {
                    layout = new InputLayout(this.device, this.shader.GetPass(0).Description.Signature, cylinder.InputLayout);
                }
            }

            // Effect inputs are the control point count per spline, the spline position buffer
            // view and the tube radius.
            shader.SetByName("ControlPointPerSpline", SplineGenerator.Splines.ControlPointPerSpline);
            shader.SetByName("ControlPointBuffer",SplineGenerator.Splines.PositionBuffer.ShaderView);
            shader.SetByName("Radius", this.Properties.Radius);
            

            // Clears earlier stage bindings before applying pass 0, so state from a previous draw
            // does not carry into this one.
            context.ClearPipelineStages();
            shader.ApplyPass(context, 0);
            // Initial counts of 0 reset the hidden counters of the position and index buffers,
            // while -1 keeps the normals buffer's current counter.
            context.Context.OutputMerger.SetUnorderedAccessViews(1,
                new UnorderedAccessView[] {
                positionBuffer.UnorderedView,
                normalsBuffer.UnorderedView,
                indexBuffer.UnorderedView },
                new int[] { 0, -1, 0 });

            cylinder.Bind(context, layout);
            // One instance per spline, so 10 splines draw the cylinder 10 times into the bound
            // buffers.
            cylinder.DrawInstanced(context, SplineGenerator.Splines.SplineCount);

            // Reapplies the render target stack, replacing the output bindings set above.
            context.RenderTargetStack.Apply();
        }

        #region IComputeGeometryInitializer
        public void InitializeVertices(RenderContext context, 
            DX11StructuredBuffer positionBuffer, 
            DX11StructuredBuffer normalsBuffer, 
            Func<StructuredGeometry> updateVertexArgAction)
        {
            // Only cached here, because the draw also needs the index buffer, which arrives in
            // InitializeIndices.
            this.positionBuffer = positionBuffer;
            this.normalsBuffer = normalsBuffer;
        }
        public void InitializeIndices(RenderContext context, DX11StructuredBuffer indexBuffer)
        {
            this.Initialize(context, positionBuffer, normalsBuffer, indexBuffer);
        }
        #endregion

        #region Semantics

        /// <summary>
        /// Contributes no semantics to other effects.
        /// </summary>
        public void PushSemantics(EffectInstance effect)
        {

        }
        #endregion

        public class Prop
        {
            public Prop()
            {
                // Defaults are a radius of 0.1 and a cylinder resolution of 4 by 32.
                this.Radius = 0.1f;
                this.ResolutionX = 4;
                this.ResolutionY = 32;
            }

            public float Radius { get; set; }
            public int ResolutionX { get; set; }
            public int ResolutionY { get; set; }
        }
    }
}
