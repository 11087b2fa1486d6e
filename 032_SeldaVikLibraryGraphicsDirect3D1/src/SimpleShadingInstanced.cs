/*
 * Draws one geometry many times from an instance buffer as a simply shaded render layer, with an
 * optional per-instance color buffer and an optional diffuse texture. SolidColor stores its
 * arguments and returns a command bound to Draw, which reads the fields when the layer runs. Draw
 * does nothing if the geometry or instance buffer is null and sends depth-only phases to
 * DrawDepthOnly. Otherwise it builds renderer options, attaches the geometry, binds buffers,
 * sampler and texture, and sets the pipeline. It then writes the color and tiling constants, draws
 * one instance per buffer element and detaches the views it bound.
 */
using SeldaVik.Core;
using SeldaVik.Core.Attributes;
using SeldaVik.Core.Graphics;
using SeldaVik.Core.Graphics.Lights;
using SeldaVik.Graphics.Direct3D11;
using SeldaVik.Graphics.Direct3D11.LayerRenderer;
using SeldaVik.Graphics.Direct3D11.SceneRenderer;
using SeldaVik.Runtime.Attributes;
using SharpDX;
using System;

namespace SeldaVik.Library.Graphics.Direct3D11
{
    [ServiceImporter]
    public class SimpleShadingInstanced : IDisposable
    {
        Direct3D11GraphicsDevice graphicsDevice;

        // Shaders
        DynamicConstantBuffer materialBuffer;
        /// <summary>
        /// Holds the Vector2 tiling for vertex slot 1; materialBuffer holds a Vector3 color for
        /// pixel slot 0.
        /// </summary>
        DynamicConstantBuffer texTilingBuffer;
        SimpleShadingShaders shaders;
        /// <summary>
        /// Instanced vertex fetch shaders, giving the binding context and passed to every pipeline
        /// lookup.
        /// </summary>
        InstancedGeometryVertexFetchShaders vertexFetchShaders;

        public SimpleShadingInstanced(Direct3D11GraphicsDevice graphicsDevice)
        {
            if (graphicsDevice == null) throw new ArgumentNullException("graphicsDevice");

            this.graphicsDevice = graphicsDevice;

            // Sized for a Vector3 because only the RGB of the diffuse color is written; ToVector3
            // in Draw drops alpha.
            this.materialBuffer = this.graphicsDevice.ResourceFactory.CreateDynamicConstantBuffer<Vector3>();
            this.texTilingBuffer = this.graphicsDevice.ResourceFactory.CreateDynamicConstantBuffer<Vector2>();

            shaders = this.graphicsDevice.ShaderCollectionFactory.CreateShaderCollection<SimpleShadingShaders>(SchaderCollectionStorage.Default);
            vertexFetchShaders = this.graphicsDevice.ShaderCollectionFactory.CreateShaderCollection<InstancedGeometryVertexFetchShaders>(SchaderCollectionStorage.Default);
        }
        
        #region Commands

        /// <summary>
        /// Each input is a single value rather than a spread; the defaults are opaque white and
        /// (1,1) tiling.
        /// </summary>
        [MetadataAttribute("flt.library.graphics.direct3d11.forward.simpleshadinginstanced", "SimpleShading", "Direct3D11", SubCategory = "RenderLayers.Instanced", Author = "daldetro", Help = "")]
        [OperatorAttribute(false)]
        public RenderLayerItem SolidColor(
            Geometry geometry,
            StructuredBufferReadView instanceBuffer,
            StructuredBufferReadView colorBuffer,
            [DefaultAttribute(new float[]{1,1,1,1})]
            Color4 diffuseColor,
            [DefaultAttribute(new float[]{1,1})]
            Vector2 textureTiling,
            Texture2dReadView diffuseTexture)
        {
            this.geometry = geometry;
            this.instanceBuffer = instanceBuffer;
            this.colorBuffer = colorBuffer;
            this.diffuseColor = diffuseColor;
            this.textureTiling = textureTiling;
            this.diffuseTexture = diffuseTexture;

            // Draw reads the fields when the command runs, so a later SolidColor call changes what
            // this item draws.
            return RenderLayerItem.Command("Simple Shading Instanced", Draw);
        }

        Geometry geometry;
        StructuredBufferReadView instanceBuffer;
        StructuredBufferReadView colorBuffer;
        Color4 diffuseColor;
        Vector2 textureTiling;
        Texture2dReadView diffuseTexture;

