/*
 * Resolves a compiled effect for a graph node from a host path, library connection handlers and a
 * list of shader macros.
 */
using FeralTic.DX11;
using SeldaVik.API;
using SeldaVik.Core.DX11.Library;
using SeldaVik.Core.Model.Graph;
using SharpDX.Direct3D;
using System.Collections.Generic;

namespace SeldaVik.Core.DX11.Rendering
{
    public interface IComputeLibraryHandler
    {
        DX11Effect GetShader(Node node, string hostPath, LibraryConnectionHandlers connections, List<ShaderMacro> macros);
    }
}
