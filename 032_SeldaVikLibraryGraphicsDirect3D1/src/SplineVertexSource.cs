/*
 * Feeds spline geometry to a Direct3D 11 layer renderer without any vertex buffer. Self stores the
 * spline parameters and GPU views and returns the object itself. CheckPixelMaterialOptions matches
 * vertex features against the pixel material and records the result in options. Prepare uploads
 * the fetch constants, binds the views to the geometry stage, selects a pipeline and issues one
 * point-list draw per transform, and Clean detaches the read views again. Because Prepare consumes
 * the fetch struct written by Self and the options written by CheckPixelMaterialOptions, both must
 * have run before Prepare.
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
    public class SplineVertexSource :IDirect3D11VertexSource, IDisposable
    {
        private Direct3D11GraphicsDevice graphicsDevice;
        /// <summary>
        /// Holds the cbFetch contents, bound at constant slot 0 for the vertex and geometry stages.
        /// </summary>
        private DynamicConstantBuffer fetchBuffer;
        /// <summary>
        /// A single int, rewritten before each draw with the first object id for that transform's
        /// splines.
        /// </summary>
        private DynamicConstantBuffer objectIdBuffer;

        /// <summary>
        /// Obtained from the device's shader collection factory and handed back to it in Dispose
        /// rather than disposed directly.
        /// </summary>
        private SplineVertexFetchShaders vertexFetchShaders;

        private StructuredBufferReadView positionBuffer;
        private StructuredBufferReadView colorBuffer;
        private StructuredBufferReadView radiusBuffer;
        private StructuredBufferReadView elementCountBuffer;
        private Texture1dReadView radiusTexture;
        private Spread<Matrix> transforms;
        /// <summary>
        /// Splines drawn per transform; multiplied by VertexPerSpline to get the point count of
        /// each draw.
        /// </summary>
        private int splineCount;

        /// <summary>
        /// Copied as a whole into fetchBuffer in Prepare, so its field order and types define the
        /// constant buffer layout.
        /// </summary>
        private cbFetch fetch;

        /// <summary>
        /// Written by CheckPixelMaterialOptions and passed to pipeline selection in Prepare.
        /// </summary>
        private GeometryRendererOptions options;

        public SplineVertexSource(Direct3D11GraphicsDevice graphicsDevice)
        {
            if (graphicsDevice == null)
                throw new ArgumentNullException("graphicsDevice");

            this.graphicsDevice = graphicsDevice;

            fetchBuffer = this.graphicsDevice.ResourceFactory.CreateDynamicConstantBuffer<cbFetch>();

            vertexFetchShaders = graphicsDevice.ShaderCollectionFactory.CreateShaderCollection<SplineVertexFetchShaders>(SchaderCollectionStorage.Default);

            objectIdBuffer = this.graphicsDevice.ResourceFactory.CreateDynamicConstantBuffer<int>();
        }

        public void Dispose()
        {
            graphicsDevice.ShaderCollectionFactory.Release(vertexFetchShaders);
            Core.Utilities.SafeDispose(ref fetchBuffer);
            Core.Utilities.SafeDispose(ref objectIdBuffer);
        }
        [Metadata("flt.library.graphics.direct3d11.verterxsources.spline",
            "SplineVertexSource",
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
            Spread<Matrix> transform,
            StructuredBufferReadView positionBuffer,
            StructuredBufferReadView colorBuffer,
            StructuredBufferReadView radiusBuffer,
            StructuredBufferReadView elementCountBuffer,
            Texture1dReadView radiusTexture
            )
        {


            // Self only records its inputs; nothing reaches the GPU until Prepare uploads fetch
            // and binds these views.
            this.splineCount = splineCount;
            // The control point count is stored as a float in the constant buffer, while
            // VertexPerSpline stays an int.
            this.fetch.ControlPointPerSpline = (float)controlPointPerSpline;
            this.fetch.Radius = radius;
            this.fetch.TesselationFactor = tesselationFactor;
            this.fetch.VertexPerSpline = vertexPerSpline;
            // Taken from the color buffer's element count, or 0 when no color buffer is connected.
            this.fetch.ColorCount = colorBuffer != null ? colorBuffer.ElementCount : 0;

            this.positionBuffer = positionBuffer;
            this.colorBuffer = colorBuffer;
            this.elementCountBuffer = elementCountBuffer;
            this.radiusTexture = radiusTexture;
            this.radiusBuffer = radiusBuffer;

            transforms = transform;


            // Returning this makes the node's output the very object on which the layer renderer
            // later calls Prepare and Clean.
            return this;
        }

        public void Prepare(RenderLayerContext layerContext, PixelShaderResource pixelShader)
        {
            var graphicsContext = layerContext.GraphicsContext;

            // The constants are uploaded on every Prepare, so values set by Self since the last
            // frame take effect here.
            graphicsContext.WriteConstantBuffer(fetchBuffer, ref fetch);


            graphicsContext.ResourceBindings.AttachConstantBuffer(
                fetchBuffer, 0,
                    ResourceBindingStageFlags.Vertex |
                    ResourceBindingStageFlags.Geometry);

            // The object id buffer is visible only to the geometry stage, at constant slot 1.
            graphicsContext.ResourceBindings.AttachConstantBuffer(
                 objectIdBuffer, 1,
                    ResourceBindingStageFlags.Geometry);


            // Read views in this method use geometry-stage slots 0 (positions), 1 (radius
            // texture), 3 (colors), 5 (element counts) and 6 (radius buffer). Clean detaches that
            // stage's views starting at slot 0.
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
               radiusBuffer, 6,
                    ResourceBindingStageFlags.Geometry);

            // These two null checks choose the shader variant, together with the element count
            // buffer check below.
            bool texturingEnabled = this.radiusTexture != null;
            bool radiusBufferEnabled = this.radiusBuffer != null;

            // The presence of an element count buffer decides between the Count and Fixed pipeline
            // variants. Slot 5 is bound only in the Count case.
            if (this.elementCountBuffer != null)
            {
                graphicsContext.ResourceBindings.AttachBufferReadView(
                        elementCountBuffer, 5,
                            ResourceBindingStageFlags.Geometry);

                var pipeline = vertexFetchShaders.GetPipeline_Grid_Count(radiusBufferEnabled, texturingEnabled, this.options, pixelShader);

                graphicsContext.SetPipelineState(pipeline);
            }
            else
            {

                var pipeline = vertexFetchShaders.GetPipeline_Grid_Fixed(radiusBufferEnabled, texturingEnabled, this.options, pixelShader);

                graphicsContext.SetPipelineState(pipeline);
            }

            // A null layout with a point-list topology means no vertex buffer is read; the draw's
            // points rely on the buffers bound above.
            graphicsContext.AttachNullLayout(SharpDX.Direct3D.PrimitiveTopology.PointList);

            // One draw per transform slice; an empty transform spread draws nothing.
            for (int i = 0; i < this.transforms.SliceCount; i++)
            {
                layerContext.SetWorldMatrix(graphicsContext, ref transforms.GetSliceRef(i));

                // Object ids continue across transforms. With splineCount 10, the transform at i =
                // 2 starts at id 20.
                graphicsContext.WriteConstantBuffer(objectIdBuffer, i * this.splineCount);
                // Points per draw equal splineCount times VertexPerSpline; for example, 10 splines
                // of 64 vertices give 640 points per transform.
                graphicsContext.DrawPoints(this.splineCount * this.fetch.VertexPerSpline, 0);
            }

        }

        /// <summary>
        /// Undoes the read-view bindings made in Prepare; constant buffers and the sampler are left
        /// attached.
        /// </summary>
        public void Clean(RenderLayerContext layerContext)
        {
            layerContext.GraphicsContext.ResourceBindings.DetachResourceReadViews(0, 7,
                    ResourceBindingStageFlags.Geometry);
        }

        public bool CheckPixelMaterialOptions(ref PixelMaterialOptions pixelMaterialOptions, out VertexSourceResult result)
        {


            // Normals and world positions are required, tangent space is never offered, and
            // texture coordinates and object ids are optional. Vertex color is optional only when
            // a color buffer was given to Self.
            VertexSourceOptions vertexSourceOptions = new VertexSourceOptions();
            vertexSourceOptions.NormalVector = FeatureRequirement.Required;
            vertexSourceOptions.TangentSpace = FeatureRequirement.Disabled;
            vertexSourceOptions.TextureCoordinates = FeatureRequirement.Optional;
            vertexSourceOptions.VertexColor = (this.colorBuffer != null) ? FeatureRequirement.Optional : FeatureRequirement.Disabled;
            vertexSourceOptions.WorldPosition = FeatureRequirement.Required;
            vertexSourceOptions.ObjectId = FeatureRequirement.Optional;

            // The options below are written from the match result even when matching fails; the
            // returned bool reports the outcome.
            var success = vertexSourceOptions.TryMatchPipeline(ref pixelMaterialOptions, out result);

            // Depth-only rendering and tessellation are always off for this source.
            options.DepthOnlyRendering = false;
            options.TexturingEnabled = result.TextureCoordinates;
            options.NormalMappingEnabled = result.TangentSpace;
            options.ShadingModel = pixelMaterialOptions.ShadingModel;
            options.TesselationEnabled = false;
            options.SourceProvidesColor = result.VertexColor;
            options.ObjectIdEnabled = result.ObjectId;
            return success;
        }

        /// <summary>
        /// Constants for the spline fetch shaders, uploaded to fetchBuffer in Prepare.
        /// </summary>
        struct cbFetch
        {
            public float TesselationFactor;
            public int VertexPerSpline;
            public float ControlPointPerSpline;
            public float Radius;
            public int ColorCount;
        }
    }

}
