using SharpDX.D3DCompiler;
using System;

namespace SeldaVik.Core.DX11.ShaderGraph
{
    /// <summary>
    /// Represents a source of libraries modules used on shaders as extended functions
    /// </summary>
    public interface IFunctionLibrarySource
    {
        /// <summary>
        /// Gets the compiled library module
        /// </summary>
        ShaderBytecode Module { get; }

        /// <summary>
        /// Occurs when the library is changed
        /// </summary>
        event EventHandler LibraryChanged;
    }
}
