// Stand-in plumbing for the SharpDX.D3DCompiler stand-in (see README.md), not a SharpDX API: with no
// HLSL compiler, reflection reads the declarations of the source a compile kept (structs, cbuffers
// and global variables with HLSL's constant-buffer packing, resources with their registers, and
// function signatures, a function in a namespace named "namespace::function"). Macros are not
// expanded; every declared item counts as used.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using SharpDX.Direct3D;

namespace SharpDX.D3DCompiler
{
    internal sealed class HlslType
    {
        public string Name;
        public ShaderVariableType Type;
        public ShaderVariableClass Class;
        public int Rows = 1, Columns = 1;
        public List<HlslVariable> Members;
    }

    internal sealed class HlslVariable
    {
        public string Name;
        public HlslType Type;
        public int Elements;
        public string Semantic;
        public string Default;
        public ParameterFlags Flags;
        public int Offset, Size;
    }

    internal sealed class HlslBuffer
    {
        public string Name;
        public int? Register;
        public List<HlslVariable> Variables = new List<HlslVariable>();
        public int Size;
    }

    internal sealed class HlslFunction
    {
        public string Name;
        public bool Exported;
        public HlslType Return;
        public string ReturnSemantic;
        public List<HlslVariable> Parameters = new List<HlslVariable>();
    }

    internal sealed class HlslDeclarations
    {
        public readonly Dictionary<string, HlslType> Structs = new Dictionary<string, HlslType>();
        public readonly List<HlslBuffer> Buffers = new List<HlslBuffer>();
        public readonly List<InputBindingDescription> Bindings = new List<InputBindingDescription>();
        public readonly List<HlslFunction> Functions = new List<HlslFunction>();

        const string Boundary = @"(?<=^|[;}\]])\s*";
        const string Modifiers = @"((?:(?:uniform|static|const|extern|shared|groupshared|row_major|column_major|globallycoherent|precise|volatile|export|inline|in|out|inout|nointerpolation|linear|centroid|noperspective|sample|point|line|triangle|lineadj|triangleadj)\s+)*)";
        static readonly Regex Comments = new Regex(@"//[^\n]*|/\*.*?\*/", RegexOptions.Singleline);
        static readonly Regex Directives = new Regex(@"^[ \t]*#[^\n]*", RegexOptions.Multiline);
        static readonly Regex NamespaceBlock = new Regex(@"\bnamespace\s+(\w+)\s*\{");
        static readonly Regex StructBlock = new Regex(@"\bstruct\s+(\w+)\s*\{([^{}]*)\}");
        static readonly Regex BufferBlock = new Regex(@"\bcbuffer\s+(\w+)\s*(?::\s*register\s*\(\s*b(\d+)\s*\))?\s*\{([^{}]*)\}");
        static readonly Regex Member = new Regex(@"^\s*" + Modifiers + @"(\w+)(?:\s*<[^>]*>)?\s+(\w+)\s*(?:\[\s*(\d+)\s*\])?\s*(?::\s*packoffset\s*\(\s*c(\d+)(?:\.([xyzw]))?\s*\)|:\s*(\w+))?\s*(?:=\s*(.*))?$", RegexOptions.Singleline);
        static readonly Regex Declaration = new Regex(Boundary + Modifiers + @"(\w+)\s*(?:<\s*([\w ,]+?)\s*>)?\s+(\w+)\s*(?:\[\s*(\d*)\s*\])?\s*(?::\s*register\s*\(\s*([bstu])(\d+)\s*\)|:\s*(\w+))?\s*(?:=\s*([^;]*?))?\s*[;{]");
        static readonly Regex Function = new Regex(Boundary + Modifiers + @"(\w+)\s+(\w+)\s*\(([^)]*)\)\s*(?::\s*(\w+))?\s*\{");
        static readonly Regex Vector = new Regex(@"^(bool|int|uint|dword|float|half|min16float)([1-4])$");
        static readonly Regex Matrix = new Regex(@"^(bool|int|uint|dword|float|half|min16float)([1-4])x([1-4])$");

