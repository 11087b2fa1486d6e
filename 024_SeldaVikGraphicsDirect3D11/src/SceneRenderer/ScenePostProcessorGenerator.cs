/*
 * Kinds of post-processor command, and the delegate type that receives a register context to add
 * them.
 */
using SeldaVik.Core.Graphics;

namespace SeldaVik.Graphics.Direct3D11.SceneRenderer
{
    public enum ScenePostProcessorCommandType
    {
        ContextCommand,
        Unit,
    }
    public delegate void ScenePostProcessorDelegate(IScenePostProcessorRegisterContext context);
}
