// Stand-in for the typed forms of SharpDX.Direct3D11.EffectVariable (Effects11; not served here,
// see README.md): scalar, vector, matrix, shader resource, unordered access view, constant buffer,
// interface, class instance and string. Each form reads and writes the value its variable keeps
// (see EffectVariable); on an invalid form a set does nothing and a get gives zeros or null.
using System;
using System.Linq;
using SharpDX.D3DCompiler;

namespace SharpDX.Direct3D11
{
    /// <summary>
    /// No form here reaches a device: a set only keeps the value in memory, and SetConstantBuffer
    /// only records the buffer, where Effects11 would upload changed constants, or bind the given
    /// buffer, when a pass is applied.
    /// </summary>
    public class EffectScalarVariable : EffectVariable
    {
        internal EffectScalarVariable(EffectVariable variable, bool fits) : base(variable, fits) { }

        public void Set(float value) => Put(0, value);

        public void Set(int value) => Put(0, value);

        public void Set(uint value) => Put(0, unchecked((int)value));

        public void Set(bool value) => Put(0, value ? 1 : 0);

        public void Set(float[] values)
        {
            for (int i = 0; i < values.Length; i++) Put(i, values[i]);
        }

        public void Set(int[] values)
        {
            for (int i = 0; i < values.Length; i++) Put(i, values[i]);
        }

        public void Set(bool[] values)
        {
            for (int i = 0; i < values.Length; i++) Put(i, values[i] ? 1 : 0);
        }

        public float GetFloat() => FloatAt(0);

        public int GetInt() => IntAt(0);

        public bool GetBool() => FloatAt(0) != 0;
    }

    public class EffectVectorVariable : EffectVariable
    {
        internal EffectVectorVariable(EffectVariable variable, bool fits) : base(variable, fits) { }

        int Columns => Source?.Type.Columns ?? 0;

        void PutVector(int element, params float[] components)
        {
            for (int i = 0; i < Math.Min(components.Length, Columns); i++) Put(element * Columns + i, components[i]);
        }

        void PutVector(int element, params int[] components)
        {
            for (int i = 0; i < Math.Min(components.Length, Columns); i++) Put(element * Columns + i, components[i]);
        }

        public void Set(Vector2 value) => PutVector(0, value.X, value.Y);

        public void Set(Vector3 value) => PutVector(0, value.X, value.Y, value.Z);

        public void Set(Vector4 value) => PutVector(0, value.X, value.Y, value.Z, value.W);

        public void Set(Color4 value) => PutVector(0, value.Red, value.Green, value.Blue, value.Alpha);

        public void Set(Int4 value) => PutVector(0, value.X, value.Y, value.Z, value.W);

        public void Set(Vector2[] values)
        {
            for (int i = 0; i < values.Length; i++) PutVector(i, values[i].X, values[i].Y);
        }

        public void Set(Vector3[] values)
        {
            for (int i = 0; i < values.Length; i++) PutVector(i, values[i].X, values[i].Y, values[i].Z);
        }

        public void Set(Vector4[] values)
        {
            for (int i = 0; i < values.Length; i++) PutVector(i, values[i].X, values[i].Y, values[i].Z, values[i].W);
        }

        /// <summary>Any other value (a struct of floats or ints): its bytes as they are.</summary>
        public void Set<T>(T value) where T : struct => PutRaw(Bytes(value), 0);

        public Vector4 GetFloatVector()
        {
            var c = Enumerable.Range(0, 4).Select(i => i < Columns ? FloatAt(i) : 0f).ToArray();
            return new Vector4(c[0], c[1], c[2], c[3]);
        }

        internal static byte[] Bytes<T>(T value) where T : struct
        {
            var bytes = new byte[Utilities.SizeOf<T>()];
            unsafe
            {
                fixed (byte* pointer = bytes)
                    Utilities.Write((IntPtr)pointer, ref value);
            }
            return bytes;
        }
    }

    public class EffectMatrixVariable : EffectVariable
    {
        internal EffectMatrixVariable(EffectVariable variable, bool fits) : base(variable, fits) { }

        int Rows => Source?.Type.Rows ?? 0;

        int Columns => Source?.Type.Columns ?? 0;