        public static HlslDeclarations Parse(string source)
        {
            var result = new HlslDeclarations();
            var text = Directives.Replace(Comments.Replace(source, " "), " ");

            // A namespace's braces are blanked, so what it declares reads as top level; a function
            // declared in it is named with the namespace ("N::f").
            var namespaces = new List<Tuple<int, int, string>>();
            for (var n = NamespaceBlock.Match(text); n.Success; n = NamespaceBlock.Match(text, n.Index))
            {
                int end = n.Index + n.Length;
                for (int depth = 1; end < text.Length && depth > 0; end++)
                    depth += text[end] == '{' ? 1 : text[end] == '}' ? -1 : 0;
                namespaces.Add(Tuple.Create(n.Index, end, n.Groups[1].Value + "::"));
                text = text.Substring(0, n.Index) + new string(' ', n.Length) + text.Substring(n.Index + n.Length, end - 1 - n.Index - n.Length) + " " + text.Substring(end);
            }

            foreach (Match m in StructBlock.Matches(text))
            {
                var type = new HlslType { Name = m.Groups[1].Value, Class = ShaderVariableClass.Struct, Members = result.ReadMembers(m.Groups[2].Value) };
                result.Structs[type.Name] = type;
            }

            var global = new HlslBuffer { Name = "$Globals" };
            var resources = new List<InputBindingDescription>();
            var registers = new List<char>();
            var explicitSlots = new List<int?>();
            var outside = TopLevel(text);
            foreach (Match m in Declaration.Matches(outside))
            {
                var modifiers = m.Groups[1].Value;
                var typeName = m.Groups[2].Value;
                var name = m.Groups[4].Value;
                if (typeName == "struct" || typeName == "cbuffer" || typeName == "return")
                    continue;
                int? slot = m.Groups[7].Success ? int.Parse(m.Groups[7].Value) : (int?)null;
                if (TryResource(typeName, m.Groups[3].Value, result, out var binding, out var register))
                {
                    binding.Name = name;
                    resources.Add(binding);
                    registers.Add(register);
                    explicitSlots.Add(slot);
                    continue;
                }
                var type = result.Resolve(typeName, modifiers);
                if (type == null || Regex.IsMatch(modifiers, @"\b(static|const|groupshared)\b"))
                    continue;
                global.Variables.Add(new HlslVariable { Name = name, Type = type, Elements = ParseCount(m.Groups[5].Value), Semantic = m.Groups[8].Success ? m.Groups[8].Value : null, Default = m.Groups[9].Success ? m.Groups[9].Value : null });
            }
            if (global.Variables.Count > 0)
                result.Buffers.Add(global);

            foreach (Match m in BufferBlock.Matches(text))
            {
                var buffer = new HlslBuffer { Name = m.Groups[1].Value, Register = m.Groups[2].Success ? int.Parse(m.Groups[2].Value) : (int?)null };
                buffer.Variables = result.ReadMembers(m.Groups[3].Value);
                result.Buffers.Add(buffer);
            }
            foreach (var buffer in result.Buffers)
                buffer.Size = (Layout(buffer.Variables) + 15) / 16 * 16;

            // Registers: explicit ones are kept, the others take the lowest free slot of their class.
            var taken = new Dictionary<char, HashSet<int>>();
            Func<char, int?, int> assign = (register, wanted) =>
            {
                if (!taken.TryGetValue(register, out var set))
                    taken[register] = set = new HashSet<int>();
                var slotIndex = wanted ?? 0;
                if (wanted == null)
                    while (set.Contains(slotIndex)) slotIndex++;
                set.Add(slotIndex);
                return slotIndex;
            };
            foreach (var buffer in result.Buffers.Where(b => b.Register != null))
                assign('b', buffer.Register);
            for (int i = 0; i < resources.Count; i++)
                if (explicitSlots[i] != null)
                    assign(registers[i], explicitSlots[i]);
            foreach (var buffer in result.Buffers)
                result.Bindings.Add(new InputBindingDescription { Name = buffer.Name, Type = ShaderInputType.ConstantBuffer, BindPoint = buffer.Register ?? assign('b', null), BindCount = 1 });
            for (int i = 0; i < resources.Count; i++)
            {
                var binding = resources[i];
                binding.BindPoint = explicitSlots[i] ?? assign(registers[i], null);
                result.Bindings.Add(binding);
            }

            foreach (Match m in Function.Matches(outside))
            {
                var function = new HlslFunction
                {
                    Name = namespaces.Where(ns => m.Groups[3].Index >= ns.Item1 && m.Groups[3].Index < ns.Item2).Select(ns => ns.Item3).LastOrDefault() + m.Groups[3].Value,
                    Exported = Regex.IsMatch(m.Groups[1].Value, @"\bexport\b"),
                    Return = result.Resolve(m.Groups[2].Value, m.Groups[1].Value),
                    ReturnSemantic = m.Groups[5].Success ? m.Groups[5].Value : null
                };
                if (function.Return == null && m.Groups[2].Value != "void")
                    function.Return = new HlslType { Name = m.Groups[2].Value, Class = ShaderVariableClass.Object };
                foreach (var parameter in SplitParameters(m.Groups[4].Value))
                {
                    var p = Member.Match(parameter);
                    if (!p.Success)
                        continue;
                    var flags = ParameterFlags.In;
                    if (Regex.IsMatch(p.Groups[1].Value, @"\binout\b")) flags = ParameterFlags.In | ParameterFlags.Out;
                    else if (Regex.IsMatch(p.Groups[1].Value, @"\bout\b")) flags = ParameterFlags.Out;
                    var type = result.Resolve(p.Groups[2].Value, p.Groups[1].Value) ?? new HlslType { Name = p.Groups[2].Value, Class = ShaderVariableClass.Object };
                    function.Parameters.Add(new HlslVariable { Name = p.Groups[3].Value, Type = type, Elements = ParseCount(p.Groups[4].Value), Semantic = p.Groups[7].Success ? p.Groups[7].Value : null, Flags = flags });
                }
                result.Functions.Add(function);
            }
            return result;
        }

