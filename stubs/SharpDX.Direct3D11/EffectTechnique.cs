// Stand-in for SharpDX.Direct3D11.EffectTechnique and EffectPass (Effects11; not served here, see
// README.md): a technique and its passes as the effect's kept source declares them, with their
// annotations. A technique or pass that isn't declared is an empty one (no name, no passes), as
// Effects11 hands back an invalid one. Applying a pass sets nothing more: there is no GPU to run its shaders.
using System.Collections.Generic;
using System.Linq;
using SharpDX.D3DCompiler;
using SharpDX.DXGI;

namespace SharpDX.Direct3D11
{
    public class EffectTechnique : StandInObject
    {
        readonly EffectPass[] passes;
        readonly EffectVariable[] annotations;

        internal EffectTechnique(Effect effect, EffectTechniqueSource source)
        {
            Effect = effect;
            passes = source == null ? new EffectPass[0] : source.Passes.Select(p => new EffectPass(this, p)).ToArray();
            annotations = source == null ? new EffectVariable[0] : source.Annotations.Select(a => EffectVariable.Annotation(effect, a)).ToArray();
            Description = new EffectTechniqueDescription { Name = source?.Name, PassCount = passes.Length };
        }

        internal Effect Effect { get; private set; }

        public EffectTechniqueDescription Description { get; private set; }

        public EffectPass GetPassByIndex(int index)
        {
            return index >= 0 && index < passes.Length ? passes[index] : new EffectPass(this, null);
        }

        /// <summary>Null when the technique declares no such annotation.</summary>
        public EffectVariable GetAnnotationByName(string name)
        {
            return annotations.FirstOrDefault(a => a.Source.Name == name);
        }
    }

    public class EffectPass : StandInObject
    {
        readonly EffectPassSource source;
        readonly EffectVariable[] annotations;
        ShaderSignature signature;

        internal EffectPass(EffectTechnique technique, EffectPassSource source)
        {
            this.source = source;
            Technique = technique;
            annotations = source == null ? new EffectVariable[0] : source.Annotations.Select(a => EffectVariable.Annotation(technique.Effect, a)).ToArray();
        }

        internal EffectTechnique Technique { get; private set; }

        public EffectPassDescription Description
        {
            get { return new EffectPassDescription { Name = source?.Name, Signature = Signature() }; }
        }

        /// <summary>The vertex shader's input signature: its entry point compiled from the effect's source by the D3DCompiler stand-in.</summary>
        ShaderSignature Signature()
        {
            if (signature != null || source == null)
                return signature;
            var vertexShader = source.Shaders.FirstOrDefault(s => s.Stage == "Vertex");
            if (vertexShader == null)
                return null;
            var compiled = ShaderBytecode.Compile(Technique.Effect.Source, vertexShader.EntryPoint, vertexShader.Profile);
            if (!compiled.HasErrors)
                signature = new ShaderSignature(compiled.Bytecode.Data);
            return signature;
        }

        /// <summary>Null when the pass declares no such annotation.</summary>
        public EffectVariable GetAnnotationByName(string name)
        {
            return annotations.FirstOrDefault(a => a.Source.Name == name);
        }

        /// <summary>Sets the pass's shaders and states on the context: nothing more here.</summary>
        public void Apply(DeviceContext context)
        {
        }
    }
}
