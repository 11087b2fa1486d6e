using SeldaVik.Core.Graphics;
using System.Linq;

namespace SeldaVik.Graphics.Direct3D11.SceneRenderer
{
    /// <summary>
    /// A scene post processor unit graphics command.
    /// </summary>
    public struct ScenePostProcessorUnitCommand : IGraphicsCommand
    {

        /// <summary>
        /// The scene post processor unit.
        /// </summary>
        public IScenePostProcessorUnit Unit;
        /// <summary>
        /// The unit context.
        /// </summary>
        public IScenePostProcessorContext Context;
        /// <summary>
        /// The input texture from the scene renderer composition.
        /// </summary>
        public Texture2dReadView input;
        /// <summary>
        /// The output frame buffer to render to.
        /// </summary>
        public FrameBufferView outputFrameBuffer;

        /// <inheritdoc/>
        public string Name => Unit.Name;

        /// <inheritdoc/>
        public void Execute(Direct3D11GraphicsContext graphicsContext)
        {
            Unit.Apply(Context, input, outputFrameBuffer);
        }

    }
}