        void Draw(RenderLayerContext layerContext)
        {
            // Both are required in every phase, while a null color buffer or texture only turns
            // that feature off.
            if (geometry == null || instanceBuffer == null) return;

            // Depth-only phases take a separate path that binds no color, tiling or texture.
            if (layerContext.RenderPhase.IsDepthOnly())
            {
                DrawDepthOnly(layerContext);
                return;
            }

            var imd = layerContext.GraphicsContext;

            var geometryRenderOptions = new GeometryRendererOptions();
            geometryRenderOptions.TexturingEnabled = diffuseTexture != null;

            // Must be set before GetBindingContext so the binding context reflects per-instance
            // color.
            if (colorBuffer != null)
            {
                geometryRenderOptions.SourceProvidesColor = true;
            }

            var geomvs = vertexFetchShaders.GetBindingContext(geometryRenderOptions);

            // All bindings happen only after the geometry attaches; if it can't, nothing is bound
            // or drawn.
            if (imd.TryAttachGeometry(geometry, geomvs))
            {
                imd.ResourceBindings.AttachConstantBuffer(materialBuffer, 0, ResourceBindingStageFlags.Pixel);
                imd.ResourceBindings.AttachConstantBuffer(texTilingBuffer, 1, ResourceBindingStageFlags.Vertex);

                imd.ResourceBindings.AttachSampler(
                    graphicsDevice.RenderStates.Sampler.GetState(SamplerStatePreset.LinearClamp),
                    0,
                    ResourceBindingStageFlags.Pixel);

                // Per-instance data goes to vertex slot 0, and the optional color buffer goes to
                // vertex slot 1.
                imd.ResourceBindings.AttachBufferReadView(instanceBuffer,
                    0,
                    ResourceBindingStageFlags.Vertex);

                if (colorBuffer != null)
                {
                    imd.ResourceBindings.AttachBufferReadView(colorBuffer,
                        1,
                        ResourceBindingStageFlags.Vertex);
                }

                // The texture is attached only when present, matching TexturingEnabled in the
                // options.
                if (geometryRenderOptions.TexturingEnabled)
                {
                    imd.ResourceBindings.AttachTextureReadView(
                        diffuseTexture,
                        0,
                        ResourceBindingStageFlags.Pixel);
                }

                var pipeline = shaders.GetPipeline(vertexFetchShaders, geometryRenderOptions);

                imd.SetPipelineState(pipeline);

                imd.WriteConstantBuffer(materialBuffer, diffuseColor.ToVector3());
                imd.WriteConstantBuffer(texTilingBuffer, textureTiling);

                // Draws one instance per element of the instance buffer, so a buffer of 100
                // elements draws the geometry 100 times.
                geometry.DrawInstanced(imd, instanceBuffer.ElementCount);

                // Vertex slot 1 and pixel slot 0 are detached even when no color buffer or texture
                // was attached this time.
                imd.ResourceBindings.DetachResourceReadView(0, ResourceBindingStageFlags.Vertex);
                imd.ResourceBindings.DetachResourceReadView(1, ResourceBindingStageFlags.Vertex);
                imd.ResourceBindings.DetachResourceReadView(0, ResourceBindingStageFlags.Pixel);
            }
        }

        /// <summary>
        /// Turns off texturing, normal mapping, per-instance color and tessellation and uses an
        /// unlit model, so only the instance buffer is bound; no constant buffer, sampler or
        /// texture is attached.
        /// </summary>
        void DrawDepthOnly(RenderLayerContext layerContext)
        {
            var imd = layerContext.GraphicsContext;

            var geometryRenderOptions = new GeometryRendererOptions();
            geometryRenderOptions.DepthOnlyRendering = true;
            geometryRenderOptions.TexturingEnabled = false;
            geometryRenderOptions.NormalMappingEnabled = false;
            geometryRenderOptions.ShadingModel = ShadingModel.Unlit;
            geometryRenderOptions.SourceProvidesColor = false;
            geometryRenderOptions.TesselationEnabled = false;
            geometryRenderOptions.TexturingEnabled = false;

            var geomvs = vertexFetchShaders.GetBindingContext(geometryRenderOptions);

            if (imd.TryAttachGeometry(geometry, geomvs))
            {
                imd.ResourceBindings.AttachBufferReadView(instanceBuffer,
                    0,
                    ResourceBindingStageFlags.Vertex);

                var pipeline = shaders.GetPipeline(vertexFetchShaders, geometryRenderOptions);

                imd.SetPipelineState(pipeline);

                // Uses the same instance count as the shaded path, one instance per
                // instance-buffer element.
                geometry.DrawInstanced(imd, instanceBuffer.ElementCount);

                imd.ResourceBindings.DetachResourceReadView(0, ResourceBindingStageFlags.Vertex);
            }
        }

        #endregion

        #region Dispose

        /// <summary>
        /// Disposes both constant buffers and releases both shader collections created in the
        /// constructor.
        /// </summary>
        public void Dispose()
        {
            SeldaVik.Core.Utilities.SafeDispose(ref materialBuffer);
            SeldaVik.Core.Utilities.SafeDispose(ref texTilingBuffer);

            graphicsDevice.ShaderCollectionFactory.Release(shaders);
            graphicsDevice.ShaderCollectionFactory.Release(vertexFetchShaders);
        }

        #endregion
    }
}
