/*
 * Draws one geometry whose vertex data comes from three externally supplied structured buffers:
 * positions, normals and texture coordinates. Prepare writes the tiling value, attaches the
 * geometry with no input layout, selects a fetch shader from the matched options, sets the world
 * matrix, binds the three buffers to vertex slots 0 to 2 and draws. Clean detaches those slots
 * afterwards. CheckPixelMaterialOptions must run first for options to reflect the matched
 * pipeline.
 */
using SeldaVik.Core;
using SeldaVik.Core.Attributes;
using SeldaVik.Core.Graphics;
using SeldaVik.Core.Graphics.RenderPipeline;
using SeldaVik.Core.Maths;
using SeldaVik.Graphics.Direct3D11;
using SeldaVik.Graphics.Direct3D11.LayerRenderer;
using SeldaVik.Graphics.Direct3D11.SceneRenderer;
using SeldaVik.Runtime.Attributes;
using SharpDX;
using SharpDX.Direct3D;
using System;

namespace SeldaVik.Library.Graphics.Direct3D11
{
    [ServiceImporter]
    public class IndexOnlyGeometrySource : IDirect3D11VertexSource, IVertexSource, IDisposable
    {
        public IndexOnlyGeometrySource(Direct3D11GraphicsDevice graphicsDevice)
        {
            if (graphicsDevice == null)
            {
                throw new ArgumentNullException(nameof(graphicsDevice));
            }

            this.graphicsDevice = graphicsDevice;
            // The constant buffer holds only a Vector2 tiling value; this source sends no object
            // id.
            this.texTilingBuffer = this.graphicsDevice.ResourceFactory.CreateDynamicConstantBuffer<Vector2>();
            this.vertexFetchShaders =
                this.graphicsDevice.ShaderCollectionFactory.CreateShaderCollection<BufferVertexFetchShaders>();
        }

        /// <summary>
        /// Takes single values rather than spreads, so one call describes one draw.
        /// </summary>
        [Metadata("flt.library.graphics.direct3d11.verterxsources.indexonlygeometry", "IndexOnlyVertexSource",
            "Direct3D11", SubCategory = "", Author = "daldetro", Help = "")]
        [Operator(false)]
        public IDirect3D11VertexSource Self(Geometry geometry, StructuredBufferReadView positionBuffer,
            StructuredBufferReadView normalBuffer, StructuredBufferReadView uvBuffer, Matrix transform,
            [Default(new float[] { 1f, 1f })] Vector2 textureTiling)
        {
            this.geometry = geometry;
            this.positionBuffer = positionBuffer;
            this.normalBuffer = normalBuffer;
            this.uvBuffer = uvBuffer;
            this.transform = transform;
            this.textureTiling = textureTiling;

            return this;
        }

        public void Prepare(RenderLayerContext layerContext, PixelShaderResource pixelShader)
        {
            // Nothing is bound or drawn without geometry or positions; the normal and uv buffers
            // are not checked and are bound as given.
            if (this.geometry == null || positionBuffer == null)
            {
                return;
            }

            Direct3D11GraphicsContext graphicsContext = layerContext.GraphicsContext;

            // Tiling is uploaded and bound to vertex slot 1 before the geometry is attached.
            graphicsContext.WriteConstantBuffer(texTilingBuffer, this.textureTiling);
            graphicsContext.ResourceBindings.AttachConstantBuffer(texTilingBuffer, 1,
                ResourceBindingStageFlags.Vertex);

            // With no input layout, vertices come from the structured buffers bound below.
            graphicsContext.AttachNullLayout(PrimitiveTopology.TriangleList);

            // The geometry attaches itself to the context before the pipeline state is set.
            geometry.Attach(graphicsContext);

            VertexShaderResource vertexFetcher = this.vertexFetchShaders.GetVertexfetcher(options);


            graphicsContext.SetPipelineState(PipelineState.VSPS(vertexFetcher, pixelShader));
            // Tiling is written and bound a second time after the pipeline state; both writes
            // carry the same value.
            graphicsContext.WriteConstantBuffer(texTilingBuffer, this.textureTiling);

            graphicsContext.ResourceBindings.AttachConstantBuffer(texTilingBuffer, 1,
                ResourceBindingStageFlags.Vertex);
            // Passes the stored transform by reference.
            layerContext.SetWorldMatrix(graphicsContext, ref transform);

            // Slot 0 positions, slot 1 normals, slot 2 texture coordinates; Clean clears the range
            // starting at 0 that covers these three.
            layerContext.GraphicsContext.ResourceBindings.AttachBufferReadView(positionBuffer, 0,
                ResourceBindingStageFlags.Vertex);
            layerContext.GraphicsContext.ResourceBindings.AttachBufferReadView(normalBuffer, 1,
                ResourceBindingStageFlags.Vertex);
            layerContext.GraphicsContext.ResourceBindings.AttachBufferReadView(uvBuffer, 2,
                ResourceBindingStageFlags.Vertex);

            // The geometry issues its draw with these buffers and the attached geometry in place.
            geometry.Draw(graphicsContext);
        }

        /// <summary>
        /// Undoes the three vertex read views bound in Prepare; it does not check whether Prepare
        /// returned early.
        /// </summary>
        public void Clean(RenderLayerContext layerContext)
        {
            layerContext.GraphicsContext.ResourceBindings.DetachResourceReadViews(0, 3,
                ResourceBindingStageFlags.Vertex);
        }

        /// <summary>
        /// Tangent space and object id are disabled here, so the match can only enable texturing.
        /// ObjectIdEnabled is never assigned by this method.
        /// </summary>
        public bool CheckPixelMaterialOptions(ref PixelMaterialOptions pixelMaterialOptions,
            out VertexSourceResult result)
        {
            VertexSourceOptions options = new VertexSourceOptions
            {
                NormalVector = FeatureRequirement.Required,
                TangentSpace = FeatureRequirement.Disabled,
                TextureCoordinates = FeatureRequirement.Optional,
                VertexColor = FeatureRequirement.Disabled,
                WorldPosition = FeatureRequirement.Required,
                ObjectId = FeatureRequirement.Disabled
            };

            bool found = RenderPipelineUtilities.TryMatchPipeline(ref options, ref pixelMaterialOptions, out result);

            this.options.DepthOnlyRendering = false;
            this.options.TexturingEnabled = result.TextureCoordinates;
            this.options.NormalMappingEnabled = result.TangentSpace;
            this.options.ShadingModel = pixelMaterialOptions.ShadingModel;
            this.options.TesselationEnabled = false;
            return found;
        }

        /// <summary>
        /// Releases the shader collection through its factory and disposes the constant buffer.
        /// </summary>
        public void Dispose()
        {
            graphicsDevice.ShaderCollectionFactory.Release(this.vertexFetchShaders);
            SeldaVik.Core.Utilities.SafeDispose(ref this.texTilingBuffer);
        }

        private Direct3D11GraphicsDevice graphicsDevice;
        private DynamicConstantBuffer texTilingBuffer;
        private BufferVertexFetchShaders vertexFetchShaders;
        private Geometry geometry;
        private StructuredBufferReadView positionBuffer;
        private StructuredBufferReadView normalBuffer;
        private StructuredBufferReadView uvBuffer;
        /// <summary>
        /// Single values stored by Self; Prepare uses them as they are.
        /// </summary>
        private Matrix transform;
        private Vector2 textureTiling;
        private GeometryRendererOptions options;
    }
}
