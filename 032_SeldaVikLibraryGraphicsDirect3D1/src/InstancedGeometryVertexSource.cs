/*
 * Draws one geometry many times in a single instanced call. Per-instance world transforms come
 * from a structured buffer bound to vertex slot 0, and one shared world matrix is set as well.
 * Self stores the inputs, CheckPixelMaterialOptions records which optional features the pipeline
 * match enabled, and Prepare uses those options to get both the binding context and the fetch
 * shader. The instance count comes either from the buffer's element count or from an explicit
 * value, and Clean detaches the buffer after the draw.
 */
using System.Runtime.InteropServices;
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
using System;

namespace SeldaVik.Library.Graphics.Direct3D11
{
    /// <summary>
    /// Provides instanced rendering of a single geometry, with the per instance
    /// world transforms read from a structured buffer.
    /// </summary>
    [ServiceImporter]
    public class InstancedGeometryVertexSource : IDirect3D11VertexSource, IVertexSource, IDisposable
    {
        /// <summary>
        /// Rejects a null device and creates the cbuf-sized constant buffer and the instanced fetch
        /// shader collection that Dispose releases.
        /// </summary>
        public InstancedGeometryVertexSource(Direct3D11GraphicsDevice graphicsDevice)
        {
            if (graphicsDevice == null)
            {
                throw new ArgumentNullException(nameof(graphicsDevice));
            }

            this.graphicsDevice = graphicsDevice;
            texTilingBuffer = this.graphicsDevice.ResourceFactory.CreateDynamicConstantBuffer<cbuf>();
            this.vertexFetchShaders =
                graphicsDevice.ShaderCollectionFactory.CreateShaderCollection<
                    WorldInstancedGeometryVertexFetchShaders>();
        }

        /// <summary>
        /// Passes the world transform buffer to this object that draws the incorporated
        /// single geometry.
        /// </summary>
        [Metadata("flt.library.graphics.direct3d11.verterxsources.instancedgeometry",
            "InstancedGeometry", "Direct3D11", SubCategory = "VertexSource", Author = "daldetro", Help = "")]
        [Operator(false)]
        public IDirect3D11VertexSource Self(Geometry geometry, Matrix worldTransform,
            StructuredBufferReadView worldBufferView, bool useBufferSizeForInstances, int startObjectId,
            int instanceCount, [Default(new float[] { 1f, 1f })] Vector2 textureTiling)
        {
            // Only stores the inputs; choosing between useBufferSizeForInstances and instanceCount
            // is left to Prepare.
            this.geometry = geometry;
            this.worldTransform = worldTransform;
            readView = worldBufferView;
            this.useBufferSizeForInstances = useBufferSizeForInstances;
            this.instanceCount = instanceCount;
            this.textureTiling = textureTiling;
            this.startObjectId = startObjectId;

            return this;
        }

        public void Prepare(RenderLayerContext layerContext, PixelShaderResource pixelShader)
        {
            Direct3D11GraphicsContext graphicsContext = layerContext.GraphicsContext;

            // The buffer first receives just the tiling value and is bound to vertex slot 1, even
            // if the geometry then fails to attach.
            graphicsContext.WriteConstantBuffer(texTilingBuffer, textureTiling);
            graphicsContext.ResourceBindings.AttachConstantBuffer(texTilingBuffer, 1,
                ResourceBindingStageFlags.Vertex);

            // Built from options, so CheckPixelMaterialOptions must have run for the binding to
            // match the chosen shader.
            GeometryBindingContext bindingContext = vertexFetchShaders.GetBindingContext(options);

            // If the geometry cannot be attached, no pipeline, world matrix or instance buffer is
            // set and nothing is drawn.
            if (graphicsContext.TryAttachGeometry(geometry, bindingContext))
            {
                VertexShaderResource vertexFetchShader = vertexFetchShaders.GetVertexfetcher(options);

                graphicsContext.SetPipelineState(PipelineState.VSPS(vertexFetchShader, pixelShader));

                // Engaging texture values within each iteration
                cbuf cbuffer = new cbuf();
                // Replaces the earlier write with tiling plus startObjectId; the value is a single
                // one for the whole draw, e.g. startObjectId 100 gives every instance the same 100
                // in the buffer.
                cbuffer.textureTiling = textureTiling;
                cbuffer.objectId = (uint) startObjectId;
                graphicsContext.WriteConstantBuffer(texTilingBuffer, ref cbuffer);
                graphicsContext.ResourceBindings.AttachConstantBuffer(texTilingBuffer, 1,
                    ResourceBindingStageFlags.Vertex);

                // One world matrix for the whole draw, set alongside the per-instance transforms
                // read from readView.
                layerContext.SetWorldMatrix(graphicsContext, ref worldTransform);

                // Per-instance transforms in vertex slot 0, the slot that Clean detaches.
                layerContext.GraphicsContext.ResourceBindings.AttachBufferReadView(readView, 0,
                    ResourceBindingStageFlags.Vertex);
                // Buffer size is used only when requested and a view exists, e.g. true with a
                // 64-element view draws 64 instances, while a null view falls back to
                // instanceCount.
                int instances = useBufferSizeForInstances && readView != null
                    ? readView.ElementCount
                    : instanceCount;
                // One instanced draw of the attached geometry.
                geometry.DrawInstanced(graphicsContext, instances);
            }
        }