        /// <summary>The text with everything inside braces blanked, so only top-level declarations remain.</summary>
        static string TopLevel(string text)
        {
            var chars = text.ToCharArray();
            int depth = 0;
            for (int i = 0; i < chars.Length; i++)
            {
                if (chars[i] == '{') { depth++; if (depth > 1) chars[i] = ' '; continue; }
                if (chars[i] == '}') { depth--; if (depth > 0) chars[i] = ' '; continue; }
                if (depth > 0) chars[i] = ' ';
            }
            return new string(chars);
        }

        static IEnumerable<string> SplitParameters(string list)
        {
            int depth = 0, start = 0;
            for (int i = 0; i < list.Length; i++)
            {
                if (list[i] == '<' || list[i] == '(') depth++;
                else if (list[i] == '>' || list[i] == ')') depth--;
                else if (list[i] == ',' && depth == 0) { yield return list.Substring(start, i - start); start = i + 1; }
            }
            if (list.Trim().Length > 0 && list.Trim() != "void")
                yield return list.Substring(start);
        }

        static int ParseCount(string count)
        {
            return int.TryParse(count, out var n) ? n : 0;
        }

        List<HlslVariable> ReadMembers(string body)
        {
            var members = new List<HlslVariable>();
            foreach (var declaration in body.Split(';'))
            {
                var m = Member.Match(declaration);
                if (!m.Success)
                    continue;
                var type = Resolve(m.Groups[2].Value, m.Groups[1].Value);
                if (type == null)
                    continue;
                var member = new HlslVariable { Name = m.Groups[3].Value, Type = type, Elements = ParseCount(m.Groups[4].Value), Semantic = m.Groups[7].Success ? m.Groups[7].Value : null, Default = m.Groups[8].Success ? m.Groups[8].Value.Trim() : null, Offset = -1 };
                if (m.Groups[5].Success)
                    member.Offset = int.Parse(m.Groups[5].Value) * 16 + (m.Groups[6].Success ? "xyzw".IndexOf(m.Groups[6].Value[0]) * 4 : 0);
                members.Add(member);
            }
            return members;
        }

