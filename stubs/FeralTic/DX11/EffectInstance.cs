// Stand-in for FeralTic's EffectInstance (the FeralTic DX11 layer, see README.md): an effect made
// on the device from a DX11Effect's bytecode, with a selected technique, its passes applied on a
// context, and variables set by semantic or by name (the effect stand-in keeps each value).
using System;
using System.Linq;
using SharpDX;
using SharpDX.Direct3D11;

namespace FeralTic.DX11
{
    /// <summary>
    /// Wraps a Direct3D 11 effect built on the device from a DX11Effect's bytecode, and selects its
    /// first technique at construction, so GetPass and ApplyPass work before any SelectTechnique
    /// call. ApplyPass applies a pass of the current technique on the RenderContext's device
    /// context. Each SetBySemantic and SetByName overload finds the variable by semantic or by name
    /// and hands the value to a private Set overload, which views the variable as a scalar, vector,
    /// matrix, shader resource or unordered access view to match the value's type. Dispose releases
    /// the wrapped effect.
    /// </summary>
    public class EffectInstance : IDisposable
    {
        public EffectInstance(DxDevice device, DX11Effect effect)
        {
            Effect = new Effect(device.Device, effect.ByteCode);
            SelectTechnique(0);
        }

        public Effect Effect { get; private set; }

        public EffectTechnique CurrentTechnique { get; private set; }

        /// <summary>The names of the effect's techniques, in their order.</summary>
        public string[] Techniques
        {
            get
            {
                return Enumerable.Range(0, Effect.Description.TechniqueCount)
                    .Select(i => Effect.GetTechniqueByIndex(i).Description.Name).ToArray();
            }
        }

        public void SelectTechnique(int index)
        {
            CurrentTechnique = Effect.GetTechniqueByIndex(index);
        }

        public void SelectTechnique(string name)
        {
            CurrentTechnique = Effect.GetTechniqueByName(name);
        }

        public EffectPass GetPass(int index)
        {
            return CurrentTechnique.GetPassByIndex(index);
        }

        public void ApplyPass(RenderContext context, int index = 0)
        {
            CurrentTechnique.GetPassByIndex(index).Apply(context.Context);
        }

        public EffectVariable GetVariableBySemantic(string semantic)
        {
            return Effect.GetVariableBySemantic(semantic);
        }

        public EffectVariable GetVariableByName(string name)
        {
            return Effect.GetVariableByName(name);
        }

        /// <summary>Binds the class instance of that name to the interface variable of that name.</summary>
        public void BindClass(string classInstanceName, string interfaceName)
        {
            Effect.GetVariableByName(interfaceName).AsInterface().ClassInstance = Effect.GetVariableByName(classInstanceName).AsClassInstance();
        }

        public void SetBySemantic(string semantic, float value) { Set(GetVariableBySemantic(semantic), value); }
        public void SetBySemantic(string semantic, int value) { Set(GetVariableBySemantic(semantic), value); }
        public void SetBySemantic(string semantic, uint value) { Set(GetVariableBySemantic(semantic), value); }
        public void SetBySemantic(string semantic, bool value) { Set(GetVariableBySemantic(semantic), value); }
        public void SetBySemantic(string semantic, float[] value) { Set(GetVariableBySemantic(semantic), value); }
        public void SetBySemantic(string semantic, int[] value) { Set(GetVariableBySemantic(semantic), value); }
        public void SetBySemantic(string semantic, Vector2 value) { Set(GetVariableBySemantic(semantic), value); }
        public void SetBySemantic(string semantic, Vector3 value) { Set(GetVariableBySemantic(semantic), value); }
        public void SetBySemantic(string semantic, Vector4 value) { Set(GetVariableBySemantic(semantic), value); }
        public void SetBySemantic(string semantic, Color4 value) { Set(GetVariableBySemantic(semantic), value); }
        public void SetBySemantic(string semantic, Int3 value) { Set(GetVariableBySemantic(semantic), value); }
        public void SetBySemantic(string semantic, Int4 value) { Set(GetVariableBySemantic(semantic), value); }
        public void SetBySemantic(string semantic, Vector2[] value) { Set(GetVariableBySemantic(semantic), value); }
        public void SetBySemantic(string semantic, Vector3[] value) { Set(GetVariableBySemantic(semantic), value); }
        public void SetBySemantic(string semantic, Vector4[] value) { Set(GetVariableBySemantic(semantic), value); }
        public void SetBySemantic(string semantic, Matrix value) { Set(GetVariableBySemantic(semantic), value); }
        public void SetBySemantic(string semantic, Matrix[] value) { Set(GetVariableBySemantic(semantic), value); }
        public void SetBySemantic(string semantic, ShaderResourceView value) { Set(GetVariableBySemantic(semantic), value); }
        public void SetBySemantic(string semantic, ShaderResourceView[] value) { Set(GetVariableBySemantic(semantic), value); }
        public void SetBySemantic(string semantic, UnorderedAccessView value) { Set(GetVariableBySemantic(semantic), value); }
        public void SetBySemantic(string semantic, UnorderedAccessView value, int counter) { GetVariableBySemantic(semantic).AsUnorderedAccessView().Set(value, counter); }

