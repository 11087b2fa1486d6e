/*
 * Builds a compute effect for a node. It loads host source, lets the connection handlers splice in
 * subshader code and add macros, and compiles the result through ShaderManager keyed by the node
 * id.
 */
using SeldaVik.Core.Model.Graph;
using FeralTic.DX11;
using System.Collections.Generic;
using SeldaVik.DX11;
using SeldaVik.DX11.SceneGraph;
using SeldaVik.Core.Model;
using SharpDX.Direct3D;
using Newtonsoft.Json;
using SeldaVik.API;

namespace SeldaVik.Core.DX11.Rendering
{
    public class ComputeLibraryCompiler : IComputeLibraryHandler
    {
        public DX11Effect GetShader(Node node, string hostPath, LibraryConnectionHandlers connections, List<ShaderMacro> macros)
        {
           
            
            string codeSource = ShaderManager.Instance.GetShaderHostCode(hostPath);
            var processed = connections.ProcessCode(codeSource);
            // The caller's macro list is copied, so the macros from the connections do not change
            // it.
            List<ShaderMacro> macroadd = new List<ShaderMacro>(macros);
            macroadd.AddRange(processed.Item2);
            var id = node.Id;

            var shader = ShaderManager.Instance.GetHostShader(id, hostPath, processed.Item1, macroadd.ToArray());
            return shader;
            
        }
    }

}
