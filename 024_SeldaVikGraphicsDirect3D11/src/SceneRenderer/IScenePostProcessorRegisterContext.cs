/*
 * Lets a post-processing setup add units and attach actions that run with the post-processor
 * context.
 */
using System;

namespace SeldaVik.Graphics.Direct3D11.SceneRenderer
{
    public interface IScenePostProcessorRegisterContext
    {
        void Register(IScenePostProcessorUnit processorUni);
        void AttachCommand(Action<IScenePostProcessorContext> processorContextAction);
    }
}
