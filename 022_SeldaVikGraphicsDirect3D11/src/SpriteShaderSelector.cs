/*
 * Holds five sprite shader collections and picks geometry and pixel shader variants from a
 * SpriteRendererOptions value. PreferShading selects the shaded collections and otherwise the flat
 * ones. For pixel shaders, RenderToGBuffers selects the G-buffer collection, but only under
 * shading. Collections are acquired in the constructor and released in Dispose, so the Get methods
 * are meant to be called in between.
 */
using SeldaVik.Core;

namespace SeldaVik.Graphics.Direct3D11
{
    public class SpriteShaderSelector : System.IDisposable
    {
        private Direct3D11GraphicsDevice graphicsDevice;

        private SpriteShadersGS geometryShadersFlat;
        private SpriteShadersGSShading geometryShadersShaded;
        private SpriteShadersPS pixelShadersFlat;
        private SpriteShadersPSShading pixelShadersShaded;
        private SpriteShadersPSGBuffers pixelShadersGBuffers;

        /// <summary>
        /// There is no null check. A null device throws NullReferenceException on the first
        /// collection request.
        /// </summary>
        public SpriteShaderSelector(Direct3D11GraphicsDevice graphicsDevice)
        {
            this.graphicsDevice = graphicsDevice;
            geometryShadersFlat = this.graphicsDevice.ShaderCollectionFactory.CreateShaderCollection<SpriteShadersGS>();
            pixelShadersFlat = this.graphicsDevice.ShaderCollectionFactory.CreateShaderCollection<SpriteShadersPS>();
            geometryShadersShaded = this.graphicsDevice.ShaderCollectionFactory.CreateShaderCollection<SpriteShadersGSShading>();
            pixelShadersShaded = this.graphicsDevice.ShaderCollectionFactory.CreateShaderCollection<SpriteShadersPSShading>();
            pixelShadersGBuffers = this.graphicsDevice.ShaderCollectionFactory.CreateShaderCollection<SpriteShadersPSGBuffers>();
        }

        public void Dispose()
        {
            graphicsDevice.ShaderCollectionFactory.Release(geometryShadersFlat);
            graphicsDevice.ShaderCollectionFactory.Release(pixelShadersFlat);
            graphicsDevice.ShaderCollectionFactory.Release(geometryShadersShaded);
            graphicsDevice.ShaderCollectionFactory.Release(pixelShadersShaded);
            graphicsDevice.ShaderCollectionFactory.Release(pixelShadersGBuffers);
        }

        /// <summary>
        /// Options are passed by ref and only read, never modified.
        /// </summary>
        public GeometryShaderResource GetGeometryShader(ref SpriteRendererOptions options)
        {
            if (options.PreferShading)
            {
                // The shaded variant also takes SourceProvidesNormals, which the flat variant does
                // not.
                return geometryShadersShaded.GetGeometryShader(
                    options.SourceProvidesColor, options.SourceProvidesSize,
                    options.EnableScreenSpaceColorMap, options.EnabledScreenSpaceSizeMap,
                    options.SourceProvidesNormals, options.GenerateTexCoord, options.SourceProvidesTextureIndex);
            }

            return geometryShadersFlat.GetGeometryShader(options.SourceProvidesColor, options.SourceProvidesSize,
                options.EnableScreenSpaceColorMap, options.EnabledScreenSpaceSizeMap,
                options.GenerateTexCoord, options.SourceProvidesTextureIndex);
        }

        public PixelShaderResource GetPixelShader(ref SpriteRendererOptions options)
        {
            if (options.PreferShading)
            {
                // RenderToGBuffers is ignored unless PreferShading is set. The G-buffer variant
                // takes no fog flag.
                if (options.RenderToGBuffers)
                {
                    return pixelShadersGBuffers.GetPixelShader(
                        options.SourceProvidesColor || options.EnableScreenSpaceColorMap,
                        options.GenerateTexCoord, options.SourceProvidesTextureIndex, options.AlphaClip, options.SourceProvidesNormals);
                }

                return pixelShadersShaded.GetPixelShader(
                    options.EnableFog,
                    options.SourceProvidesColor || options.EnableScreenSpaceColorMap,
                    options.GenerateTexCoord, options.SourceProvidesTextureIndex, options.AlphaClip, options.SourceProvidesNormals);
            }

            // The flat pixel shader gets no normals and no fog flag, so EnableFog has no effect
            // without shading.
            return pixelShadersFlat.GetPixelShader(options.SourceProvidesColor || options.EnableScreenSpaceColorMap, options.GenerateTexCoord, options.SourceProvidesTextureIndex, options.AlphaClip);
        }
    }
}
