/*
 * Registers EffectUnitNode as a patch node backed by an HLSL effect script, with its attributes
 * declaring a USE_MASK boolean macro in zero/one mode and pixel shader bytecode.
 */
using SeldaVik.Graph.Interface;
using SeldaVik.Graphics.Direct3D11;
using SeldaVik.Graphics.Direct3D11.Effects;
using SeldaVik.Runtime;
using SeldaVik.Runtime.Scripting;

namespace SeldaVik.Nodes.Direct3D11
{
    [RootPatchNode(
        Name = "EffectUnit",
        Category = "Direct3D11",
        Author = "daldetro",
        SystemName = "flt.library.direct3d11.effectunit",
        Header = "CodeFile")]
    [Script("HLSL_Effect", "EffectUnit.fx", "fx")]
    [Core.Graphics.ShaderBoolMacro("USE_MASK", Core.Graphics.ShaderBoolMacro.Mode.ZeroOne)]
    [Core.Graphics.ShaderByteCodeType(Core.Graphics.ShaderByteCodeType.PixelShader)]
    public class EffectUnitScriptNode : EffectUnitNode
    {
        /// <summary>
        /// Adds nothing to construction, so renderer creation comes entirely from the
        /// EffectUnitNode factory.
        /// </summary>
        public EffectUnitScriptNode(Direct3D11GraphicsDevice graphicsDevice) : base(graphicsDevice)
        {
        }
    }

}
