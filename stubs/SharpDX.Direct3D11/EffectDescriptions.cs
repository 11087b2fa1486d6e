// Stand-in for the SharpDX.Direct3D11 Effects11 descriptions (not served here; see README.md):
// filled from the declarations of the effect's kept source (see EffectSource). Called fields only.
using SharpDX.D3DCompiler;

namespace SharpDX.Direct3D11
{
    public struct EffectDescription
    {
        public int GlobalVariableCount;
        public int TechniqueCount;
    }

    public struct EffectTechniqueDescription
    {
        public string Name;
        public int PassCount;
    }

    public struct EffectPassDescription
    {
        public string Name;
        /// <summary>The input signature of the pass's vertex shader (its stand-in bytecode), or null without one.</summary>
        public ShaderSignature Signature;
    }

    public struct EffectVariableDescription
    {
        public string Name;
        public string Semantic;
    }

    public struct EffectTypeDescription
    {
        public string TypeName;
        public int Columns;
    }
}
