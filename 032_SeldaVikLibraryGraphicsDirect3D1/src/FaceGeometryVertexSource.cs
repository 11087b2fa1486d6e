/*
 * Draws a spread of indexed geometries without an input layout: the vertex shader fetches indices,
 * positions, normals and optional texture coordinates, tangents, binormals and face materials from
 * buffer read views. Self stores the inputs for the frame and returns the instance itself as the
 * vertex source. CheckPixelMaterialOptions matches this source's vertex features against the pixel
 * material and records the outcome in options. Prepare reads those flags for every slice to decide
 * which views to bind and which fetch shader to use, then draws either indirectly from a GPU-held
 * index count or with a CPU-side count. Dispose releases what the constructor created.
 */
using SeldaVik.Core;
using SeldaVik.Core.Attributes;
using SeldaVik.Core.Collections;
using SeldaVik.Core.Graphics;
using SeldaVik.Core.Graphics.RenderPipeline;
using SeldaVik.Core.Maths;
using SeldaVik.Graphics.Direct3D11;
using SeldaVik.Graphics.Direct3D11.Algorithms;
using SeldaVik.Graphics.Direct3D11.Compositing;
using SeldaVik.Graphics.Direct3D11.LayerRenderer;
using SeldaVik.Graphics.Direct3D11.SceneRenderer;
using SeldaVik.Runtime.Attributes;
using SharpDX;
using SharpDX.Direct3D;
using SharpDX.Direct3D11;
using System;
using System.Runtime.InteropServices;

namespace SeldaVik.Library.Graphics.Direct3D11
{
    [ServiceImporter]
    public class FaceGeometryVertexSource : IDirect3D11VertexSource, IVertexSource, IDisposable
    {
        /// <summary>
        /// Rejects a null device and creates the two device-owned resources that Dispose later
        /// releases: a dynamic constant buffer sized for cbuf and the face-geometry vertex fetch
        /// shader collection.
        /// </summary>
        public FaceGeometryVertexSource(Direct3D11GraphicsDevice graphicsDevice)
        {
            if (graphicsDevice == null)
            {
                throw new ArgumentNullException(nameof(graphicsDevice));
            }

            this.graphicsDevice = graphicsDevice;
            this.texTilingBuffer = this.graphicsDevice.ResourceFactory.CreateDynamicConstantBuffer<cbuf>();
            this.vertexFetchShaders = this.graphicsDevice.ShaderCollectionFactory.CreateShaderCollection<
                FaceGeometryVertexFetchShaders>();
        }

        /// <summary>
        /// Only stores its arguments and returns this; nothing is checked or uploaded until
        /// Prepare. materialFrequency defaults to 1 and is copied unchanged into the constant
        /// buffer for every slice.
        /// </summary>
        [Metadata("flt.library.graphics.direct3d11.verterxsources.facegeometry", "FaceGeometryVertexSource",
            "Direct3D11", SubCategory = "", Author = "daldetro", Help = "")]
        [Operator(false)]
        public IDirect3D11VertexSource Self(Spread<Geometry> geometry, Spread<Matrix> transform,
            [Default(new float[] { 1f, 1f })] Spread<Vector2> textureTiling, RawBufferReadView faceMaterialBuffer,
            int materialFrequency = 1)
        {
            this.geometry = geometry;
            this.transform = transform;
            this.textureTiling = textureTiling;
            this.faceMaterialBuffer = faceMaterialBuffer;
            this.materialFrequency = materialFrequency;

            return this;
        }

