/*
 * Fills caller-supplied position, normal and index structured buffers with geometry built by
 * tessellating splines. The spline control geometry is drawn as one-control-point patches through
 * the Spline effect while those buffers are bound as unordered access views. InitializeVertices
 * only stores the position and normal buffers and InitializeIndices then performs the draw, so
 * they must be called in that order. When the splines report UseRadius, their radius buffer and
 * the BuildSplinesRadius pass are used; otherwise BuildSplines runs with Properties.Radius.
 * Nothing happens while SplineGenerator is null.
 */
namespace SeldaVik.Core.DX11.Rendering
{
    using FeralTic.DX11;
    using FeralTic.DX11.Resources;
    using SeldaVik.DX11.SceneGraph;
    using SharpDX.Direct3D11;
    using System;

    public class SplineTesselateGenerator : IComputeGeometryInitializer
    {

        public ISplineGeometryObject SplineGenerator { get; set; }
        public Prop Properties = new Prop();

        #region Effect cache

        private ShaderCache cache;
        /// <summary>
        /// Looks up effect variables by semantic and the two passes by technique name once, at
        /// construction.
        /// </summary>
        private class ShaderCache
        {
            public EffectScalarVariable TesselationFactor;
            public EffectScalarVariable VertexPerSpline;
            public EffectScalarVariable ControlPointPerSpline;
            public EffectScalarVariable Radius;
            public EffectShaderResourceVariable ControlPointBuffer;
            public EffectShaderResourceVariable RadiusBuffer;
            public EffectPass BuildSplinesPass;
            public EffectPass BuildSplinesRadiusPass;

            public ShaderCache(EffectInstance effect)
            {
                this.TesselationFactor = effect.GetVariableBySemantic("TESSELATIONFACTOR").AsScalar();
                this.VertexPerSpline = effect.GetVariableBySemantic("VERTEXPERSPLINE").AsScalar();
                this.ControlPointPerSpline = effect.GetVariableBySemantic("CONTROLPOINTSPERSPLINE").AsScalar();
                this.Radius = effect.GetVariableBySemantic("RADIUS").AsScalar();
                
                this.ControlPointBuffer = effect.GetVariableBySemantic("CONTROLPOINTSBUFFER").AsShaderResource();
                this.RadiusBuffer = effect.GetVariableBySemantic("RADIUSBUFFER").AsShaderResource();

                this.BuildSplinesPass = effect.Effect.GetTechniqueByName("BuildSplines").GetPassByIndex(0);
                this.BuildSplinesRadiusPass = effect.Effect.GetTechniqueByName("BuildSplinesRadius").GetPassByIndex(0);
            }
        }

        #endregion

        private EffectInstance shader;
        private RenderDevice device;

        public SplineTesselateGenerator(RenderDevice device)
        {
            this.device = device;
            this.shader = SeldaVik.DX11.EffectManager.Instance.GetInstance(this.device, "hybrid.splines.Spline");

            this.cache = new ShaderCache(shader);
        }

        #region Dipose
        /// <summary>
        /// Releases the effect instance; the output buffers are passed in by the caller and are not
        /// disposed here.
        /// </summary>
        public void Dispose()
        {
            shader.Dispose();
        }
        #endregion

        public void Initialize(RenderContext context, DX11StructuredBuffer positionBuffer, DX11StructuredBuffer normalsBuffer, DX11StructuredBuffer indexBuffer)
        {
            if (this.SplineGenerator == null) return;

            // Clears earlier stage bindings before setting the topology and binding the spline
            // geometry without an input layout.
            context.ClearPipelineStages();
            // Each control point becomes its own patch, which the tessellation stages then expand.
            context.Context.InputAssembler.PrimitiveTopology = SharpDX.Direct3D.PrimitiveTopology.PatchListWith1ControlPoints;
            SplineGenerator.Splines.Geometry.Bind(context, null);

            // Multiplied by 64, the Direct3D 11 maximum tessellation factor; the default of
            // 0.015625 gives 1.
            cache.TesselationFactor.Set(Properties.TesselationFactor * 64);
            cache.VertexPerSpline.Set(SplineGenerator.Splines.VertexCountPerSpline);
            cache.ControlPointPerSpline.Set(SplineGenerator.Splines.ControlPointPerSpline);
            
            cache.Radius.Set(Properties.Radius);

            cache.ControlPointBuffer.SetResource(SplineGenerator.Splines.PositionBuffer.ShaderView);

            if (SplineGenerator.Splines.UseRadius)
            {
                cache.RadiusBuffer.SetResource(SplineGenerator.Splines.RadiusBuffer.ShaderView);
                cache.BuildSplinesRadiusPass.Apply(context);
            }
            else
            {
                cache.BuildSplinesPass.Apply(context);
            }


            // Initial counts of 0 reset the position and index buffer counters, while -1 keeps the
            // normals buffer's counter.
            context.Context.OutputMerger.SetUnorderedAccessViews(1,
                new UnorderedAccessView[] {
                positionBuffer.UnorderedView,
                normalsBuffer.UnorderedView,
                indexBuffer.UnorderedView },
                new int[] { 0, -1, 0 });

            // Draws only after every binding and the pass apply are in place; the bound UAVs
            // receive the generated data.
            SplineGenerator.Splines.Geometry.Draw(context);

            // Reapplies the render target stack, replacing the output bindings set above.
            context.RenderTargetStack.Apply();
        }

        #region IComputeGeometryInitializer
        private DX11StructuredBuffer positionBuffer;
        private DX11StructuredBuffer normalsBuffer;

        public void InitializeVertices(RenderContext context, 
            DX11StructuredBuffer positionBuffer, 
            DX11StructuredBuffer normalsBuffer, 
            Func<StructuredGeometry> updateVertexArgAction)
        {
            // Only cached here; the draw runs from InitializeIndices once the index buffer is
            // known.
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
        /// Adds no semantics to other effects.
        /// </summary>
        public void PushSemantics(EffectInstance effect)
        {

        }
        #endregion

        public class Prop
        {
            public Prop()
            {
                // Defaults are a factor of 0.015625 (1 after scaling by 64), a radius of 0.1, one
                // vertex and 16 control points per spline.
                this.TesselationFactor = 0.015625f;
                this.Radius = 0.1f;
                this.VertexPerSpline = 1;
                this.ControlPointPerSpline = 16;
            }
            public float TesselationFactor { get; set; }
            public float Radius { get; set; }
            public int VertexPerSpline { get; set; }
            public int ControlPointPerSpline { get; set; }
        }
    }
}
