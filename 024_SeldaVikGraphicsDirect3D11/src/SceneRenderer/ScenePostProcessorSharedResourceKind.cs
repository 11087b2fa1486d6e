/*
 * Keys for the targets that post-processors share through IScenePostProcessorContext.
 */
namespace SeldaVik.Graphics.Direct3D11.SceneRenderer
{
    public enum ScenePostProcessorSharedResourceKind
    {
        LinearDepth,
        CircleOfConfusion,
        HdrLuminanceMap
    }
}
