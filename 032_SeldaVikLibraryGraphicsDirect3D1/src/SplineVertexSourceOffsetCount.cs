/*
 * Draws splines whose layout is described by separate offset and count buffers, under a single
 * world matrix, as one point-list draw. Like the other spline source, Self stores the parameters
 * and views and returns the object itself. CheckPixelMaterialOptions records the negotiated
 * features in options, and Prepare uploads the fetch constants, binds everything to the geometry
 * stage, picks the Offset pipeline and draws. With only one transform there is no per-object id
 * buffer, and Clean removes the read views after rendering. Self and CheckPixelMaterialOptions
 * must both run before Prepare, because it reads the fetch and options state they leave behind.
 */
using SeldaVik.Core;
using SeldaVik.Core.Attributes;
using SeldaVik.Core.Collections;
using SeldaVik.Core.Graphics;
using SeldaVik.Core.Graphics.RenderPipeline;

using SeldaVik.Runtime.Attributes;
using SeldaVik.Core.IO;
using SharpDX;
using System;
using System.Runtime.CompilerServices;


using SeldaVik.Graphics.Direct3D11;
using SeldaVik.Graphics.Direct3D11.LayerRenderer;
using SeldaVik.Graphics.Direct3D11.SceneRenderer;
namespace SeldaVik.Library.Graphics.Direct3D11
{
    [ServiceImporter]
    public class SplineVertexSourceOffsetCount : IDirect3D11VertexSource, IDisposable
    {
        private Direct3D11GraphicsDevice graphicsDevice;
        /// <summary>
        /// Holds the cbFetch contents at constant slot 0 for the vertex and geometry stages.
        /// </summary>
        private DynamicConstantBuffer fetchBuffer;

        /// <summary>
        /// Taken from the device's shader collection factory and returned to it in Dispose.
        /// </summary>
        private SplineVertexFetchShaders vertexFetchShaders;

        private StructuredBufferReadView positionBuffer;
        private StructuredBufferReadView colorBuffer;
        private StructuredBufferReadView offsetBuffer;
        private StructuredBufferReadView countBuffer;
        private Texture1dReadView radiusTexture;

        /// <summary>
        /// The single world matrix applied to every spline, set in Prepare just before the draw.
        /// </summary>
        private Matrix transform;
        private int splineCount;

        /// <summary>
        /// Copied as a whole into fetchBuffer in Prepare, so its layout is the constant buffer's
        /// layout.
        /// </summary>
        private cbFetch fetch;

        /// <summary>
        /// Filled by CheckPixelMaterialOptions and used for pipeline selection in Prepare.
        /// </summary>
        private GeometryRendererOptions options;

        public SplineVertexSourceOffsetCount(Direct3D11GraphicsDevice graphicsDevice)
        {
            if (graphicsDevice == null)
                throw new ArgumentNullException("graphicsDevice");

            this.graphicsDevice = graphicsDevice;
            fetchBuffer = this.graphicsDevice.ResourceFactory.CreateDynamicConstantBuffer<cbFetch>();

            vertexFetchShaders = graphicsDevice.ShaderCollectionFactory.CreateShaderCollection<SplineVertexFetchShaders>(SchaderCollectionStorage.Default);
        }

        public void Dispose()
        {
            graphicsDevice.ShaderCollectionFactory.Release(vertexFetchShaders);
            Core.Utilities.SafeDispose(ref fetchBuffer);
        }
        [Metadata("flt.library.graphics.direct3d11.verterxsources.splineoffset",
            "SplineOffsetVertexSource",
            "Direct3D11",
            Author = "daldetro",
            SubCategory = "",
            Help = "")]
        [Operator(false)]
        public IDirect3D11VertexSource Self(
            int splineCount,
            int vertexPerSpline,
            int controlPointPerSpline,
            float tesselationFactor,
            float radius,
            Matrix transform,
            StructuredBufferReadView positionBuffer,
            StructuredBufferReadView offsetBuffer,
            StructuredBufferReadView countBuffer,
            StructuredBufferReadView colorBuffer,
            Texture1dReadView radiusTexture
            )
        {


            // Self only records its inputs; the GPU sees them when Prepare runs.
            this.splineCount = splineCount;

            this.fetch.ControlPointPerSpline = (float)controlPointPerSpline;
            this.fetch.Radius = radius;
            this.fetch.TesselationFactor = tesselationFactor;
            this.fetch.VertexPerSpline = vertexPerSpline;
            // The color buffer's element count, or 0 when no color buffer is connected.
            this.fetch.ColorCount = colorBuffer != null ? colorBuffer.ElementCount : 0;

            this.positionBuffer = positionBuffer;
            this.colorBuffer = colorBuffer;
            this.radiusTexture = radiusTexture;
            this.transform = transform;
            this.countBuffer = countBuffer;
            this.offsetBuffer = offsetBuffer;
            return this;
        }


