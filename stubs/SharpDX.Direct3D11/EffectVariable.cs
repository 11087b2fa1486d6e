// Stand-in for SharpDX.Direct3D11.EffectVariable and EffectType (Effects11; not served here, see
// README.md): a variable of an effect as its kept source declares it (name, semantic, type,
// annotations, initializer, constant buffer). The value a variable is set to is kept and reads back
// through any of its forms (AsScalar, AsVector, AsMatrix, AsShaderResource …), converted between
// float, int and bool as Effects11 converts. A variable that isn't declared, or a form that doesn't
// fit its type, is invalid (IsValid false): setting it does nothing and reading it gives zeros. An
// annotation that isn't declared is null.
using System;
using System.Linq;
using SharpDX.D3DCompiler;
using SharpDX.DXGI;

namespace SharpDX.Direct3D11
{
    /// <summary>Stand-in plumbing: the value of one declared variable, shared by all of its forms.</summary>
    internal sealed class EffectVariableValue
    {
        public EffectVariableValue(EffectVariableSource source)
        {
            Data = EffectSource.InitialBytes(source) ?? new byte[0];
            Objects = new object[Math.Max(1, source.Elements)];
            Text = EffectSource.InitialString(source);
        }

        /// <summary>Numeric components, 4 bytes each, of the declared scalar type.</summary>
        public byte[] Data;
        /// <summary>Views, buffers or class instances set, one an element.</summary>
        public object[] Objects;
        public string Text;
    }

    public class EffectVariable : StandInObject
    {
        readonly bool fits;
        EffectVariable[] annotations;

        internal EffectVariable(Effect effect, EffectVariableSource source, EffectVariableValue value)
        {
            Effect = effect;
            Source = source;
            Value = value;
            fits = source != null;
        }

        /// <summary>Another form of the same variable; valid where the form fits the variable's type.</summary>
        internal EffectVariable(EffectVariable variable, bool fits)
        {
            Effect = variable.Effect;
            Source = variable.Source;
            Value = variable.Value;
            this.fits = variable.IsValid && fits;
        }

        internal static EffectVariable Create(Effect effect, EffectVariableSource source, EffectVariableValue value)
        {
            return new EffectVariable(effect, source, value);
        }

        internal static EffectVariable Annotation(Effect effect, EffectVariableSource source)
        {
            return new EffectVariable(effect, source, new EffectVariableValue(source));
        }

        internal Effect Effect { get; private set; }

        internal EffectVariableSource Source { get; private set; }

        internal EffectVariableValue Value { get; private set; }

        internal EffectValueKind Kind => Source?.Type.Kind ?? EffectValueKind.Other;

        public bool IsValid => fits;

        public EffectVariableDescription Description
        {
            get
            {
                if (Source == null)
                    return new EffectVariableDescription();
                return new EffectVariableDescription { Name = Source.Name, Semantic = Source.Semantic };
            }
        }

        public EffectType TypeInfo => new EffectType(Source);

        /// <summary>The constant buffer that holds this variable; null for one outside any (a resource).</summary>
        public EffectConstantBuffer ParentConstantBuffer => Effect?.BufferOf(Source);

        public EffectVariable GetAnnotationByName(string name)
        {
            if (Source == null)
                return null;
            if (annotations == null)
                annotations = Source.Annotations.Select(a => Annotation(Effect, a)).ToArray();
            return annotations.FirstOrDefault(a => a.Source.Name == name);
        }

        bool IsNumeric(params ShaderVariableClass[] classes) => Kind == EffectValueKind.Numeric && classes.Contains(Source.Type.Class);

        public EffectScalarVariable AsScalar() => new EffectScalarVariable(this, IsNumeric(ShaderVariableClass.Scalar));

        public EffectVectorVariable AsVector() => new EffectVectorVariable(this, IsNumeric(ShaderVariableClass.Vector));

