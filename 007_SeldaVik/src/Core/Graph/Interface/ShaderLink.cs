/*
 * Names which output parameter of which linking node feeds a shader input, with optional swizzle
 * strings and a referenced link; the generic form also carries a typed value.
 */
using SeldaVik.Graph.Interface;
using SeldaVik.Graph.Interface.RootPatch;
using SeldaVik.Nodes.DX11.Shader;

using SharpDX.D3DCompiler;
using SeldaVik.API;
using FeralTic.DX11;
using System.Windows.Forms;

namespace SeldaVik.Core.Graph.Interface
{
    public class ShaderLink
    {
        public LinkingNode Node { get; set; }
        public int ParameterIndex { get; set; }
        public string SwizzleSrc { get; set; }
        public string SwizzleDst { get; set; }
        public ShaderLink SwizzleRef { get; set; }
    }

    public class ShaderLink<T> : ShaderLink
    {
        public T PinValue { get; set; }
    }
}
