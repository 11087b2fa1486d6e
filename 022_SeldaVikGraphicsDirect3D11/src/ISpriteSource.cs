/*
 * Declares a sprite source that can be enabled, is attached to a layer context with sink flags,
 * and draws into a layer context. SpriteRendererOptions lists which per-sprite data a source
 * supplies and which texture, shading, clipping, screen-space map and fog features are on.
 */
namespace SeldaVik.Graphics.Direct3D11
{
    using SeldaVik.Core.Graphics;
    using SeldaVik.Graphics.Direct3D11.LayerRenderer;

    public interface ISpriteSource
    {
        bool Enabled { get; }

        void Attach(RenderLayerContext layerContext, SpriteSinkFlags sinkFlags);
        void Draw(RenderLayerContext layerContext);
    }

    public struct SpriteRendererOptions
    {
        public bool SourceProvidesNormals;
        public bool SourceProvidesSize;
        public bool SourceProvidesColor;
        public bool SourceProvidesTextureIndex;

        // textures
        public bool GenerateTexCoord;
        public bool PreferShading;

        public bool AlphaClip;
        public bool RenderToGBuffers;

        public bool EnableScreenSpaceColorMap;
        public bool EnabledScreenSpaceSizeMap;

        public bool EnableFog;
    }

    /// <summary>
    /// Each member is a distinct bit meant to be combined with OR, so SpriteTexture | AlphaClip is
    /// 1 + 4 = 5, and None means no feature is set.
    /// </summary>
    [System.Flags]
    public enum SpriteSinkFlags
    {
        None = 0,
        SpriteTexture = 1 << 0,
        SpriteTextureArray = 1 << 1,
        AlphaClip = 1 << 2,

        EnableShading = 1 << 3,

        ScreenSpaceColorEnabled = 1 << 4,
        ScreenSpaceSizeEnabled = 1 << 5,

        EnableFog = 1 << 6,
    }

    public enum SpriteSortMode
    {
        NoSorting,
        BackToFront,
        FrontToBack
    }
}
