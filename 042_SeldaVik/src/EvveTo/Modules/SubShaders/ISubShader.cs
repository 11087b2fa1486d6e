using System;
using FeralTic.DX11;
using SharpDX.Direct3D;

namespace EvveTo.Modules.SubShaders
{
    /// <summary>
    /// A function that a modifier host pastes into its shader (BaseCode, called by FunctionName)
    /// and whose values it sets on the compiled host (Apply), after UpdateProperties.
    /// </summary>
    public interface ISubShader
    {
        eSubShaderObjectType SubShaderType { get; }

        string FunctionName { get; }

        string BaseCode { get; }

        ShaderMacro[] Defines { get; }

        /// <summary>
        /// Set by the node to refresh the properties from its pins; may be null.
        /// </summary>
        Action UpdateProperties { get; set; }

        /// <summary>
        /// Raised when the code or defines changed, so the host compiles again.
        /// </summary>
        event EventHandler WantRecompile;

        void Initialize(RenderDevice device, SeldaVik.DX11.ShaderManager shaderManager);

        void Apply(EffectInstance instance);
    }
}