        /// <summary>
        /// Detaches only slot 0; the constant buffer at slot 1 stays bound.
        /// </summary>
        public void Clean(RenderLayerContext layerContext)
        {
            layerContext.GraphicsContext.ResourceBindings.DetachResourceReadView(0,
                ResourceBindingStageFlags.Vertex);
        }

        /// <summary>
        /// Normals and world position are required, vertex color is disabled, and tangent space,
        /// texture coordinates and object id are optional; the flags are written even if no match
        /// is found.
        /// </summary>
        public bool CheckPixelMaterialOptions(ref PixelMaterialOptions pixelMaterialOptions,
            out VertexSourceResult result)
        {
            VertexSourceOptions options = new VertexSourceOptions
            {
                NormalVector = FeatureRequirement.Required,
                TangentSpace = FeatureRequirement.Optional,
                TextureCoordinates = FeatureRequirement.Optional,
                VertexColor = FeatureRequirement.Disabled,
                WorldPosition = FeatureRequirement.Required,
                ObjectId = FeatureRequirement.Optional
            };
            bool found = RenderPipelineUtilities.TryMatchPipeline(ref options, ref pixelMaterialOptions, out result);

            this.options.DepthOnlyRendering = false;
            this.options.TexturingEnabled = result.TextureCoordinates;
            this.options.NormalMappingEnabled = result.TangentSpace;
            this.options.ShadingModel = pixelMaterialOptions.ShadingModel;
            this.options.TesselationEnabled = false;
            this.options.ObjectIdEnabled = result.ObjectId;
            return found;
        }

        /// <summary>
        /// Releases the shader collection through its factory and disposes the constant buffer.
        /// </summary>
        public void Dispose()
        {
            graphicsDevice.ShaderCollectionFactory.Release(vertexFetchShaders);
            SeldaVik.Core.Utilities.SafeDispose(ref texTilingBuffer);
        }

        /// <summary>
        /// Declares a constant buffer structure with a tiling value for the shader (should always be synchronized with
        /// shader)
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 16)]
        public struct cbuf
        {
            /// <summary>
            /// Tiling value of the textures on the geometry
            /// </summary>
            public Vector2 textureTiling;

            /// <summary>
            /// Object id to fetch in geometry
            /// </summary>
            public uint objectId;
        }

        private Direct3D11GraphicsDevice graphicsDevice;
        private DynamicConstantBuffer texTilingBuffer;
        private WorldInstancedGeometryVertexFetchShaders vertexFetchShaders;
        private Geometry geometry;
        private Matrix worldTransform;
        /// <summary>
        /// Per-instance world transforms; its ElementCount can set the instance count.
        /// </summary>
        private StructuredBufferReadView readView;
        private bool useBufferSizeForInstances;
        private int instanceCount;
        private Vector2 textureTiling;
        private int startObjectId;
        /// <summary>
        /// Written by CheckPixelMaterialOptions and read by Prepare for the binding context and the
        /// fetch shader.
        /// </summary>
        private GeometryRendererOptions options;
    }
}
