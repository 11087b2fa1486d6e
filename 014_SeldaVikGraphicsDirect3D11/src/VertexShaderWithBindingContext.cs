using System;
using SeldaVik.Core;

namespace SeldaVik.Graphics.Direct3D11
{
	/// <summary>
	/// A compile shader with its input layout.
	/// </summary>
	public sealed class VertexShaderWithBindingContext : IDisposable
    {
        /// <summary>
        /// A compiled vertex shader.
        /// </summary>
        public VertexShaderResource VertexShader;
        /// <summary>
        /// Binding context object for the vertex shader.
        /// </summary>
        public GeometryBindingContext BindingContext;

        /// <summary>
        /// Disposes of all disposable fields in the instance.
        /// </summary>
        public void Dispose()
        {
            // Both members are cleared by ref, so repeated Dispose calls are harmless.
            Utilities.SafeDispose(ref VertexShader);
            Utilities.SafeDispose(ref BindingContext);
        }
    }
}