        public void SetByName(string name, float value) { Set(GetVariableByName(name), value); }
        public void SetByName(string name, int value) { Set(GetVariableByName(name), value); }
        public void SetByName(string name, uint value) { Set(GetVariableByName(name), value); }
        public void SetByName(string name, bool value) { Set(GetVariableByName(name), value); }
        public void SetByName(string name, float[] value) { Set(GetVariableByName(name), value); }
        public void SetByName(string name, int[] value) { Set(GetVariableByName(name), value); }
        public void SetByName(string name, Vector2 value) { Set(GetVariableByName(name), value); }
        public void SetByName(string name, Vector3 value) { Set(GetVariableByName(name), value); }
        public void SetByName(string name, Vector4 value) { Set(GetVariableByName(name), value); }
        public void SetByName(string name, Color4 value) { Set(GetVariableByName(name), value); }
        public void SetByName(string name, Int3 value) { Set(GetVariableByName(name), value); }
        public void SetByName(string name, Int4 value) { Set(GetVariableByName(name), value); }
        public void SetByName(string name, Vector2[] value) { Set(GetVariableByName(name), value); }
        public void SetByName(string name, Vector3[] value) { Set(GetVariableByName(name), value); }
        public void SetByName(string name, Vector4[] value) { Set(GetVariableByName(name), value); }
        public void SetByName(string name, Matrix value) { Set(GetVariableByName(name), value); }
        public void SetByName(string name, Matrix[] value) { Set(GetVariableByName(name), value); }
        public void SetByName(string name, ShaderResourceView value) { Set(GetVariableByName(name), value); }
        public void SetByName(string name, ShaderResourceView[] value) { Set(GetVariableByName(name), value); }
        public void SetByName(string name, UnorderedAccessView value) { Set(GetVariableByName(name), value); }
        public void SetByName(string name, SamplerState value) { GetVariableByName(name).AsSampler().SetSampler(0, value); }

        private static void Set(EffectVariable variable, float value) { variable.AsScalar().Set(value); }
        private static void Set(EffectVariable variable, int value) { variable.AsScalar().Set(value); }
        private static void Set(EffectVariable variable, uint value) { variable.AsScalar().Set(value); }
        private static void Set(EffectVariable variable, bool value) { variable.AsScalar().Set(value); }
        private static void Set(EffectVariable variable, float[] value) { variable.AsScalar().Set(value); }
        private static void Set(EffectVariable variable, int[] value) { variable.AsScalar().Set(value); }
        private static void Set(EffectVariable variable, Vector2 value) { variable.AsVector().Set(value); }
        private static void Set(EffectVariable variable, Vector3 value) { variable.AsVector().Set(value); }
        private static void Set(EffectVariable variable, Vector4 value) { variable.AsVector().Set(value); }
        private static void Set(EffectVariable variable, Color4 value) { variable.AsVector().Set(value); }
        private static void Set(EffectVariable variable, Int3 value) { variable.AsVector().Set<Int3>(value); }
        private static void Set(EffectVariable variable, Int4 value) { variable.AsVector().Set(value); }
        private static void Set(EffectVariable variable, Vector2[] value) { variable.AsVector().Set(value); }
        private static void Set(EffectVariable variable, Vector3[] value) { variable.AsVector().Set(value); }
        private static void Set(EffectVariable variable, Vector4[] value) { variable.AsVector().Set(value); }
        private static void Set(EffectVariable variable, Matrix value) { variable.AsMatrix().SetMatrix(value); }
        private static void Set(EffectVariable variable, Matrix[] value) { variable.AsMatrix().SetMatrix(value); }
        private static void Set(EffectVariable variable, ShaderResourceView value) { variable.AsShaderResource().SetResource(value); }
        private static void Set(EffectVariable variable, ShaderResourceView[] value) { variable.AsShaderResource().SetResourceArray(value); }
        private static void Set(EffectVariable variable, UnorderedAccessView value) { variable.AsUnorderedAccessView().Set(value); }

        public void Dispose()
        {
            Effect.Dispose();
        }
    }
}
