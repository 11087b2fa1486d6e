/*
 * Draws a spread of geometries in a render layer, each with its own world matrix, diffuse color,
 * texture tiling and optional diffuse texture. The constructor creates two dynamic constant
 * buffers, one for the color and one for the tiling, plus the shading and vertex-fetch shader
 * collections. SolidColor stores the spreads and returns a render command bound to Draw. Draw
 * hands depth-only phases to DrawDepthOnly. Otherwise it binds the buffers and a sampler, then for
 * each item picks a pipeline, writes the constants and draws. Dispose returns the shader
 * collections to their factory and disposes both buffers.
 */
using System;

using SharpDX;
using SeldaVik.Graphics;
using SeldaVik.Graphics.Direct3D11;
using SeldaVik.Graphics.Direct3D11.LayerRenderer;
using SeldaVik.Graphics.Direct3D11.SceneRenderer;
using SeldaVik.Core;
using SeldaVik.Core.Collections;
using SeldaVik.Core.Graphics;
using SeldaVik.Core.Graphics.Lights;

using SeldaVik.Core.Attributes;
using SeldaVik.Runtime.Attributes;

namespace SeldaVik.Library.Graphics.Direct3D11
{
    [ServiceImporter]
    public class SimpleShading : IDisposable
    {
        private Direct3D11GraphicsDevice graphicsDevice;
        private DynamicConstantBuffer materialBuffer;
        private DynamicConstantBuffer texTilingBuffer;

        private SimpleShadingShaders shaders;
        private GeometryVertexFetchShaders vertexFetchShaders;

        private Spread<Geometry> geometry;
        private Spread<Matrix> transforms;
        private Spread<Color4> diffuseColor;
        private Spread<Vector2> textureTiling;
        private Spread<Texture2dReadView> diffuseTexture;

        public SimpleShading(Direct3D11GraphicsDevice graphicsDevice)
        {
            if (graphicsDevice is null)
            {
                throw new ArgumentNullException(nameof(graphicsDevice));
            }

            this.graphicsDevice = graphicsDevice;

            // The buffer is sized for a Vector3 because only red, green and blue are written to
            // it. Draw drops the alpha.
            materialBuffer = this.graphicsDevice.ResourceFactory.CreateDynamicConstantBuffer<Vector3>();
            texTilingBuffer = this.graphicsDevice.ResourceFactory.CreateDynamicConstantBuffer<Vector2>();

            shaders = this.graphicsDevice.ShaderCollectionFactory.CreateShaderCollection<SimpleShadingShaders>(SchaderCollectionStorage.Default);
            vertexFetchShaders = this.graphicsDevice.ShaderCollectionFactory.CreateShaderCollection<GeometryVertexFetchShaders>(SchaderCollectionStorage.Default);
        }

        [Metadata("flt.library.graphics.direct3d11.forward.simpleshading", "SimpleShading", "Direct3D11", SubCategory = "RenderLayers", Author = "daldetro", Help = ""), Operator(false)]
        public RenderLayerItem SolidColor(Spread<Geometry> geometry,
            Spread<Matrix> transforms,
            [Default(new float[] { 1f, 1f, 1f, 1f })] Spread<Color4> diffuseColor,
            [Default(new float[] { 1f, 1f })] Spread<Vector2> textureTiling,
            Spread<Texture2dReadView> diffuseTexture)
        {
            this.geometry = geometry;
            this.transforms = transforms;
            this.diffuseColor = diffuseColor;
            this.textureTiling = textureTiling;
            this.diffuseTexture = diffuseTexture;

            return RenderLayerItem.Command("Simple Shading", Draw);
        }

