/*
 * Draws one sprite per texel of a world texture. The vertex shader reads each sprite's position
 * from the world texture at slot 0 through a point-clamp sampler, and its colour from an optional
 * texture at slot 1. Attach binds the textures, the sampler and a constant holding the texel size,
 * then picks shaders from the sink flags. Draw emits width points per instance over height
 * instances, then unbinds slots 0 and 1.
 */
using SeldaVik.Runtime.Attributes;
using SeldaVik.Core.Attributes;
using System;
using System.Drawing.Design;
using SeldaVik.Graphics.Direct3D11;
using SeldaVik.Graphics.Direct3D11.LayerRenderer;
using SeldaVik.Core.Graphics;
using SharpDX;
using SeldaVik.Graphics.Direct3D11.Compositing;
namespace SeldaVik.Library.Graphics.Direct3D11
{
    [ServiceImporter]

    public class WorldMapSpriteSource : IDisposable, ISpriteSource
    {
        private Direct3D11GraphicsDevice graphicsDevice;
        private SpriteShadersVS_WorldMapSource shader;
        private SpriteShaderSelector shaderSelector;
        /// <summary>
        /// Eight bytes, which is exactly one Vector2 holding the reciprocal texture size.
        /// </summary>
        private DynamicConstantBuffer cbData;

        private Texture2dReadView worldTexture;
        private Texture2dReadView colorTexture;

        public WorldMapSpriteSource(Direct3D11GraphicsDevice graphicsDevice)
        {
            if (graphicsDevice==null)
            {
                throw new ArgumentNullException("graphicsDevice");
            }
            this.graphicsDevice = graphicsDevice;
            shaderSelector = new SpriteShaderSelector(graphicsDevice);
            shader = this.graphicsDevice.ShaderCollectionFactory.CreateShaderCollection<SpriteShadersVS_WorldMapSource>();
            cbData = graphicsDevice.ResourceFactory.CreateDynamicConstantBuffer(8);
        }

        [Metadata("flt.library.graphics.direct3d11.layers.worldmapspritesource", "WorldMapSource", "Direct3D11", SubCategory = "Sprites",Author="daldetro",
            Help = "")]
        [Operator(false)]
        public ISpriteSource This(Texture2dReadView worldTexture,Texture2dReadView colorTexture)
        {
            // Both textures are kept by reference only; Dispose does not release them.
            this.worldTexture = worldTexture;
            this.colorTexture = colorTexture;
            return this;
        }

        public bool Enabled
        {
            get
            {
                return worldTexture != null;
            }
        }

        public void Attach(RenderLayerContext layerContext, SpriteSinkFlags sinkFlags)
        {
            bool opaq = sinkFlags.HasFlag(SpriteSinkFlags.EnableShading);
            bool providesTexCoord = sinkFlags.HasFlag(SpriteSinkFlags.SpriteTexture);
            bool alphaClip = sinkFlags.HasFlag(SpriteSinkFlags.AlphaClip);
            bool preferShading = sinkFlags.HasFlag(SpriteSinkFlags.EnableShading);
            if (worldTexture!=null)
            {
                var context = layerContext.GraphicsContext;
                // Nothing comes from this source apart from the optional colour. Size, normals and
                // texture index are all off, so the geometry and pixel shaders fall back to their
                // defaults for those.
                SpriteRendererOptions opts = new SpriteRendererOptions()
                {
                    AlphaClip = alphaClip && preferShading,
                    GenerateTexCoord = alphaClip || providesTexCoord,
                    PreferShading = preferShading,
                    SourceProvidesTextureIndex = false,
                    SourceProvidesSize = false,
                    SourceProvidesNormals=false,
                    EnabledScreenSpaceSizeMap = sinkFlags.HasFlag(SpriteSinkFlags.ScreenSpaceSizeEnabled),
                    EnableScreenSpaceColorMap = sinkFlags.HasFlag(SpriteSinkFlags.ScreenSpaceColorEnabled),
                    SourceProvidesColor = colorTexture != null,
                    EnableFog = sinkFlags.HasFlag(SpriteSinkFlags.EnableFog)
                };
                VertexShaderResource vertexShader = shader.GetVertexShader(opts.SourceProvidesColor);


                context.AttachNullLayout(SharpDX.Direct3D.PrimitiveTopology.PointList);
                context.ResourceBindings.AttachTextureReadView(worldTexture,0, ResourceBindingStageFlags.Vertex);
                // Point sampling with clamping makes each read return the exact texel value, with
                // no filtering between neighbouring texels.
                context.ResourceBindings.AttachSampler(graphicsDevice.RenderStates.Sampler.GetState(SamplerStatePreset.PointClamp),0, ResourceBindingStageFlags.Vertex);

                // For example, a 256×128 texture gives (1/256, 1/128) = (0.00390625, 0.0078125).
                Vector2 pixelSize = new Vector2(1f / worldTexture.Size.Width, 1f / worldTexture.Size.Height);
                context.WriteConstantBuffer(cbData, pixelSize);
                context.ResourceBindings.AttachConstantBuffer(cbData, 0, ResourceBindingStageFlags.Vertex);
                if (opts.SourceProvidesColor)
                {
                    context.ResourceBindings.AttachTextureReadView(colorTexture, 1, ResourceBindingStageFlags.Vertex);
                }
                GeometryShaderResource geometryShader = shaderSelector.GetGeometryShader(ref opts);
                PixelShaderResource pixelShader = shaderSelector.GetPixelShader(ref opts);
                context.SetPipelineState(PipelineState.VS_GS_PS(vertexShader,
                    geometryShader,pixelShader));
            }
        }

        public void Draw(RenderLayerContext layerContext)
        {
            // Width and height are passed as the two draw counts. For example, a 256×128 texture
            // draws 256 × 128 = 32768 sprites, one per texel.
            Size2 spriteCount = worldTexture.Size;
            layerContext.GraphicsContext.DrawPointsInstanced(spriteCount.Width, spriteCount.Height);
            // Clears vertex slots 0 and 1, the world and colour textures.
            layerContext.GraphicsContext.ResourceBindings.DetachResourceReadViews(0, 2, ResourceBindingStageFlags.Vertex);
        }

        /// <summary>
        /// The shader collection goes back to the factory, while the selector and constant buffer
        /// are owned here and disposed.
        /// </summary>
        public void Dispose()
        {
            graphicsDevice.ShaderCollectionFactory.Release(shader);
            shaderSelector.Dispose();
            Core.Utilities.SafeDispose(ref cbData);
        }
    }
}