        public EffectMatrixVariable AsMatrix() => new EffectMatrixVariable(this, IsNumeric(ShaderVariableClass.MatrixRows, ShaderVariableClass.MatrixColumns));

        public EffectShaderResourceVariable AsShaderResource() => new EffectShaderResourceVariable(this, Kind == EffectValueKind.ShaderResource);

        public EffectUnorderedAccessViewVariable AsUnorderedAccessView() => new EffectUnorderedAccessViewVariable(this, Kind == EffectValueKind.UnorderedAccess);

        public EffectSamplerVariable AsSampler() => new EffectSamplerVariable(this, Kind == EffectValueKind.Sampler);

        public EffectStringVariable AsString() => new EffectStringVariable(this, Kind == EffectValueKind.String);

        public EffectInterfaceVariable AsInterface() => new EffectInterfaceVariable(this, Kind == EffectValueKind.Interface);

        public EffectClassInstanceVariable AsClassInstance() => new EffectClassInstanceVariable(this, Kind == EffectValueKind.ClassInstance);

        public virtual EffectConstantBuffer AsConstantBuffer() => new EffectConstantBuffer(Effect, null);

        int Count => fits ? Value.Data.Length / 4 : 0;

        ShaderVariableType ScalarType => Source.Type.Type;

        /// <summary>Writes one component, converted to the declared scalar type.</summary>
        internal void Put(int index, float value)
        {
            if (index >= Count) return;
            var bytes = ScalarType == ShaderVariableType.Float || ScalarType == ShaderVariableType.Void ? BitConverter.GetBytes(value)
                : ScalarType == ShaderVariableType.Bool ? BitConverter.GetBytes(value != 0 ? 1 : 0) : BitConverter.GetBytes((int)value);
            System.Buffer.BlockCopy(bytes, 0, Value.Data, index * 4, 4);
        }

        internal void Put(int index, int value)
        {
            if (index >= Count) return;
            var bytes = ScalarType == ShaderVariableType.Float ? BitConverter.GetBytes((float)value)
                : ScalarType == ShaderVariableType.Bool ? BitConverter.GetBytes(value != 0 ? 1 : 0) : BitConverter.GetBytes(value);
            System.Buffer.BlockCopy(bytes, 0, Value.Data, index * 4, 4);
        }

        internal float FloatAt(int index)
        {
            if (index >= Count) return 0;
            return ScalarType == ShaderVariableType.Float || ScalarType == ShaderVariableType.Void ? BitConverter.ToSingle(Value.Data, index * 4) : BitConverter.ToInt32(Value.Data, index * 4);
        }

        internal int IntAt(int index)
        {
            if (index >= Count) return 0;
            return ScalarType == ShaderVariableType.Float || ScalarType == ShaderVariableType.Void ? (int)BitConverter.ToSingle(Value.Data, index * 4) : BitConverter.ToInt32(Value.Data, index * 4);
        }

        /// <summary>Copies a value's bytes as they are (a struct set whole), as far as the variable holds.</summary>
        internal void PutRaw(byte[] bytes, int byteOffset)
        {
            if (!fits || byteOffset >= Value.Data.Length) return;
            System.Buffer.BlockCopy(bytes, 0, Value.Data, byteOffset, Math.Min(bytes.Length, Value.Data.Length - byteOffset));
        }

        internal void PutObject(int index, object value)
        {
            if (fits && index >= 0 && index < Value.Objects.Length)
                Value.Objects[index] = value;
        }

        internal T ObjectAt<T>(int index) where T : class
        {
            return fits && index >= 0 && index < Value.Objects.Length ? Value.Objects[index] as T : null;
        }
    }

    public class EffectType
    {
        internal EffectType(EffectVariableSource source)
        {
            if (source == null)
                return;
            var type = source.Type;
            Description = new EffectTypeDescription { TypeName = type.Name, Columns = type.Kind == EffectValueKind.Numeric ? type.Columns : 0 };
        }

        public EffectTypeDescription Description { get; private set; }
    }
}
