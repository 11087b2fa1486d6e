/*
 * Registers a patch node for an HLSL layer shader script compiled as an Effect, and hands
 * EffectBinaryHostNode a factory that builds a ShaderLayerRenderer from the device, container and
 * compiled bytes.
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
        Name = "LayerShader",
        Category = "Direct3D11",
        Author = "daldetro",
        SystemName = "flt.library.direct3d11.renderlayershader",
        Header = "CodeFile")]
    [Script("HLSL_Effect", "LayerShader.fx", "fx")]
    [ShaderByteCodeType(ShaderByteCodeType.Effect)]
    public class LayerShaderNode : EffectBinaryHostNode
    {
        /// <summary>
        /// The lambda receives the device, container and bytes from the base class, so this node
        /// keeps no renderer or byte state itself.
        /// </summary>
        public LayerShaderNode(Direct3D11GraphicsDevice graphicsDevice) : base(graphicsDevice, (Direct3D11GraphicsDevice dev, IRootNodeContainer c, byte[] data) =>
        {
            return new Graphics.Direct3D11.LayerShaders.ShaderLayerRenderer(dev, c, data);
        })
        {

        }
    }
}