        public void Prepare(RenderLayerContext layerContext, PixelShaderResource pixelShader)
        {
            Direct3D11GraphicsContext graphicsContext = layerContext.GraphicsContext;
            // Every index below this count is read from all three spreads with the same index, so
            // one loop pass pairs one geometry, one transform and one tiling value.
            int geomCount = SpreadUtilities.SpreadMax(geometry, transform, textureTiling);
            // Bound once to vertex slot 1 before the loop; each pass overwrites its contents, so
            // the values in place at a draw are those of the current slice.
            graphicsContext.ResourceBindings.AttachConstantBuffer(this.texTilingBuffer, 1,
                ResourceBindingStageFlags.Vertex);

            // Write data back to GPU step
            cbuf cbuffer = new cbuf();

            for (int index = 0; index < geomCount; index++)
            {
                // Written before any check below, so a slice that ends the loop still leaves its
                // values in the buffer. objectId is the slice index, e.g. the third geometry gets
                // 2.
                cbuffer.textureTiling = textureTiling[index];
                cbuffer.objectId = (uint) index;
                cbuffer.materialFrequency = materialFrequency;
                graphicsContext.WriteConstantBuffer(this.texTilingBuffer, ref cbuffer);

                Geometry geom = geometry[index];
                // Enabled tessellation or a missing index view ends the whole loop, not just this
                // slice, so later geometries are not drawn. CheckPixelMaterialOptions always sets
                // TesselationEnabled to false.
                if (options.TesselationEnabled || !geom.TryGetIndexBufferReadView(out RawBufferReadView indexBufferView))
                {
                    break;
                }

                // Vertex-stage read-view slots used per slice: 0 indices, 1 positions, 2 normals,
                // 3 texture coordinates, 4 tangents, 5 binormals, 6 face materials.
                graphicsContext.ResourceBindings.AttachBufferReadView(indexBufferView, 0,
                    ResourceBindingStageFlags.Vertex);

                // Positions and normals are needed in every case; like every other failed lookup
                // here, a missing view leaves the loop with the slots bound so far still attached.
                if (!geom.TryGetReadView("POSITION", out RawBufferReadView positionBufferView))
                {
                    break;
                }

                graphicsContext.ResourceBindings.AttachBufferReadView(positionBufferView, 1,
                    ResourceBindingStageFlags.Vertex);

                if (!geom.TryGetReadView("NORMAL", out RawBufferReadView normalVectorBufferView))
                {
                    break;
                }

                graphicsContext.ResourceBindings.AttachBufferReadView(normalVectorBufferView, 2,
                    ResourceBindingStageFlags.Vertex);

                // Texture coordinates are looked up only when the matched pipeline enabled them.
                if (options.TexturingEnabled)
                {
                    if (!geom.TryGetReadView("TEXCOORD", out RawBufferReadView textureCoordinateBufferView))
                    {
                        break;
                    }

                    graphicsContext.ResourceBindings.AttachBufferReadView(textureCoordinateBufferView, 3,
                        ResourceBindingStageFlags.Vertex);
                }

                // Normal mapping needs both a tangent and a binormal view; the tangent is already
                // bound when the binormal lookup can still fail.
                if (options.NormalMappingEnabled)
                {
                    if (!geom.TryGetReadView("TANGENT", out RawBufferReadView tangentBufferView))
                    {
                        break;
                    }

                    graphicsContext.ResourceBindings.AttachBufferReadView(tangentBufferView, 4,
                        ResourceBindingStageFlags.Vertex);
                    if (!geom.TryGetReadView("BINORMAL", out RawBufferReadView binormalBufferView))
                    {
                        break;
                    }

                    graphicsContext.ResourceBindings.AttachBufferReadView(binormalBufferView, 5,
                        ResourceBindingStageFlags.Vertex);
                }

                // The single faceMaterialBuffer from Self is bound for every slice when material
                // ids are on; a null buffer ends the loop.
                if (options.MaterialIdEnabled)
                {
                    if (faceMaterialBuffer == null)
                    {
                        break;
                    }

                    graphicsContext.ResourceBindings.AttachBufferReadView(faceMaterialBuffer, 6,
                        ResourceBindingStageFlags.Vertex);
                }

                // Chosen from the same options flags that decided which slots were bound above, so
                // the shader and the bound views agree.
                VertexShaderResource vertexFetchShader = this.vertexFetchShaders.GetVertexfetcher(options);

                graphicsContext.SetPipelineState(PipelineState.VSPS(vertexFetchShader, pixelShader));
                // Passes the current slice's matrix by reference.
                layerContext.SetWorldMatrix(graphicsContext, ref transform.GetSliceRef(index));
                // No input layout is attached; the fetch shader reads vertex data from the bound
                // views, assembled as a triangle list.
                graphicsContext.AttachNullLayout(PrimitiveTopology.TriangleList);

                // When the index count sits in a GPU buffer, DrawInstancedIndirect reads the draw
                // arguments from that buffer at IndexCountLocation, so the CPU never needs the
                // count; otherwise the CPU-side IndexCount is passed to DrawPoints.
                if (geom.IndexBufferView.Value.IndicesView.IsInGpuBuffer)
                {
                    SharpDX.Direct3D11.Buffer dispatchBuffer =
                        geom.IndexBufferView.Value.IndicesView.DispatchBuffer;
                    int indexCountLocation = geom.IndexBufferView.Value.IndicesView.IndexCountLocation;
                    graphicsContext.DrawInstancedIndirect(dispatchBuffer, indexCountLocation);
                }
                else
                {
                    int indexCount = geom.IndexBufferView.Value.IndicesView.IndexCount;
                    graphicsContext.DrawPoints(indexCount);
                }
            }

            // Clears the vertex-stage read views from slot 0 across the range that holds slots 0
            // to 6, including when the loop ended early.
            graphicsContext.ResourceBindings.DetachResourceReadViews(0, 7, ResourceBindingStageFlags.Vertex);
        }

