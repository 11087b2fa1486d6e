using SeldaVik.Core.Graphics;

namespace SeldaVik.Graphics.Direct3D11.GpuGeometry
{
    /// <summary>
    /// Interface for geometry modifier functions.
    /// </summary>
    public interface IFunction
    {
        IShaderPart ShaderPart { get; }
        string FunctionName { get; }
        /// <summary>
        /// This binds the function to one modifier context, and ShaderPart supplies its code.
        /// </summary>
        void Attach(GeometryModifierContext modifierContext);
    }
}
