// Stand-in for SharpDX.D3DCompiler's function linking (FunctionLinkingGraph, LinkingNode, Module,
// ModuleInstance, Linker, ShaderSignature; not served here, see README.md). The graph keeps its
// signatures, calls and passed values, checks them as D3D's graph does (the function is exported
// by the module, parameter indices and directions fit), and writes them out as HLSL; linking
// compiles that HLSL after the used libraries, with their registers rebound as the instances say.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.RegularExpressions;
using SharpDX.Direct3D;

namespace SharpDX.D3DCompiler
{
    public class LinkingNode
    {
        internal ParameterDescription[] Signature;
        internal bool IsInput, IsOutput;
        internal string Namespace;
        internal Module Module;
        internal HlslFunction Function;
        internal int Index;
    }

    public class Module : DisposeBase
    {
        public Module(ShaderBytecode bytecode)
        {
            ShaderBytecode.Decode(bytecode.Data, out var source, out var entryPoint, out var profile);
            Source = source;
            Functions = HlslDeclarations.Parse(source).Functions.Where(f => f.Exported).ToList();
        }

        internal string Source { get; private set; }

        internal List<HlslFunction> Functions { get; private set; }

        /// <summary>
        /// Disposing frees nothing here, and the same holds for ModuleInstance,
        /// FunctionLinkingGraph and Linker, whereas in SharpDX these types wrap COM interfaces and
        /// Dispose releases the native object.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
        }
    }

    public class ModuleInstance : DisposeBase
    {
        internal readonly Dictionary<string, int> Rebinding = new Dictionary<string, int>();

        public ModuleInstance(Module module) : this("", module)
        {
        }

        public ModuleInstance(string nameSpace, Module module)
        {
            Namespace = nameSpace;
            Module = module;
        }

        internal ModuleInstance(FunctionLinkingGraph graph)
        {
            Graph = graph;
            Namespace = "";
        }

        internal string Namespace { get; private set; }

        internal Module Module { get; private set; }

        internal FunctionLinkingGraph Graph { get; private set; }

        public void BindConstantBuffer(int srcSlot, int dstSlot, int dstOffset)
        {
            // The dstOffset argument is ignored in this stub, so only the register slot is
            // rebound; D3D's BindConstantBuffer uses it as the offset within the destination
            // constant buffer.
            Rebind('b', srcSlot, dstSlot, 1);
        }

        public void BindSampler(int srcSlot, int dstSlot, int count)
        {
            Rebind('s', srcSlot, dstSlot, count);
        }

        public void BindResource(int srcSlot, int dstSlot, int count)
        {
            Rebind('t', srcSlot, dstSlot, count);
        }

        public void BindUnorderedAccessView(int srcSlot, int dstSlot, int count)
        {
            Rebind('u', srcSlot, dstSlot, count);
        }

        void Rebind(char register, int srcSlot, int dstSlot, int count)
        {
            for (int i = 0; i < count; i++)
                Rebinding[register.ToString() + (srcSlot + i)] = dstSlot + i;
        }

        /// <summary>The module's source with its registers rebound, in its namespace.</summary>
        internal string BoundSource()
        {
            var source = Regex.Replace(Module.Source, @"register\s*\(\s*([bstu])(\d+)\s*\)",
                m => Rebinding.TryGetValue(m.Groups[1].Value + m.Groups[2].Value, out var slot) ? "register(" + m.Groups[1].Value + slot + ")" : m.Value);
            return Namespace.Length == 0 ? source : "namespace " + Namespace + "\n{\n" + source + "\n}\n";
        }

        protected override void Dispose(bool disposing)
        {
        }
    }

    public class FunctionLinkingGraph : DisposeBase
    {
        readonly List<LinkingNode> nodes = new List<LinkingNode>();
        readonly List<Tuple<LinkingNode, int, string, LinkingNode, int, string>> passes = new List<Tuple<LinkingNode, int, string, LinkingNode, int, string>>();

        public string LastErrorString { get; private set; }

        public ModuleInstance CreateModuleInstance()
        {
            return new ModuleInstance(this);
        }

        public LinkingNode SetInputSignature(params ParameterDescription[] inputParameters)
        {
            return Add(new LinkingNode { IsInput = true, Signature = inputParameters });
        }

        public LinkingNode SetOutputSignature(params ParameterDescription[] outputParameters)
        {
            return Add(new LinkingNode { IsOutput = true, Signature = outputParameters });
        }

        public LinkingNode CallFunction(Module moduleWithFunctionPrototype, string functionName)
        {
            return CallFunction("", moduleWithFunctionPrototype, functionName);
        }

        public LinkingNode CallFunction(string moduleInstanceNamespace, Module moduleWithFunctionPrototype, string functionName)
        {
            var function = moduleWithFunctionPrototype.Functions.FirstOrDefault(f => f.Name == functionName);
            if (function == null)
                Fail("error X9215: function '" + functionName + "' is not exported by the module");
            return Add(new LinkingNode { Namespace = moduleInstanceNamespace ?? "", Module = moduleWithFunctionPrototype, Function = function });
        }

        public void PassValue(LinkingNode sourceNode, int sourceParameterIndex, LinkingNode destinationNode, int destinationParameterIndex)
        {
            PassValueWithSwizzle(sourceNode, sourceParameterIndex, null, destinationNode, destinationParameterIndex, null);
        }

        public void PassValueWithSwizzle(LinkingNode sourceNode, int sourceParameterIndex, string sourceSwizzle, LinkingNode destinationNode, int destinationParameterIndex, string destinationSwizzle)
        {
            if (!nodes.Contains(sourceNode) || !nodes.Contains(destinationNode))
                Fail("error X9201: the node does not belong to this graph");
            if (sourceNode.IsOutput || !Fits(sourceNode, sourceParameterIndex, ParameterFlags.Out))
                Fail(string.Format("error X9202: node {0} has no value to pass at parameter {1}", sourceNode.Index, sourceParameterIndex));
            if (destinationNode.IsInput || !Fits(destinationNode, destinationParameterIndex, ParameterFlags.In))
                Fail(string.Format("error X9203: node {0} takes no value at parameter {1}", destinationNode.Index, destinationParameterIndex));
            passes.Add(Tuple.Create(sourceNode, sourceParameterIndex, sourceSwizzle, destinationNode, destinationParameterIndex, destinationSwizzle));
        }

        public void GenerateHlsl(int uFlags, out Blob bufferOut)
        {
            bufferOut = NativeBlob.Create(Encoding.ASCII.GetBytes(GenerateSource("main")));
        }

        static bool Fits(LinkingNode node, int index, ParameterFlags direction)
        {
            if (node.Signature != null)
                return index >= 0 && index < node.Signature.Length;
            if (index == -1)
                return direction == ParameterFlags.Out && node.Function.Return != null;
            return index >= 0 && index < node.Function.Parameters.Count && node.Function.Parameters[index].Flags.HasFlag(direction);
        }

        LinkingNode Add(LinkingNode node)
        {
            node.Index = nodes.Count;
            nodes.Add(node);
            return node;
        }

        void Fail(string message)
        {
            LastErrorString = message;
            throw ShaderBytecode.Failure(Result.Fail, message);
        }

        internal IEnumerable<LinkingNode> Calls => nodes.Where(n => n.Function != null);

        /// <summary>The graph as an HLSL function: locals for every call's values, calls in order, values passed as linked.</summary>
        internal string GenerateSource(string entryName)
        {
            var input = nodes.FirstOrDefault(n => n.IsInput);
            var output = nodes.FirstOrDefault(n => n.IsOutput);
            var parameters = new List<string>();
            if (input != null)
                parameters.AddRange(input.Signature.Select((p, i) => "in " + TypeName(p) + " " + SignatureName(p, i, "in") + " : " + p.SemanticName));
            if (output != null)
                parameters.AddRange(output.Signature.Select((p, i) => "out " + TypeName(p) + " " + SignatureName(p, i, "out") + " : " + p.SemanticName));

            var body = new StringBuilder();
            foreach (var call in Calls)
            {
                for (int i = 0; i < call.Function.Parameters.Count; i++)
                    body.AppendFormat("    {0} n{1}_{2};\n", call.Function.Parameters[i].Type.Name, call.Index, i);
                if (call.Function.Return != null)
                    body.AppendFormat("    {0} n{1}_ret;\n", call.Function.Return.Name, call.Index);
            }
            foreach (var call in Calls)
            {
                AppendPasses(body, call);
                var arguments = string.Join(", ", call.Function.Parameters.Select((p, i) => "n" + call.Index + "_" + i));
                var name = (call.Namespace.Length == 0 ? "" : call.Namespace + "::") + call.Function.Name;
                body.AppendFormat(call.Function.Return != null ? "    n{0}_ret = {1}({2});\n" : "    {1}({2});\n", call.Index, name, arguments);
            }
            if (output != null)
                AppendPasses(body, output);
            return "void " + entryName + "(" + string.Join(", ", parameters) + ")\n{\n" + body + "}\n";
        }

        void AppendPasses(StringBuilder body, LinkingNode destination)
        {
            foreach (var pass in passes.Where(p => p.Item4 == destination))
            {
                var target = destination.IsOutput ? SignatureName(destination.Signature[pass.Item5], pass.Item5, "out") : "n" + destination.Index + "_" + pass.Item5;
                var value = pass.Item1.IsInput ? SignatureName(pass.Item1.Signature[pass.Item2], pass.Item2, "in") : "n" + pass.Item1.Index + "_" + (pass.Item2 == -1 ? "ret" : pass.Item2.ToString());
                body.AppendFormat("    {0}{1} = {2}{3};\n", target, Swizzle(pass.Item6), value, Swizzle(pass.Item3));
            }
        }

        static string Swizzle(string swizzle)
        {
            return string.IsNullOrEmpty(swizzle) ? "" : "." + swizzle;
        }

        static string SignatureName(ParameterDescription parameter, int index, string prefix)
        {
            return string.IsNullOrEmpty(parameter.Name) ? prefix + index : parameter.Name;
        }

        static string TypeName(ParameterDescription parameter)
        {
            var scalar = parameter.Type == ShaderVariableType.UInt ? "uint" : parameter.Type.ToString().ToLowerInvariant();
            switch (parameter.Class)
            {
                case ShaderVariableClass.Vector: return scalar + parameter.Columns;
                case ShaderVariableClass.MatrixRows: return "row_major " + scalar + parameter.Rows + "x" + parameter.Columns;
                case ShaderVariableClass.MatrixColumns: return scalar + parameter.Rows + "x" + parameter.Columns;
                default: return scalar;
            }
        }

        protected override void Dispose(bool disposing)
        {
        }
    }

    public class Linker : DisposeBase
    {
        readonly List<ModuleInstance> libraries = new List<ModuleInstance>();

        public void UseLibrary(ModuleInstance libraryMI)
        {
            libraries.Add(libraryMI);
        }

        /// <summary>Every call of the graph must reach a used library instance of its namespace and module.</summary>
        public ShaderBytecode Link(ModuleInstance entry, string entryName, string targetName, int uFlags)
        {
            foreach (var call in entry.Graph.Calls)
                if (!libraries.Any(l => l.Module == call.Module && l.Namespace == call.Namespace))
                    throw ShaderBytecode.Failure(Result.Fail, "error X9206: no library instance resolves " + call.Function.Name);
            var source = string.Concat(libraries.Select(l => l.BoundSource() + "\n")) + entry.Graph.GenerateSource(entryName);
            var result = ShaderBytecode.Compile(source, entryName, targetName);
            if (result.HasErrors)
                throw ShaderBytecode.Failure(Result.Fail, result.Message);
            return result.Bytecode;
        }

        protected override void Dispose(bool disposing)
        {
        }
    }

    public class ShaderSignature
    {
        public ShaderSignature(byte[] data)
        {
            Data = data;
        }

        public byte[] Data { get; private set; }

        /// <summary>The stand-in bytecode holds its signatures in its source, so the signature keeps the bytecode.</summary>
        public static ShaderSignature GetInputSignature(byte[] shaderBytecode)
        {
            ShaderBytecode.Decode(shaderBytecode, out var source, out var entryPoint, out var profile);
            return new ShaderSignature(shaderBytecode);
        }
    }

    /// <summary>
    /// Stand-in plumbing, not a SharpDX API: a native ID3DBlob made in unmanaged memory (vtable of
    /// IUnknown plus GetBufferPointer/GetBufferSize, refcounted), so SharpDX's own Blob can wrap it.
    /// </summary>
    internal static class NativeBlob
    {
        [UnmanagedFunctionPointer(CallingConvention.StdCall)] delegate int QueryInterfaceFn(IntPtr self, IntPtr riid, IntPtr result);
        [UnmanagedFunctionPointer(CallingConvention.StdCall)] delegate int CountFn(IntPtr self);
        [UnmanagedFunctionPointer(CallingConvention.StdCall)] delegate IntPtr PointerFn(IntPtr self);

        static readonly Delegate[] methods =
        {
            new QueryInterfaceFn((self, riid, result) => { Marshal.WriteIntPtr(result, IntPtr.Zero); return Result.NoInterface.Code; }),
            new CountFn(self => Count(self, 1)),
            new CountFn(self => Count(self, -1)),
            new PointerFn(self => self + 3 * IntPtr.Size),
            new PointerFn(self => Marshal.ReadIntPtr(self, 2 * IntPtr.Size)),
        };

        static readonly IntPtr vtable = MakeVtable();

        static IntPtr MakeVtable()
        {
            var table = Marshal.AllocHGlobal(methods.Length * IntPtr.Size);
            for (int i = 0; i < methods.Length; i++)
                Marshal.WriteIntPtr(table, i * IntPtr.Size, Marshal.GetFunctionPointerForDelegate(methods[i]));
            return table;
        }

        static int Count(IntPtr self, int change)
        {
            var count = Marshal.ReadIntPtr(self, IntPtr.Size).ToInt32() + change;
            Marshal.WriteIntPtr(self, IntPtr.Size, new IntPtr(count));
            if (count == 0)
                Marshal.FreeHGlobal(self);
            return count;
        }

        /// <summary>A blob of the bytes followed by a zero, with one reference.</summary>
        public static Blob Create(byte[] bytes)
        {
            var self = Marshal.AllocHGlobal(3 * IntPtr.Size + bytes.Length + 1);
            Marshal.WriteIntPtr(self, vtable);
            Marshal.WriteIntPtr(self, IntPtr.Size, new IntPtr(1));
            Marshal.WriteIntPtr(self, 2 * IntPtr.Size, new IntPtr(bytes.Length));
            Marshal.Copy(bytes, 0, self + 3 * IntPtr.Size, bytes.Length);
            Marshal.WriteByte(self, 3 * IntPtr.Size + bytes.Length, 0);
            return new Blob(self);
        }
    }
}
