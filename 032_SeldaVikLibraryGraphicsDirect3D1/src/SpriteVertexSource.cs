/*
 * Draws sprites as points whose positions, optional colors, radii and custom ids come from
 * structured buffers bound to the vertex stage. Self stores the counts, base color, radius and
 * views and returns the object itself. CheckPixelMaterialOptions records the negotiated features
 * in options. Prepare uploads the fetch constants, binds the buffers that are present, selects a
 * pipeline based on which optional buffers exist, and issues one point draw per transform. Each
 * draw writes a starting object id, so ids run on from one transform to the next.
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
using SharpDX.Direct3D11;

namespace SeldaVik.Library.Graphics.Direct3D11
{
    [ServiceImporter]
    public class SpriteVertexSource : IDirect3D11VertexSource, IDisposable
    {
        private Direct3D11GraphicsDevice graphicsDevice;
        /// <summary>
        /// Holds the cbFetch contents at constant slot 0 for the vertex and geometry stages.
        /// </summary>
        private DynamicConstantBuffer fetchBuffer;
        /// <summary>
        /// A single int holding the first object id of the current transform's sprites.
        /// </summary>
        private DynamicConstantBuffer objectIdBuffer;

        /// <summary>
        /// Taken from the device's shader collection factory and handed back to it in Dispose.
        /// </summary>
        private SpriteVertexFetchShaders vertexFetchShaders;

        private StructuredBufferReadView positionBuffer;
        private StructuredBufferReadView colorBuffer;
        private StructuredBufferReadView radiusBuffer;
        /// <summary>
        /// Optional custom id buffer; its presence selects a different vertex fetcher in Prepare.
        /// </summary>
        private StructuredBufferReadView customId;
        /// <summary>
        /// Each slice produces one draw of spriteCount points.
        /// </summary>
        private Spread<Matrix> transforms;
        private int spriteCount;

        /// <summary>
        /// Copied whole into fetchBuffer in Prepare, so its layout defines the constant buffer.
        /// </summary>
        private cbFetch fetch;

        /// <summary>
        /// Filled by CheckPixelMaterialOptions and used by the fetcher selection in Prepare.
        /// </summary>
        private GeometryRendererOptions options;

        public SpriteVertexSource(Direct3D11GraphicsDevice graphicsDevice)
        {
            if (graphicsDevice == null)
                throw new ArgumentNullException("graphicsDevice");

            this.graphicsDevice = graphicsDevice;

            fetchBuffer = this.graphicsDevice.ResourceFactory.CreateDynamicConstantBuffer<cbFetch>();

            vertexFetchShaders = graphicsDevice.ShaderCollectionFactory.CreateShaderCollection<SpriteVertexFetchShaders>(SchaderCollectionStorage.Default);

            objectIdBuffer = this.graphicsDevice.ResourceFactory.CreateDynamicConstantBuffer<int>();
        }

        public void Dispose()
        {
            graphicsDevice.ShaderCollectionFactory.Release(vertexFetchShaders);
            Core.Utilities.SafeDispose(ref fetchBuffer);
            Core.Utilities.SafeDispose(ref objectIdBuffer);

        }
        [Metadata("flt.library.graphics.direct3d11.verterxsources.sprtie",
            "SpriteVertexSource",
            "Direct3D11",
            Author = "daldetro",
            SubCategory = "",
            Help = "")]
        [Operator(false)]
        public IDirect3D11VertexSource Self(
            int spriteCount,
            int colorCount,
            int sizeCount,
            [Default(1f)] float radius,
            Color4 baseColor,
            Spread<Matrix> transform,
            StructuredBufferReadView positionBuffer,
            StructuredBufferReadView colorBuffer,
            StructuredBufferReadView radiusBuffer,
            StructuredBufferReadView customIdBuffer
            )
        {
            this.spriteCount = spriteCount;
            // The Color4 is cast to Vector4 so the constant buffer holds it as four floats.
            this.fetch.baseColor = (Vector4)baseColor;
            this.fetch.spriteRadius = radius;
            this.fetch.ColorCount = colorCount;
            this.fetch.SizeCount = sizeCount;
            // This assignment follows the one from colorCount, so ColorCount ends up as the color
            // buffer's element count, or 0 without a color buffer.
            this.fetch.ColorCount = colorBuffer != null ? colorBuffer.ElementCount : 0;
            this.positionBuffer = positionBuffer;
            this.colorBuffer = colorBuffer;
            this.radiusBuffer = radiusBuffer;
            transforms = transform;
            customId = customIdBuffer;
            return this;
        }

        public void Prepare(RenderLayerContext layerContext, PixelShaderResource pixelShader)
        {
            var graphicsContext = layerContext.GraphicsContext;

            graphicsContext.WriteConstantBuffer(fetchBuffer, ref fetch);


            graphicsContext.ResourceBindings.AttachConstantBuffer(
                fetchBuffer, 0,
                    ResourceBindingStageFlags.Geometry | ResourceBindingStageFlags.Vertex);

            // Unlike the spline sources, the object id buffer is read by the vertex stage.
            graphicsContext.ResourceBindings.AttachConstantBuffer(
                 objectIdBuffer, 1,
                    ResourceBindingStageFlags.Vertex);


            // Positions are always bound at vertex slot 0. Colors, radii and custom ids are bound
            // at slots 1, 2 and 3 only when present.
            graphicsContext.ResourceBindings.AttachBufferReadView(
                positionBuffer, 0,
                    ResourceBindingStageFlags.Vertex);
            if (colorBuffer != null)
            {
                graphicsContext.ResourceBindings.AttachBufferReadView(
                    colorBuffer, 1,
                        ResourceBindingStageFlags.Vertex);
            }

            if (radiusBuffer != null)
            {
                graphicsContext.ResourceBindings.AttachBufferReadView(
                    radiusBuffer, 2,
                        ResourceBindingStageFlags.Vertex);
            }
            if (customId != null)
            {
                graphicsContext.ResourceBindings.AttachBufferReadView(
                    customId, 3,
                        ResourceBindingStageFlags.Vertex);
            }

            // The pipeline variant depends on whether custom id and radius buffers exist, plus the
            // options negotiated in CheckPixelMaterialOptions.
            var pipeline = vertexFetchShaders.GetVertexfetcher(this.customId != null, this.radiusBuffer != null, this.options, pixelShader);

            graphicsContext.SetPipelineStateRef(ref pipeline);

            // A null layout with a point list means each point is a sprite index, and the shader
            // fetches its data from the bound buffers.
            graphicsContext.AttachNullLayout(SharpDX.Direct3D.PrimitiveTopology.PointList);

            // One draw per transform slice; an empty transform spread draws nothing.
            for (int i = 0; i < this.transforms.SliceCount; i++)
            {
                layerContext.SetWorldMatrix(graphicsContext, ref transforms.GetSliceRef(i));

                // Ids continue across transforms. With spriteCount 100, the transform at i = 1
                // starts at id 100.
                graphicsContext.WriteConstantBuffer(objectIdBuffer, i * this.spriteCount);
                // One point per sprite.
                graphicsContext.DrawPoints(this.spriteCount, 0);
            }
        }

        public void Clean(RenderLayerContext layerContext)
        {
            // Detaches read views for both the vertex and geometry stages, starting at slot 0.
            layerContext.GraphicsContext.ResourceBindings.DetachResourceReadViews(0, 4,
                    ResourceBindingStageFlags.Geometry | ResourceBindingStageFlags.Vertex);
        }

        /// <summary>
        /// Constants for the sprite fetch shaders, uploaded in Prepare.
        /// </summary>
        struct cbFetch
        {
            public Vector4 baseColor;
            public float spriteRadius;
            public int ColorCount;
            public int SizeCount;
        }

        public bool CheckPixelMaterialOptions(ref PixelMaterialOptions pixelMaterialOptions, out VertexSourceResult result)
        {


            // Normals and world positions are required, tangent space is never offered, and
            // texture coordinates are optional. Vertex color is optional only when a color buffer
            // is connected.
            VertexSourceOptions vertexSourceOptions = new VertexSourceOptions();
            vertexSourceOptions.NormalVector = FeatureRequirement.Required;
            vertexSourceOptions.TangentSpace = FeatureRequirement.Disabled;
            vertexSourceOptions.TextureCoordinates = FeatureRequirement.Optional;
            vertexSourceOptions.VertexColor = (this.colorBuffer != null) ? FeatureRequirement.Optional : FeatureRequirement.Disabled;
            vertexSourceOptions.WorldPosition = FeatureRequirement.Required;
            // ObjectId depends on the object id buffer created in the constructor, not on the
            // custom id buffer.
            vertexSourceOptions.ObjectId = ((this.objectIdBuffer != null) ? FeatureRequirement.Optional : FeatureRequirement.Disabled);

            // Options are written from the match result even when matching fails; the returned
            // bool reports success.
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
