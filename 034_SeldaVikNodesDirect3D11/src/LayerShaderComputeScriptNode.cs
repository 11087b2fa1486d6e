/*
 * Registers ComputeBinaryNode as a patch node whose HLSL effect script is compiled as an Effect
 * bytecode type, so loaded bytes go to a ShaderLayerComputeRenderer.
 */
using SeldaVik.Core;
using SeldaVik.Core.Graphics;
using SeldaVik.Graph.Interface;
using SeldaVik.Graphics.Direct3D11;
using SeldaVik.Graphics.Direct3D11.Effects;
using SeldaVik.Graphics.Direct3D11.LayerShaders;
using SeldaVik.Runtime;
using SeldaVik.Runtime.Scripting;

namespace SeldaVik.Nodes.Direct3D11
{
    [RootPatchNode(
        Name = "ComputeShader",
        Category = "Direct3D11",
        Author = "daldetro",
        SystemName = "flt.library.direct3d11.renderlayercomputeshader",
        Header = "CodeFile")]
    [Script("HLSL_Effect", "ComputeShader.fx", "fx")]
    [ShaderByteCodeType(ShaderByteCodeType.Effect)]
    public class LayerShaderComputeScriptNode : ComputeBinaryNode
    {
        /// <summary>
        /// Only forwards the device; the factory in ComputeBinaryNode does the rest.
        /// </summary>
        public LayerShaderComputeScriptNode(Direct3D11GraphicsDevice graphicsDevice) : base(graphicsDevice)
        {
        }
    }
}