        void PutMatrix(int element, Matrix value)
        {
            for (int r = 0; r < Rows; r++)
                for (int c = 0; c < Columns; c++)
                    Put((element * Rows + r) * Columns + c, value[r, c]);
        }

        public void SetMatrix(Matrix value) => PutMatrix(0, value);

        public void SetMatrix(ref Matrix value) => PutMatrix(0, value);

        public void SetMatrix(Matrix[] values)
        {
            for (int i = 0; i < values.Length; i++) PutMatrix(i, values[i]);
        }

        public void SetMatrixTranspose(Matrix value) => PutMatrix(0, Matrix.Transpose(value));

        public Matrix GetMatrix()
        {
            var value = new Matrix();
            for (int r = 0; r < Rows; r++)
                for (int c = 0; c < Columns; c++)
                    value[r, c] = FloatAt(r * Columns + c);
            return value;
        }
    }

    public class EffectShaderResourceVariable : EffectVariable
    {
        internal EffectShaderResourceVariable(EffectVariable variable, bool fits) : base(variable, fits) { }

        public void SetResource(ShaderResourceView view) => PutObject(0, view);

        public void SetResourceArray(ShaderResourceView[] views)
        {
            for (int i = 0; i < views.Length; i++) PutObject(i, views[i]);
        }

        public ShaderResourceView GetResource() => ObjectAt<ShaderResourceView>(0);
    }

    public class EffectSamplerVariable : EffectVariable
    {
        internal EffectSamplerVariable(EffectVariable variable, bool fits) : base(variable, fits) { }

        public void SetSampler(int index, SamplerState sampler) => PutObject(index, sampler);
    }

    public class EffectUnorderedAccessViewVariable : EffectVariable
    {
        internal EffectUnorderedAccessViewVariable(EffectVariable variable, bool fits) : base(variable, fits) { }

        public void Set(UnorderedAccessView view) => PutObject(0, view);

        /// <summary>The initial count of an append/consume buffer goes to the GPU when the pass is applied: kept nowhere here.</summary>
        public void Set(UnorderedAccessView view, int initialCount) => PutObject(0, view);

        public UnorderedAccessView GetUnorderedAccessView() => ObjectAt<UnorderedAccessView>(0);
    }

    public class EffectConstantBuffer : EffectVariable
    {
        internal EffectConstantBuffer(Effect effect, EffectBufferSource buffer)
            : base(effect, buffer == null ? null : new EffectVariableSource { Name = buffer.Name, Type = new EffectTypeSource { Name = buffer.IsTextureBuffer ? "tbuffer" : "cbuffer", Kind = EffectValueKind.Other, Class = ShaderVariableClass.Object }, Annotations = buffer.Annotations }, null)
        {
            BufferSource = buffer;
            bound = new Buffer[1];
        }

        EffectConstantBuffer(EffectConstantBuffer buffer) : base(buffer, true)
        {
            BufferSource = buffer.BufferSource;
            bound = buffer.bound;
        }

        readonly Buffer[] bound;

        internal EffectBufferSource BufferSource { get; private set; }

        public override EffectConstantBuffer AsConstantBuffer() => new EffectConstantBuffer(this);

        public void SetConstantBuffer(Buffer buffer)
        {
            if (IsValid) bound[0] = buffer;
        }

        /// <summary>
        /// Gives null until SetConstantBuffer has stored a buffer, where Effects11, with none set,
        /// returns the constant buffer the effect created for itself.
        /// </summary>
        public Buffer GetConstantBuffer() => bound[0];
    }

    public class EffectInterfaceVariable : EffectVariable
    {
        internal EffectInterfaceVariable(EffectVariable variable, bool fits) : base(variable, fits) { }

        public EffectClassInstanceVariable ClassInstance
        {
            get { return ObjectAt<EffectClassInstanceVariable>(0); }
            set { PutObject(0, value); }
        }
    }

    public class EffectClassInstanceVariable : EffectVariable
    {
        internal EffectClassInstanceVariable(EffectVariable variable, bool fits) : base(variable, fits) { }
    }

    public class EffectStringVariable : EffectVariable
    {
        internal EffectStringVariable(EffectVariable variable, bool fits) : base(variable, fits) { }

        public string GetString() => IsValid ? Value.Text : null;
    }
}
