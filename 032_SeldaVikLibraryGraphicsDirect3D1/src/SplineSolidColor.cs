/*
 * Draws tessellated splines once per transform slice, in one unlit color or with colors from a
 * structured buffer. SolidColor copies the spline layout and radius into the cbFetch struct and
 * stores the buffers. Draw later uploads that struct to the hull and domain stages and binds
 * positions, colors and the optional radius texture to the domain stage. It then issues a
 * patch-list draw, while the material color goes to the pixel stage. The constructor creates two
 * constant buffers and two shader collections, and Dispose frees them.
 */
namespace SeldaVik.Library.Graphics.Direct3D11
{
    using System;
    using System.Runtime.InteropServices;
    using SharpDX;
    using SharpDX.Direct3D;
    using SharpDX.Direct3D11;

    using SeldaVik.Core.Graphics;
    using SeldaVik.Core.Maths;
    using SeldaVik.Core.Graphics.Lights;
    using SeldaVik.Core.Collections;
    using SeldaVik.Core.Attributes;
    using SeldaVik.Runtime.Attributes;
    using SeldaVik.Graphics.Direct3D11;
    using SeldaVik.Graphics.Direct3D11.SceneRenderer;
    using SeldaVik.Graphics.Direct3D11.LayerRenderer;

    [ServiceImporter]
    public class SplineSolidColor : IDisposable
    {
        Direct3D11GraphicsDevice graphicsDevice;
        DynamicConstantBuffer materialBuffer;
        DynamicConstantBuffer fetchBuffer;
        SplineVertexFetchShaders splineFetch;
        UnlitShaders pixelData;
        /// <summary>
        /// Per-call spline settings, filled by SolidColor and uploaded whole to fetchBuffer in
        /// Draw.
        /// </summary>
        cbFetch fect;

        StructuredBufferReadView positionBuffer;
        StructuredBufferReadView colorBuffer;
        Texture1dReadView radiusTexture;
        Spread<Matrix> transforms;
        Color4 color;
        int splineCount;
        bool flatNormals;
        bool disableFaceCulling;
        bool flipNormals;

        public SplineSolidColor(Direct3D11GraphicsDevice graphicsDevice)
        {
            if (graphicsDevice == null) throw new ArgumentNullException(nameof(graphicsDevice));

            this.graphicsDevice = graphicsDevice;

            // Each buffer is sized from its struct type, so cbFetch's layout sets what the hull
            // and domain shaders receive.
            fetchBuffer = this.graphicsDevice.ResourceFactory.CreateDynamicConstantBuffer<cbFetch>();
            materialBuffer = this.graphicsDevice.ResourceFactory.CreateDynamicConstantBuffer<Color4>();

            splineFetch = graphicsDevice.ShaderCollectionFactory.CreateShaderCollection<SplineVertexFetchShaders>(SchaderCollectionStorage.Default);
            pixelData = graphicsDevice.ShaderCollectionFactory.CreateShaderCollection<UnlitShaders>(SchaderCollectionStorage.Default);
        }

        public void Dispose()
        {
            SeldaVik.Core.Utilities.SafeDispose(ref materialBuffer);
            SeldaVik.Core.Utilities.SafeDispose(ref fetchBuffer);

            graphicsDevice.ShaderCollectionFactory.Release(splineFetch);
            graphicsDevice.ShaderCollectionFactory.Release(pixelData);
        }

        #region OperatorNode Node
        [MetadataAttribute
        (
            "flt.library.graphics.direct3d11.forward.splinesolidcolor",
            "SplineSolidColor",
            "Direct3D11",
            SubCategory = "RenderLayers",
            Author = "daldetro",
            Help = ""
        )]
        [OperatorAttribute(false)]
        public RenderLayerItem SolidColor
        (
            int splineCount,
            int vertexPerSpline,
            int controlPointPerSpline,
            float tesselationFactor,
            float radius,
            StructuredBufferReadView positionBuffer,
            StructuredBufferReadView colorBuffer,
            Texture1dReadView radiusTexture,
            Spread<Matrix> transforms,
            [DefaultAttribute(1f)] Color4 color,
            bool flatNormals,
            bool disableFaceCulling,
            bool flipNormals
        )
        {
            this.splineCount = splineCount;
            this.fect.ControlPointPerSpline = controlPointPerSpline;
            this.fect.Radius = radius;
            this.fect.TesselationFactor = tesselationFactor;
            this.fect.VertexPerSpline = vertexPerSpline;
            // ColorCount is 0 when there is no color buffer and otherwise that buffer's element
            // count.
            this.fect.ColorCount = colorBuffer != null ? colorBuffer.ElementCount : 0;
            this.positionBuffer = positionBuffer;
            this.colorBuffer = colorBuffer;
            this.radiusTexture = radiusTexture;
            this.transforms = transforms;
            this.color = color;

            this.flatNormals = flatNormals;
            this.disableFaceCulling = disableFaceCulling;
            this.flipNormals = flipNormals;

            return RenderLayerItem.Command("Solid Color", Draw);
        }
        #endregion