        void Draw(RenderLayerContext layerContext)
        {
            if (layerContext.RenderPhase.IsDepthOnly())
            {
                DrawDepthOnly(layerContext);
                return;
            }

            // n is the largest count among geometry, transforms and diffuseColor. textureTiling
            // and diffuseTexture do not affect n, but they are read with the same index i.
            int n = SpreadUtilities.SpreadMax(geometry, transforms, diffuseColor);

            var context = layerContext.GraphicsContext;

            // The buffers are bound once before the loop, and each item only rewrites their
            // contents.
            context.ResourceBindings.AttachConstantBuffer(materialBuffer, 0, ResourceBindingStageFlags.Pixel);
            context.ResourceBindings.AttachConstantBuffer(texTilingBuffer, 1, ResourceBindingStageFlags.Vertex);
            context.ResourceBindings.AttachSampler(graphicsDevice.RenderStates.Sampler.GetState(SamplerStatePreset.AnisotropicWrap), 0, ResourceBindingStageFlags.Pixel);

            // One options object is reused for all items. Only TexturingEnabled changes per item,
            // and it selects both the binding context and the pipeline variant.
            GeometryRendererOptions options = new GeometryRendererOptions();

            if (geometry != null)
            {
                for (int i = 0; i < n; i++)
                {
                    bool textureNotNull = diffuseTexture[i] != null;

                    options.TexturingEnabled = textureNotNull;

                    GeometryBindingContext bindingContext = vertexFetchShaders.GetBindingContext(options);

                    // If this item has no texture, nothing is attached and the item gets the
                    // untextured pipeline.
                    if (textureNotNull)
                        context.ResourceBindings.AttachTextureReadView(diffuseTexture[i], 0, ResourceBindingStageFlags.Pixel);

                    context.SetPipelineState(shaders.GetPipeline(vertexFetchShaders, options));

                    // If the geometry cannot be attached with this binding context, the item is
                    // skipped entirely, with no constant writes and no draw.
                    if (context.TryAttachGeometry(geometry[i], bindingContext))
                    {
                        // ToVector3 keeps red, green and blue. For example, a color (1, 0.5, 0,
                        // 0.8) is written as (1, 0.5, 0).
                        context.WriteConstantBuffer(materialBuffer, diffuseColor[i].ToVector3());
                        context.WriteConstantBuffer(texTilingBuffer, textureTiling[i]);

                        layerContext.SetWorldMatrix(context, ref transforms.GetSliceRef(i));
                        geometry[i].Draw(context);
                    }
                }

                // Unbinds pixel texture slot 0 after the loop, so the last item's texture is not
                // left bound for later drawing.
                context.ResourceBindings.DetachResourceReadView(0, ResourceBindingStageFlags.Pixel);
            }
        }

        void DrawDepthOnly(RenderLayerContext layerContext)
        {
            int n = SpreadUtilities.SpreadMax(geometry, transforms, diffuseColor);
            var context = layerContext.GraphicsContext;

            GeometryRendererOptions options = new GeometryRendererOptions();

            // The depth pass uses fixed settings: unlit, untextured, no normal mapping, no
            // tessellation and no source color. Because of this, the binding context can be
            // fetched once outside the loop.
            options.DepthOnlyRendering = true;
            options.TexturingEnabled = false;
            options.NormalMappingEnabled = false;
            options.ShadingModel = ShadingModel.Unlit;
            options.SourceProvidesColor = false;
            options.TesselationEnabled = false;
            options.TexturingEnabled = false;

            GeometryBindingContext bindingContext = vertexFetchShaders.GetBindingContext(options);

            if (geometry != null)
            {
                for (int i = 0; i < n; i++)
                {
                    options.TexturingEnabled = false;

                    context.SetPipelineState(shaders.GetPipeline(vertexFetchShaders, options));

                    // Only the world matrix is set here. Neither constant buffer is written in the
                    // depth-only path.
                    if (context.TryAttachGeometry(geometry[i], bindingContext))
                    {
                        layerContext.SetWorldMatrix(context, ref transforms.GetSliceRef(i));
                        geometry[i].Draw(context);
                    }
                }
            }
        }

        public void Dispose()
        {
            // The shader collections go back to the factory that created them instead of being
            // disposed directly.
            graphicsDevice.ShaderCollectionFactory.Release(shaders);
            graphicsDevice.ShaderCollectionFactory.Release(vertexFetchShaders);

            Core.Utilities.SafeDispose(ref materialBuffer);
            Core.Utilities.SafeDispose(ref texTilingBuffer);
        }

    }
}
