using System;
using SeldaVik.Graphics.Direct3D11;
using SharpDX.Direct3D11;

namespace SeldaVik.Library.Graphics.Direct3D11.RenderScene
{
    /// <summary>
    /// A Light Render Command.
    /// </summary>
    public sealed class DefaultLightRenderCommand : IGraphicsCommand, IDisposable
    {
        #region Fields

        private string name;
        private PipelineState pipelineState;

        /// <inheritdoc/>
        public string Name => name;

        #endregion // Fields

        #region Constructor

        /// <summary>
        /// A new instance of <see cref="DefaultLightRenderCommand"/>.
        /// </summary>
        /// <param name="name"> The command name. </param>
        /// <param name="graphicsDevice"> The graphics device. </param>
        /// <param name="pipelineState"> The light pipeline state. </param>
        public DefaultLightRenderCommand(string name, Direct3D11GraphicsDevice graphicsDevice, PipelineState pipelineState)
        {
            this.name = name;
            this.pipelineState = pipelineState;
        }

        #endregion // Constructor

        #region Public

        /// <inheritdoc/>
        public void Execute(Direct3D11GraphicsContext graphicsContext)
        {
            graphicsContext.SetPipelineState(pipelineState);
            // Three points with no vertex buffer, so the shader builds a full screen triangle from
            // the vertex index.
            graphicsContext.DrawPoints(3, 0);
        }

        /// <inheritdoc/>
        public void Dispose()
        {
        }

        #endregion // Public
    }
}