        HlslType Resolve(string name, string modifiers)
        {
            if (name == "matrix") name = "float4x4";
            if (name == "vector") name = "float4";
            if (Structs.TryGetValue(name, out var structType))
                return structType;
            if (name == "void")
                return null;
            var scalar = Scalar(name);
            if (scalar != null)
                return new HlslType { Name = name, Type = scalar.Value, Class = ShaderVariableClass.Scalar };
            var v = Vector.Match(name);
            if (v.Success)
                return new HlslType { Name = name, Type = Scalar(v.Groups[1].Value).Value, Class = ShaderVariableClass.Vector, Columns = int.Parse(v.Groups[2].Value) };
            var m = Matrix.Match(name);
            if (m.Success)
                return new HlslType
                {
                    Name = name,
                    Type = Scalar(m.Groups[1].Value).Value,
                    Class = Regex.IsMatch(modifiers ?? "", @"\brow_major\b") ? ShaderVariableClass.MatrixRows : ShaderVariableClass.MatrixColumns,
                    Rows = int.Parse(m.Groups[2].Value),
                    Columns = int.Parse(m.Groups[3].Value)
                };
            return null;
        }

        static ShaderVariableType? Scalar(string name)
        {
            switch (name)
            {
                case "bool": return ShaderVariableType.Bool;
                case "int": return ShaderVariableType.Int;
                case "uint":
                case "dword": return ShaderVariableType.UInt;
                case "float":
                case "half":
                case "min16float": return ShaderVariableType.Float;
            }
            return null;
        }

        /// <summary>The element type of a typed texture (float4 when none is given).</summary>
        static ResourceReturnType ReturnTypeOf(string argument)
        {
            var element = (argument ?? "").Trim();
            if (element.StartsWith("unorm")) return ResourceReturnType.UNorm;
            if (element.StartsWith("snorm")) return ResourceReturnType.SNorm;
            if (element.StartsWith("uint")) return ResourceReturnType.UInt;
            if (element.StartsWith("int")) return ResourceReturnType.SInt;
            if (element.StartsWith("double")) return ResourceReturnType.Double;
            return ResourceReturnType.Float;
        }

        static bool TryResource(string typeName, string argument, HlslDeclarations declarations, out InputBindingDescription binding, out char register)
        {
            binding = new InputBindingDescription { BindCount = 1, Dimension = ShaderResourceViewDimension.Unknown };
            register = 't';
            switch (typeName)
            {
                case "SamplerState":
                case "SamplerComparisonState":
                    binding.Type = ShaderInputType.Sampler; register = 's'; return true;
                case "StructuredBuffer":
                    binding.Type = ShaderInputType.Structured; break;
                case "ByteAddressBuffer":
                    binding.Type = ShaderInputType.ByteAddress; return true;
                case "RWStructuredBuffer":
                    binding.Type = ShaderInputType.UnorderedAccessViewRWStructured; register = 'u'; break;
                case "AppendStructuredBuffer":
                    binding.Type = ShaderInputType.UnorderedAccessViewAppendStructured; register = 'u'; break;
                case "ConsumeStructuredBuffer":
                    binding.Type = ShaderInputType.UnorderedAccessViewConsumeStructured; register = 'u'; break;
                case "RWByteAddressBuffer":
                    binding.Type = ShaderInputType.UnorderedAccessViewRWByteAddress; register = 'u'; return true;
                default:
                    // Typed Buffer and RWBuffer, Texture2DMS and TextureCubeArray declarations
                    // fail this match. They then resolve to no type and are skipped, so they get
                    // no binding here, while the compiler's reflection lists them as bound
                    // resources.
                    var texture = Regex.Match(typeName, @"^(RW)?Texture(1D|1DArray|2D|2DArray|3D|Cube)$");
                    if (!texture.Success)
                        return false;
                    binding.Type = texture.Groups[1].Success ? ShaderInputType.UnorderedAccessViewRWTyped : ShaderInputType.Texture;
                    register = texture.Groups[1].Success ? 'u' : 't';
                    binding.Dimension = (ShaderResourceViewDimension)Enum.Parse(typeof(ShaderResourceViewDimension), "Texture" + texture.Groups[2].Value);
                    binding.NumSamples = -1;
                    binding.ReturnType = ReturnTypeOf(argument);
                    return true;
            }
            binding.Dimension = ShaderResourceViewDimension.Buffer;
            var element = declarations.Resolve(argument, "");
            binding.NumSamples = element == null ? 0 : Stride(element);
            return true;
        }

