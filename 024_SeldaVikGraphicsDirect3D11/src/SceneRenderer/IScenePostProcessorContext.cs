/*
 * Gives scene post-processors the graphics context, the camera, the scene's current, normal,
 * depth, stencil and emissive textures, and a read-only depth view. Units can also share
 * intermediate targets: one registers a pooled render target under a
 * ScenePostProcessorSharedResourceKind, and others can check IsSharedResourceAvailable before
 * calling GetSharedResource for its read view.
 */
using SeldaVik.Core.Graphics;

namespace SeldaVik.Graphics.Direct3D11.SceneRenderer
{
    public interface IScenePostProcessorContext
    {
        Direct3D11GraphicsContext GraphicsContext { get; }
        Camera Camera { get; }
        Texture2dReadView CurrentTexture { get; }
        Texture2dReadView NormalTexture { get; }
        Texture2dReadView DepthTexture { get; }
        Texture2dReadView StencilTexture { get; }
        Texture2dReadView EmissiveTexture { get; }
        Texture2dDepthView ReadOnlyDepthTextureView { get; }

        void RegisterSharedResource(ScenePostProcessorSharedResourceKind resourceKind,
            ResourcePoolEntry<RenderTargetWithReadView, RenderTargetDesc> resource);
        bool IsSharedResourceAvailable(ScenePostProcessorSharedResourceKind resourceKind);
        Texture2dReadView GetSharedResource(ScenePostProcessorSharedResourceKind resourceKind);
    }
}