        public void Prepare(RenderLayerContext layerContext, PixelShaderResource pixelShader)
        {
            var graphicsContext = layerContext.GraphicsContext;

            // Uploaded on every Prepare, so the latest values from Self are used.
            graphicsContext.WriteConstantBuffer(fetchBuffer, ref fetch);


            graphicsContext.ResourceBindings.AttachConstantBuffer(
                fetchBuffer, 0,
                    ResourceBindingStageFlags.Vertex |
                    ResourceBindingStageFlags.Geometry);


            // Read views in this method use geometry-stage slots 0 (positions), 1 (radius
            // texture), 3 (colors), 4 (offsets) and 5 (counts).
            graphicsContext.ResourceBindings.AttachBufferReadView(
                positionBuffer, 0,
                    ResourceBindingStageFlags.Geometry);

            graphicsContext.ResourceBindings.AttachBufferReadView(
                colorBuffer, 3,
                    ResourceBindingStageFlags.Geometry);


            graphicsContext.ResourceBindings.AttachTextureReadView(
               radiusTexture, 1,
                    ResourceBindingStageFlags.Geometry);

            graphicsContext.ResourceBindings.AttachSampler(
                graphicsDevice.RenderStates.Sampler.GetState(SamplerStatePreset.LinearClamp),
                        0,
                        ResourceBindingStageFlags.Geometry);


            graphicsContext.ResourceBindings.AttachBufferReadView(
                offsetBuffer, 4,
                    ResourceBindingStageFlags.Geometry);


            graphicsContext.ResourceBindings.AttachBufferReadView(
                countBuffer, 5,
                    ResourceBindingStageFlags.Geometry);

            // Only the radius texture varies the pipeline here.
            bool radiusTextureEnabled = radiusTexture != null;

            layerContext.SetWorldMatrix(graphicsContext, ref this.transform);

            // The first flag, which the other spline source sets from whether a radius buffer is
            // present, is always false for this source.
            var pipeline = vertexFetchShaders.GetPipeline_Offset(false, radiusTextureEnabled, options, pixelShader);

            graphicsContext.SetPipelineState(pipeline);

            // No vertex buffer is read; the points are generated by the draw and the bound buffers
            // supply the data.
            graphicsContext.AttachNullLayout(SharpDX.Direct3D.PrimitiveTopology.PointList);

            // A single draw covers all splines. For example, 8 splines of 32 vertices give 256
            // points.
            graphicsContext.DrawPoints(this.splineCount * this.fetch.VertexPerSpline, 0);
        }

        public void Clean(RenderLayerContext layerContext)
        {
            // Detaches the geometry-stage read views bound in Prepare, starting at slot 0.
            layerContext.GraphicsContext.ResourceBindings.DetachResourceReadViews(0, 6,
                    ResourceBindingStageFlags.Geometry);
        }

        /// <summary>
        /// Same field layout as the constants of the per-transform spline source.
        /// </summary>
        struct cbFetch
        {
            public float TesselationFactor;
            public int VertexPerSpline;
            public float ControlPointPerSpline;
            public float Radius;
            public int ColorCount;
        }

        public bool CheckPixelMaterialOptions(ref PixelMaterialOptions pixelMaterialOptions, out VertexSourceResult result)
        {


            // Normals and world positions are required and tangent space is never offered. Texture
            // coordinates and object ids are optional, and vertex color is optional only when a
            // color buffer is connected.
            VertexSourceOptions vertexSourceOptions = new VertexSourceOptions();
            vertexSourceOptions.NormalVector = FeatureRequirement.Required;
            vertexSourceOptions.TangentSpace = FeatureRequirement.Disabled;
            vertexSourceOptions.TextureCoordinates = FeatureRequirement.Optional;
            vertexSourceOptions.VertexColor = (this.colorBuffer != null) ? FeatureRequirement.Optional : FeatureRequirement.Disabled;
            vertexSourceOptions.WorldPosition = FeatureRequirement.Required;
            vertexSourceOptions.ObjectId = FeatureRequirement.Optional;

            // Options are overwritten from the match result whether or not matching succeeds; the
            // bool tells the caller which case occurred.
            var success = vertexSourceOptions.TryMatchPipeline(ref pixelMaterialOptions, out result);

            options.DepthOnlyRendering = false;
            options.TexturingEnabled = result.TextureCoordinates;
            options.NormalMappingEnabled = result.TangentSpace;
            options.ShadingModel = pixelMaterialOptions.ShadingModel;
            options.TesselationEnabled = false;
            options.SourceProvidesColor = result.VertexColor;
            options.ObjectIdEnabled = result.ObjectId;

            return success;
        }
    }

}