        public void Clean(RenderLayerContext layerContext)
        {
        }

        /// <summary>
        /// Normals and world position are required, vertex color is disabled and the rest is
        /// optional. The options flags are written from result even when no match is found; only
        /// the match outcome is returned.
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
                ObjectId = FeatureRequirement.Optional,
                MaterialId = FeatureRequirement.Optional
            };

            bool found = RenderPipelineUtilities.TryMatchPipeline(ref options, ref pixelMaterialOptions, out result);

            this.options.DepthOnlyRendering = false;
            this.options.TexturingEnabled = result.TextureCoordinates;
            this.options.NormalMappingEnabled = result.TangentSpace;
            this.options.ShadingModel = pixelMaterialOptions.ShadingModel;
            this.options.TesselationEnabled = false;
            this.options.ObjectIdEnabled = result.ObjectId;
            this.options.MaterialIdEnabled = result.MaterialId;
            return found;
        }

        /// <summary>
        /// Releases the shader collection through the factory that created it and disposes the
        /// constant buffer through SafeDispose, which takes the field by reference.
        /// </summary>
        public void Dispose()
        {
            this.graphicsDevice.ShaderCollectionFactory.Release(this.vertexFetchShaders);
            SeldaVik.Core.Utilities.SafeDispose(ref this.texTilingBuffer);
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
            /// If object id input is available within vertex data this handles the offset of the object index within
            /// the color data buffer
            /// </summary>
            public uint objectId;

            /// <summary>
            /// The frequency of the appearance of material ids to the position buffer
            /// </summary>
            public int materialFrequency;
        }

        private Direct3D11GraphicsDevice graphicsDevice;
        private DynamicConstantBuffer texTilingBuffer;
        private FaceGeometryVertexFetchShaders vertexFetchShaders;
        /// <summary>
        /// Set by Self and read by Prepare; each Prepare uses whatever the last Self call stored.
        /// </summary>
        private Spread<Geometry> geometry;
        private Spread<Matrix> transform;
        private Spread<Vector2> textureTiling;
        private RawBufferReadView faceMaterialBuffer;
        private int materialFrequency;
        /// <summary>
        /// Written by CheckPixelMaterialOptions and read by Prepare to choose bound slots and the
        /// fetch shader.
        /// </summary>
        private GeometryRendererOptions options;
    }
}
