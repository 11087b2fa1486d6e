using SeldaVik.Graphics.Direct3D11;
using SeldaVik.Graphics.Direct3D11.SceneRenderer;

namespace SeldaVik.Library.Graphics.Direct3D11.RenderScene
{
    /// <summary>
    /// A render command for <see cref="Direct3D11StandardSceneRenderer"/>.
    /// </summary>
    public sealed class SpotLightRenderCommand : IGraphicsCommand
    {
        #region Fields

        private PipelineState pipelineState;
        private DefferedRenderState state;

        #endregion // Fields


        #region Constructor

        /// <summary>
        /// Creates a new instance of <see cref="SpotLightRenderCommand"/>.
        /// </summary>
        /// <param name="pipelineState"> The spot light pipeline state. </param>
        /// <param name="state"> The deferred render state. </param>
        public SpotLightRenderCommand(PipelineState pipelineState, DefferedRenderState state)
        {
            this.pipelineState = pipelineState;
            this.state = state;
        }

        #endregion // Constructor

        #region Public

        /// <inheritdoc/>
        public string Name => "Spot Lights";

        /// <inheritdoc/>
        public void Execute(Direct3D11GraphicsContext graphicsContext)
        {
            // Apply and Restore bracket the draw so the deferred state does not leak into later
            // commands.
            state.Apply(graphicsContext);
            graphicsContext.SetPipelineState(pipelineState);
            // Three points with no vertex buffer, so the shader generates a full screen triangle
            // from the vertex index.
            graphicsContext.DrawPoints(3, 0);
            state.Restore(graphicsContext);
        }

        #endregion // Public
    }
}
