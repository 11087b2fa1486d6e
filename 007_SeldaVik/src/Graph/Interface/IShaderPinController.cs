using FeralTic.Resources.Shader.Semantics;
using SeldaVik.API;
using SeldaVik.Rendering.Entities;

namespace SeldaVik.Graph.Interface
{
    /// <summary>
    /// Exposes the sink pin it controls.
    /// </summary>
    public interface IShaderPinController
    {
        IDataSinkPinInstance Pin { get; }
    }
}