        /// <summary>Tightly packed size, as structured buffer elements are laid out.</summary>
        static int Stride(HlslType type)
        {
            if (type.Members != null)
                return type.Members.Sum(m => Stride(m.Type) * Math.Max(1, m.Elements));
            return 4 * type.Rows * type.Columns;
        }

        /// <summary>Lays variables out with constant-buffer packing (16-byte registers) and returns the end offset.</summary>
        static int Layout(List<HlslVariable> variables)
        {
            int offset = 0;
            foreach (var variable in variables)
            {
                var single = PackedSize(variable.Type);
                variable.Size = variable.Elements > 1 ? (variable.Elements - 1) * ((single + 15) / 16 * 16) + single : single;
                var aligned = variable.Elements > 1 || variable.Type.Members != null || variable.Type.Class == ShaderVariableClass.MatrixColumns || variable.Type.Class == ShaderVariableClass.MatrixRows;
                if (variable.Offset < 0)
                {
                    if (aligned || offset % 16 + variable.Size > 16)
                        offset = (offset + 15) / 16 * 16;
                    variable.Offset = offset;
                }
                offset = Math.Max(offset, variable.Offset + variable.Size);
            }
            return offset;
        }

        static int PackedSize(HlslType type)
        {
            if (type.Members != null)
            {
                var copy = type.Members.Select(m => new HlslVariable { Name = m.Name, Type = m.Type, Elements = m.Elements, Offset = -1 }).ToList();
                return Layout(copy);
            }
            if (type.Class == ShaderVariableClass.MatrixColumns)
                return (type.Columns - 1) * 16 + type.Rows * 4;
            if (type.Class == ShaderVariableClass.MatrixRows)
                return (type.Rows - 1) * 16 + type.Columns * 4;
            return 4 * type.Columns;
        }

        /// <summary>The initializer's components, one 4-byte value each (bools as 0 or 1), or null without one.</summary>
        public static byte[] DefaultBytes(HlslVariable variable)
        {
            if (string.IsNullOrWhiteSpace(variable.Default) || variable.Type.Members != null)
                return null;
            var values = Regex.Matches(Regex.Replace(variable.Default, @"[A-Za-z_]\w*(?=\s*\()", ""), @"true|false|[-+]?(?:\d+\.?\d*|\.\d+)(?:[eE][-+]?\d+)?").Cast<Match>().Select(m => m.Value).ToList();
            if (values.Count == 0)
                return null;
            var count = variable.Type.Rows * variable.Type.Columns * Math.Max(1, variable.Elements);
            var bytes = new byte[count * 4];
            for (int i = 0; i < count; i++)
            {
                var value = values[Math.Min(i, values.Count - 1)];
                byte[] component;
                if (variable.Type.Type == ShaderVariableType.Float)
                    component = BitConverter.GetBytes(value == "true" ? 1f : value == "false" ? 0f : float.Parse(value, CultureInfo.InvariantCulture));
                else if (value == "true" || value == "false")
                    component = BitConverter.GetBytes(value == "true" ? 1 : 0);
                else
                {
                    var number = (int)double.Parse(value, CultureInfo.InvariantCulture);
                    component = BitConverter.GetBytes(variable.Type.Type == ShaderVariableType.Bool ? (number != 0 ? 1 : 0) : number);
                }
                Buffer.BlockCopy(component, 0, bytes, i * 4, 4);
            }
            return bytes;
        }

        /// <summary>The semantics a signature lists for these variables, struct members expanded.</summary>
        public static IEnumerable<string> Semantics(HlslType type, string semantic)
        {
            if (type == null)
                yield break;
            if (type.Members != null)
            {
                foreach (var member in type.Members)
                    foreach (var inner in Semantics(member.Type, member.Semantic))
                        yield return inner;
            }
            else if (semantic != null)
                yield return semantic;
        }
    }
}