        void Draw(RenderLayerContext layerContext)
        {
            int transformSlices = transforms.SliceCount;

            var whiteTexture = graphicsDevice.DefaultTextures.WhiteTexture;

            Direct3D11GraphicsContext ctx = layerContext.GraphicsContext;

            // The material color goes to pixel slot 0 with a LinearClamp sampler. These bindings
            // are set on each Draw, before any spline is drawn.
            ctx.ResourceBindings.AttachConstantBuffer(materialBuffer, 0, ResourceBindingStageFlags.Pixel);
            ctx.WriteConstantBuffer(materialBuffer, ref color);

            ctx.ResourceBindings.AttachSampler(graphicsDevice.RenderStates.Sampler.GetState(SamplerStatePreset.LinearClamp), 0, ResourceBindingStageFlags.Pixel);

            // The same cbFetch data is visible to the hull and domain stages at slot 0. The domain
            // stage also reads positions at slot 0, the radius texture at slot 1 and colors at
            // slot 3, sampled with PointClamp.
            ctx.ResourceBindings.AttachConstantBuffer(fetchBuffer, 0, ResourceBindingStageFlags.Hull | ResourceBindingStageFlags.Domain);
            ctx.WriteConstantBuffer(fetchBuffer, ref fect);
            ctx.ResourceBindings.AttachBufferReadView(positionBuffer, 0, ResourceBindingStageFlags.Domain);
            ctx.ResourceBindings.AttachBufferReadView(colorBuffer, 3, ResourceBindingStageFlags.Domain);
            ctx.ResourceBindings.AttachTextureReadView(radiusTexture, 1, ResourceBindingStageFlags.Domain);

            ctx.ResourceBindings.AttachSampler(graphicsDevice.RenderStates.Sampler.GetState(SamplerStatePreset.PointClamp), 0, ResourceBindingStageFlags.Domain);

            // Drawing needs a position buffer, and without one only the bindings above take
            // effect.
            if (positionBuffer != null)
            {
                // NoCull is set directly on the underlying DeviceContext and undone by
                // RestoreState after the loop, so it covers every transform slice.
                if (disableFaceCulling)
                {
                    var breakfaceCullingState = graphicsDevice.RenderStates.Rasterizer.GetState(RasterizerStatePreset.NoCull);
                    ((DeviceContext)layerContext.GraphicsContext).Rasterizer.State = breakfaceCullingState;
                }

                for (int i = 0; i < transformSlices; i++)
                {
                    // The options fix unlit shading with texturing, normal mapping and
                    // tessellation flags off. They turn on source colors when a color buffer
                    // exists.
                    GeometryRendererOptions options = default(GeometryRendererOptions);
                    options.NormalMappingEnabled = false;
                    options.FlipNormals = flipNormals;
                    options.TesselationEnabled = false;
                    options.ShadingModel = ShadingModel.Unlit;
                    options.FlatNormalsEnabled = flatNormals;
                    options.TexturingEnabled = false;
                    options.SourceProvidesColor = colorBuffer != null;

                    PipelineState pipelineState;
                    bool useRadiusMapping = radiusTexture != null;

                    // The pixel shader variant follows whether colors come from the buffer.
                    var pixelShader = pixelData.GetShader(options.SourceProvidesColor);

                    if (options.SourceProvidesColor)
                    {
                        pipelineState = splineFetch.GetPipeline_Grid_Fixed(false, useRadiusMapping, options, pixelShader);
                    }
                    else
                    {
                        pipelineState = splineFetch.GetPipeline_Grid_Fixed(false, useRadiusMapping, options, pixelShader);
                    }

                    ctx.SetPipelineState(pipelineState);

                    // In the shadow map phase, the pixel shader is switched off after the pipeline
                    // is set, so the pipeline's own pixel shader is not used.
                    if (layerContext.RenderPhase == RenderPhaseType.ShadowMap)
                    {
                        ctx.DisablePixelShader();
                    }

                    layerContext.SetWorldMatrix(ctx, ref transforms.GetSliceRef(i));

                    // Each point is one patch with a single control point, which the hull and
                    // domain stages expand.
                    ctx.SetPrimitiveTopology(PrimitiveTopology.PatchListWith1ControlPoints);

                    // One point per spline vertex: 4 splines with 32 vertices each issue 128
                    // points, repeated for each transform slice.
                    ctx.DrawPoints(splineCount * fect.VertexPerSpline, 0);
                }

                if(disableFaceCulling)
                    ctx.RestoreState();

                // Read views on the domain and pixel stages are detached from slot 0 onward, so
                // the spline buffers are not left bound for later draws.
                ctx.ResourceBindings.DetachResourceReadViews(0, 4, ResourceBindingStageFlags.Domain);
                ctx.ResourceBindings.DetachResourceReadViews(0, 5, ResourceBindingStageFlags.Pixel);
            }
        }

        #region private inner types
        /// <summary>
        /// Sequential layout keeps the declared field order, so the bytes written to fetchBuffer
        /// follow that order. The five 4-byte fields make 20 bytes.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        struct cbFetch
        {
            public float TesselationFactor;
            public int VertexPerSpline;
            public float ControlPointPerSpline;
            public float Radius;
            public int ColorCount;
        }
        #endregion
    }
}
