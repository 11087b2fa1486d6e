/*
 * Adds a parameterless GenerateHlsl to FunctionLinkingGraph that returns the graph's generated
 * HLSL as a string, passing flags 0 and releasing the blob afterwards.
 */
using SharpDX.D3DCompiler;
using SharpDX.Direct3D;

namespace SharpDX.D3DCompiler
{
    public static class FunctionLinkingGraphExtensionMethods
    {
        public static string GenerateHlsl(this FunctionLinkingGraph linkingGraph)
        {
            Blob hlsl;
            linkingGraph.GenerateHlsl(0, out hlsl);
            var hlslString = Utilities.BlobToString(hlsl);
            hlsl.Dispose();

            return hlslString;
        }
    }
}
