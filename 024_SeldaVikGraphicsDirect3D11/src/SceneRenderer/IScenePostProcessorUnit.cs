/*
 * Named post-processing step with a descriptor; Apply reads the input texture and draws into the
 * given output frame buffer.
 */
using SeldaVik.Core.Graphics;

namespace SeldaVik.Graphics.Direct3D11.SceneRenderer
{
    public interface IScenePostProcessorUnit
    {
        string Name { get; }
        ScenePostProcessorUnitDescriptor Descriptor { get; }
        void Apply(IScenePostProcessorContext context, Texture2dReadView input, FrameBufferView outputFrameBuffer);
    }
}
