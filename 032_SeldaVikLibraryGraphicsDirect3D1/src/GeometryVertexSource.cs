/*
 * Draws a spread of geometries, each with its own transform and texture tiling, through a vertex
 * fetch shader that is picked from the options matched against the pixel material. Self stores the
 * spreads and returns the instance as the vertex source. CheckPixelMaterialOptions records which
 * optional features the pipeline match enabled. Prepare then builds one binding context from those
 * options and, for each slice, uploads tiling and object id, attaches the geometry, sets the
 * pipeline and world matrix, and lets the geometry draw itself.
 */
using SeldaVik.Core;
using SeldaVik.Core.Attributes;
using SeldaVik.Core.Collections;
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
using System.Runtime.InteropServices;

namespace SeldaVik.Library.Graphics.Direct3D11
{

    [ServiceImporter]
    public class GeometryVertexSource : IDirect3D11VertexSource, IVertexSource, IDisposable
    {
        /// <summary>
        /// Rejects a null device and creates the constant buffer and the geometry fetch shader
        /// collection that Dispose releases.
        /// </summary>
        public GeometryVertexSource(Direct3D11GraphicsDevice graphicsDevice)
        {
            if (graphicsDevice == null)
            {
                throw new ArgumentNullException(nameof(graphicsDevice));
            }

            this.graphicsDevice = graphicsDevice;

            texTilingBuffer = this.graphicsDevice.ResourceFactory.CreateDynamicConstantBuffer<cbuf>();
            vertexFetchShaders = this.graphicsDevice.ShaderCollectionFactory.CreateShaderCollection<GeometryVertexFetchShaders>();
        }

        /// <summary>
        /// Only stores the three spreads and returns this; tiling defaults to 1 by 1.
        /// </summary>
        [Metadata("flt.library.graphics.direct3d11.verterxsources.singlegeometry", "GeometryVertexSource", "Direct3D11", SubCategory = "", Author = "daldetro", Help = "")]
        [Operator(false)]
        public IDirect3D11VertexSource Self(Spread<Geometry> geometry, Spread<Matrix> transform,
            [Default(new float[] { 1f, 1f })] Spread<Vector2> textureTiling)
        {
            this.geometry = geometry;
            this.transform = transform;
            this.textureTiling = textureTiling;

            return this;
        }

        public void Prepare(RenderLayerContext layerContext, PixelShaderResource pixelShader)
        {
            Direct3D11GraphicsContext graphicsContext = layerContext.GraphicsContext;
            // Each index below this count reads one geometry, transform and tiling value with the
            // same index.
            int geomCount = SpreadUtilities.SpreadMax(geometry, transform, textureTiling);

            // Visible to both the vertex and pixel stages, unlike the vertex-only binding of the
            // other sources here.
            graphicsContext.ResourceBindings.AttachConstantBuffer(texTilingBuffer, 1,
                ResourceBindingStageFlags.Vertex | ResourceBindingStageFlags.Pixel);

            // Write data back to GPU step
            GeometryBindingContext bindingContext =
                vertexFetchShaders.GetBindingContext(options);

            cbuf cbuffer = new cbuf();

            for (int i = 0; i < geomCount; i++)
            {
                // Engaging texture values within each iteration
                cbuffer.textureTiling = textureTiling[i];
                // The slice index becomes the object id, e.g. the first geometry gets 0.
                cbuffer.objectId = (uint) i;
                graphicsContext.WriteConstantBuffer(texTilingBuffer, ref cbuffer);

                // TryAttachGeometry decides whether a slice is drawable; a false result skips only
                // that slice and the loop goes on with the next one.
                if (graphicsContext.TryAttachGeometry(geometry[i], bindingContext))
                {
                    VertexShaderResource vertexFetchShader = vertexFetchShaders.GetVertexfetcher(options);

                    graphicsContext.SetPipelineState(PipelineState.VSPS(vertexFetchShader, pixelShader));
                    layerContext.SetWorldMatrix(graphicsContext, ref transform.GetSliceRef(i));
                    // The geometry issues its own draw with the bindings made by
                    // TryAttachGeometry.
                    geometry[i].Draw(graphicsContext);
                }
            }
        }

        public void Clean(RenderLayerContext layerContext)
        {
        }

        /// <summary>
        /// Same requirements as the face source except that no material id is requested, so only
        /// texturing, normal mapping and object id flags come from result.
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
            this.graphicsDevice.ShaderCollectionFactory.Release(vertexFetchShaders);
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
            /// Tiling value of the texures on the geometry
            /// </summary>
            public Vector2 textureTiling;

            /// <summary>
            /// If object id input is available within vertex data this handles the offset of the object index within
            /// the color data buffer
            /// </summary>
            public uint objectId;
        }

        private Direct3D11GraphicsDevice graphicsDevice;
        private DynamicConstantBuffer texTilingBuffer;
        private GeometryVertexFetchShaders vertexFetchShaders;
        /// <summary>
        /// Set by Self and read on every Prepare.
        /// </summary>
        private Spread<Geometry> geometry;
        private Spread<Matrix> transform;
        private Spread<Vector2> textureTiling;
        private GeometryRendererOptions options;
    }
}
