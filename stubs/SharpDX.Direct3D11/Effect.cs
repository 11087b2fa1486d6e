// Stand-in for SharpDX.Direct3D11.Effect, the Effects11 effect (not served here; see README.md).
// There is no effect compiler or GPU: the effect is made from the bytecode that the D3DCompiler
// stand-in keeps (source and profile) and answers from that source's declarations (see
// EffectSource): its techniques and passes, constant buffers and variables. A variable that is set
// keeps its value, which reads back; applying a pass sets nothing more.
using System.Collections.Generic;
using System.Linq;
using SharpDX.D3DCompiler;
using SharpDX.DXGI;

namespace SharpDX.Direct3D11
{
    public class Effect : StandInObject
    {
        readonly EffectTechnique[] techniques;
        readonly EffectVariable[] variables;
        readonly EffectConstantBuffer[] buffers;

        public Effect(Device device, byte[] effectByteCode, EffectFlags fxFlags = EffectFlags.None)
        {
            ShaderBytecode.Decode(effectByteCode, out var source, out var entryPoint, out var profile);
            if (!profile.StartsWith("fx_"))
                throw ShaderBytecode.Failure(Result.InvalidArg, "Not an effect bytecode (profile " + profile + ")");
            Source = source;
            var declarations = EffectSource.Parse(source);
            buffers = declarations.Buffers.Select(b => new EffectConstantBuffer(this, b)).ToArray();
            variables = declarations.Variables.Select(v => EffectVariable.Create(this, v, new EffectVariableValue(v))).ToArray();
            techniques = declarations.Techniques.Select(t => new EffectTechnique(this, t)).ToArray();
            Description = new EffectDescription { GlobalVariableCount = variables.Length, TechniqueCount = techniques.Length };
        }

        /// <summary>Stand-in plumbing: the preprocessed source the effect was compiled from.</summary>
        internal string Source { get; private set; }

        public EffectDescription Description { get; private set; }

        public EffectTechnique GetTechniqueByIndex(int index)
        {
            return index >= 0 && index < techniques.Length ? techniques[index] : new EffectTechnique(this, null);
        }

        public EffectTechnique GetTechniqueByName(string name)
        {
            return techniques.FirstOrDefault(t => t.Description.Name == name) ?? new EffectTechnique(this, null);
        }

        public EffectVariable GetVariableByIndex(int index)
        {
            return index >= 0 && index < variables.Length ? variables[index] : new EffectVariable(this, null, null);
        }

        public EffectVariable GetVariableByName(string name)
        {
            return variables.FirstOrDefault(v => v.Source.Name == name) ?? new EffectVariable(this, null, null);
        }

        /// <summary>Semantics match without regard to case, as Effects11 matches them.</summary>
        public EffectVariable GetVariableBySemantic(string semantic)
        {
            return variables.FirstOrDefault(v => v.Source.Semantic != null && string.Equals(v.Source.Semantic, semantic, System.StringComparison.OrdinalIgnoreCase)) ?? new EffectVariable(this, null, null);
        }

        public EffectConstantBuffer GetConstantBufferByName(string name)
        {
            return buffers.FirstOrDefault(b => b.BufferSource.Name == name) ?? new EffectConstantBuffer(this, null);
        }

        internal EffectConstantBuffer BufferOf(EffectVariableSource variable)
        {
            return variable?.Buffer == null ? null : buffers.FirstOrDefault(b => b.BufferSource == variable.Buffer);
        }
    }
}
