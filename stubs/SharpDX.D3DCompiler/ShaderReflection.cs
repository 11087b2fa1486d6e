// Stand-in for SharpDX.D3DCompiler's shader reflection (ShaderReflection, ConstantBuffer,
// ShaderReflectionVariable, ShaderReflectionType and their descriptions; not served here, see
// README.md). It answers from the source, entry point and profile that a stand-in compile kept:
// see HlslDeclarations for what is read from the source.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using SharpDX.Direct3D;

namespace SharpDX.D3DCompiler
{
    public struct InputBindingDescription
    {
        public string Name;
        public ShaderInputType Type;
        public int BindPoint;
        public int BindCount;
        public ShaderResourceViewDimension Dimension;
        public ResourceReturnType ReturnType;
        public int NumSamples;
    }

    public struct ShaderDescription
    {
        public int ConstantBuffers;
        public int BoundResources;
        public int InputParameters;
        public int OutputParameters;
    }

    public struct ShaderParameterDescription
    {
        public string SemanticName;
        public int SemanticIndex;
    }

    public struct ConstantBufferDescription
    {
        public string Name;
        public ConstantBufferType Type;
        public int VariableCount;
        public int Size;
    }

    public struct ShaderVariableDescription
    {
        public string Name;
        public int StartOffset;
        public int Size;
        public IntPtr DefaultValue;
    }

    public struct ShaderTypeDescription
    {
        public ShaderVariableClass Class;
        public ShaderVariableType Type;
        public int RowCount;
        public int ColumnCount;
        public int ElementCount;
        public string Name;
    }

    public class ShaderReflectionType
    {
        internal ShaderReflectionType(HlslType type, int elements)
        {
            Description = new ShaderTypeDescription { Class = type.Class, Type = type.Type, RowCount = type.Rows, ColumnCount = type.Columns, ElementCount = elements, Name = type.Name };
        }

        public ShaderTypeDescription Description { get; private set; }
    }

    public class ShaderReflectionVariable
    {
        readonly ShaderReflectionType type;

        internal ShaderReflectionVariable(HlslVariable variable, IntPtr defaultValue)
        {
            type = new ShaderReflectionType(variable.Type, variable.Elements);
            Description = new ShaderVariableDescription { Name = variable.Name, StartOffset = variable.Offset, Size = variable.Size, DefaultValue = defaultValue };
        }

        public ShaderVariableDescription Description { get; private set; }

        public ShaderReflectionType GetVariableType()
        {
            return type;
        }
    }

    public class ConstantBuffer
    {
        readonly ShaderReflectionVariable[] variables;

        internal ConstantBuffer(HlslBuffer buffer, ReflectedMemory memory)
        {
            variables = buffer.Variables.Select(v => new ShaderReflectionVariable(v, memory.Hold(HlslDeclarations.DefaultBytes(v)))).ToArray();
            // Every buffer is reported with type ConstantBuffer here, while Direct3D's reflection
            // reports a tbuffer as TextureBuffer.
            Description = new ConstantBufferDescription { Name = buffer.Name, Type = ConstantBufferType.ConstantBuffer, VariableCount = variables.Length, Size = buffer.Size };
        }

        public ConstantBufferDescription Description { get; private set; }

        public ShaderReflectionVariable GetVariable(int index)
        {
            return variables[index];
        }
    }

    /// <summary>Stand-in plumbing: the unmanaged copies of default values, freed with the reflection.</summary>
    internal sealed class ReflectedMemory : DisposeBase
    {
        readonly List<IntPtr> blocks = new List<IntPtr>();

        public IntPtr Hold(byte[] bytes)
        {
            if (bytes == null)
                return IntPtr.Zero;
            var block = Marshal.AllocHGlobal(bytes.Length);
            Marshal.Copy(bytes, 0, block, bytes.Length);
            blocks.Add(block);
            return block;
        }

        protected override void Dispose(bool disposing)
        {
            foreach (var block in blocks)
                Marshal.FreeHGlobal(block);
            blocks.Clear();
        }
    }

    public class ShaderReflection : DisposeBase
    {
        readonly ReflectedMemory memory = new ReflectedMemory();
        readonly ConstantBuffer[] buffers;
        readonly InputBindingDescription[] bindings;
        readonly ShaderParameterDescription[] inputs;
        readonly ShaderParameterDescription[] outputs;

        public ShaderReflection(byte[] shaderBytecode)
        {
            ShaderBytecode.Decode(shaderBytecode, out var source, out var entryPoint, out var profile);
            var declarations = HlslDeclarations.Parse(source);
            buffers = declarations.Buffers.Select(b => new ConstantBuffer(b, memory)).ToArray();
            bindings = declarations.Bindings.ToArray();

            // An entry point that is not found in the source gives no input or output parameters
            // here, while a real compile with that entry point would have failed.
            var entry = declarations.Functions.LastOrDefault(f => f.Name == entryPoint);
            var inputSemantics = new List<string>();
            var outputSemantics = new List<string>();
            if (entry != null)
            {
                outputSemantics.AddRange(HlslDeclarations.Semantics(entry.Return, entry.ReturnSemantic));
                foreach (var parameter in entry.Parameters)
                {
                    if (parameter.Flags.HasFlag(ParameterFlags.In))
                        inputSemantics.AddRange(HlslDeclarations.Semantics(parameter.Type, parameter.Semantic));
                    if (parameter.Flags.HasFlag(ParameterFlags.Out))
                        outputSemantics.AddRange(HlslDeclarations.Semantics(parameter.Type, parameter.Semantic));
                }
            }
            inputs = inputSemantics.Select(Split).ToArray();
            outputs = outputSemantics.Select(Split).ToArray();
            Description = new ShaderDescription { ConstantBuffers = buffers.Length, BoundResources = bindings.Length, InputParameters = inputs.Length, OutputParameters = outputs.Length };
        }

        /// <summary>TEXCOORD1 is the semantic TEXCOORD with index 1, as reflection reports it.</summary>
        static ShaderParameterDescription Split(string semantic)
        {
            var name = semantic.TrimEnd("0123456789".ToCharArray());
            return new ShaderParameterDescription { SemanticName = name, SemanticIndex = name.Length < semantic.Length ? int.Parse(semantic.Substring(name.Length)) : 0 };
        }

        public ShaderDescription Description { get; private set; }

        public ConstantBuffer GetConstantBuffer(int index)
        {
            return buffers[index];
        }

        public InputBindingDescription GetResourceBindingDescription(int index)
        {
            return bindings[index];
        }

        public ShaderParameterDescription GetInputParameterDescription(int index)
        {
            return inputs[index];
        }

        public ShaderParameterDescription GetOutputParameterDescription(int index)
        {
            return outputs[index];
        }

        protected override void Dispose(bool disposing)
        {
            memory.Dispose();
        }
    }
}
