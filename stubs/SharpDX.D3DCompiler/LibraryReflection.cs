// Stand-in for SharpDX.D3DCompiler's library reflection (LibraryReflection, FunctionReflection,
// FunctionParameterReflection, ParameterDescription; not served here, see README.md). It answers
// from the source a stand-in lib_5_0 compile kept: its exported functions, with every constant
// buffer and binding of the library.
using System;
using System.Linq;
using SharpDX.Direct3D;

namespace SharpDX.D3DCompiler
{
    public struct ParameterDescription
    {
        public string Name;
        public string SemanticName;
        public ShaderVariableType Type;
        public ShaderVariableClass Class;
        public int Rows;
        public int Columns;
        public InterpolationMode InterpolationMode;
        public ParameterFlags Flags;
        public int FirstInRegister;
        public int FirstInComponent;
        public int FirstOutRegister;
        public int FirstOutComponent;

        internal static ParameterDescription From(HlslType type, string name, string semantic, ParameterFlags flags)
        {
            // No registers are assigned here, so the first in/out register and component fields
            // stay zero and InterpolationMode stays Undefined, where Direct3D's library reflection
            // fills them in from the compiled function.
            return new ParameterDescription { Name = name, SemanticName = semantic, Type = type.Type, Class = type.Class, Rows = type.Rows, Columns = type.Columns, Flags = flags, InterpolationMode = InterpolationMode.Undefined };
        }
    }

    public struct FunctionDescription
    {
        public string Name;
        public int ConstantBuffers;
        public int BoundResources;
        public int FunctionParameterCount;
        public bool HasReturn;
    }

    public class FunctionParameterReflection
    {
        internal FunctionParameterReflection(ParameterDescription description)
        {
            Description = description;
        }

        public ParameterDescription Description { get; private set; }
    }

    public class FunctionReflection
    {
        internal FunctionReflection(HlslFunction function, ConstantBuffer[] buffers, InputBindingDescription[] bindings)
        {
            ConstantBuffers = buffers;
            ResourceBindings = bindings;
            Parameters = function.Parameters.Select(p => new FunctionParameterReflection(ParameterDescription.From(p.Type, p.Name, p.Semantic, p.Flags))).ToArray();
            if (function.Return != null)
                ReturnParameter = new FunctionParameterReflection(ParameterDescription.From(function.Return, null, function.ReturnSemantic, ParameterFlags.None));
            Description = new FunctionDescription { Name = function.Name, ConstantBuffers = buffers.Length, BoundResources = bindings.Length, FunctionParameterCount = Parameters.Length, HasReturn = ReturnParameter != null };
        }

        public FunctionDescription Description { get; private set; }

        public ConstantBuffer[] ConstantBuffers { get; private set; }

        public InputBindingDescription[] ResourceBindings { get; private set; }

        public FunctionParameterReflection[] Parameters { get; private set; }

        public FunctionParameterReflection ReturnParameter { get; private set; }

        /// <summary>Index -1 is the return value, as in Direct3D's reflection (void for a function
        /// returning nothing).</summary>
        public FunctionParameterReflection GetFunctionParameter(int index)
        {
            if (index == -1)
                return ReturnParameter ?? new FunctionParameterReflection(new ParameterDescription { Type = ShaderVariableType.Void, Class = ShaderVariableClass.Scalar, InterpolationMode = InterpolationMode.Undefined });
            return Parameters[index];
        }

        public ConstantBuffer GetConstantBufferByIndex(int index)
        {
            return ConstantBuffers[index];
        }

        public void GetResourceBindingDescription(int index, out InputBindingDescription description)
        {
            description = ResourceBindings[index];
        }

        public InputBindingDescription GetResourceBindingDescription(string name)
        {
            foreach (var binding in ResourceBindings)
                if (binding.Name == name)
                    return binding;
            throw ShaderBytecode.Failure(Result.InvalidArg, "No binding named " + name);
        }
    }

    public struct LibraryDescription
    {
        public int FunctionCount;
    }

    public class LibraryReflection : DisposeBase
    {
        readonly ReflectedMemory memory = new ReflectedMemory();

        public LibraryReflection(byte[] data)
        {
            ShaderBytecode.Decode(data, out var source, out var entryPoint, out var profile);
            var declarations = HlslDeclarations.Parse(source);
            var buffers = declarations.Buffers.Select(b => new ConstantBuffer(b, memory)).ToArray();
            var bindings = declarations.Bindings.ToArray();
            Functions = declarations.Functions.Where(f => f.Exported).Select(f => new FunctionReflection(f, buffers, bindings)).ToArray();
        }

        public FunctionReflection[] Functions { get; private set; }

        public LibraryDescription Description => new LibraryDescription { FunctionCount = Functions.Length };

        public FunctionReflection GetFunctionByIndex(int index)
        {
            return Functions[index];
        }

        protected override void Dispose(bool disposing)
        {
            memory.Dispose();
        }
    }
}
