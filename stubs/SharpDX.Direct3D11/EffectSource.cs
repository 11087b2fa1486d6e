// Stand-in plumbing for the Effects11 stand-in (Effect and its techniques, passes and variables;
// see README.md), not a SharpDX API. There is no effect compiler: an effect is made from the
// bytecode that the D3DCompiler stand-in keeps (its preprocessed source and profile), and this
// reads the declarations of that source: techniques (technique, technique10, technique11, inside
// fxgroup too) with their passes and the shaders each pass sets, cbuffers and the global variables
// ($Globals) with their semantics, annotations and initializers, resources, samplers and states,
// strings, interfaces and class instances. Function bodies, state blocks and pass bodies are read
// only for what is named above; macros are not expanded.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using SharpDX.D3DCompiler;

namespace SharpDX.Direct3D11
{
    /// <summary>What kind of value a declared variable holds.</summary>
    internal enum EffectValueKind
    {
        Numeric,
        String,
        ShaderResource,
        UnorderedAccess,
        Sampler,
        State,
        Shader,
        Interface,
        ClassInstance,
        Other
    }

    internal sealed class EffectTypeSource
    {
        public string Name;
        public EffectValueKind Kind;
        public ShaderVariableClass Class;
        public ShaderVariableType Type;
        public int Rows, Columns;
        public List<EffectVariableSource> Members;

        /// <summary>Floats (or ints) a single element holds as the stand-in stores it: a matrix keeps its full rows and columns.</summary>
        public int Components => Members != null ? Members.Sum(m => m.Type.Components * Math.Max(1, m.Elements)) : Rows * Columns;
    }

    internal sealed class EffectVariableSource
    {
        public string Name;
        public EffectTypeSource Type;
        public int Elements;
        public string Semantic;
        public string Initializer;
        public List<EffectVariableSource> Annotations = new List<EffectVariableSource>();
        public EffectBufferSource Buffer;
    }

    internal sealed class EffectBufferSource
    {
        public string Name;
        public bool IsTextureBuffer;
        public List<EffectVariableSource> Variables = new List<EffectVariableSource>();
        public List<EffectVariableSource> Annotations = new List<EffectVariableSource>();
    }

    internal sealed class EffectShaderSource
    {
        public string Stage;
        public string Profile;
        public string EntryPoint;
    }

    internal sealed class EffectPassSource
    {
        public string Name;
        public List<EffectVariableSource> Annotations = new List<EffectVariableSource>();
        public List<EffectShaderSource> Shaders = new List<EffectShaderSource>();
    }

    internal sealed class EffectTechniqueSource
    {
        public string Name;
        public List<EffectVariableSource> Annotations = new List<EffectVariableSource>();
        public List<EffectPassSource> Passes = new List<EffectPassSource>();
    }

    internal sealed class EffectSource
    {
        public readonly List<EffectTechniqueSource> Techniques = new List<EffectTechniqueSource>();
        public readonly List<EffectBufferSource> Buffers = new List<EffectBufferSource>();
        public readonly List<EffectVariableSource> Variables = new List<EffectVariableSource>();

        readonly Dictionary<string, EffectTypeSource> structs = new Dictionary<string, EffectTypeSource>();
        readonly HashSet<string> interfaces = new HashSet<string>();
        readonly HashSet<string> classes = new HashSet<string>();
        readonly Dictionary<string, EffectShaderSource> shaderVariables = new Dictionary<string, EffectShaderSource>();

        static readonly Regex Comments = new Regex(@"//[^\n]*|/\*.*?\*/", RegexOptions.Singleline);
        static readonly Regex Directives = new Regex(@"^[ \t]*#[^\n]*", RegexOptions.Multiline);
        static readonly Regex Tokens = new Regex(@"""(?:[^""\\]|\\.)*""|[A-Za-z_]\w*(?:::\w+)*|\d+\.?\d*(?:[eE][-+]?\d+)?[fFhHlLuU]?|\.\d+(?:[eE][-+]?\d+)?[fFhH]?|\S");
        static readonly Regex VectorName = new Regex(@"^(bool|int|uint|dword|float|half|double|min16float|min16int|min16uint)([1-4])$");
        static readonly Regex MatrixName = new Regex(@"^(bool|int|uint|dword|float|half|double|min16float|min16int|min16uint)([1-4])x([1-4])$");
        static readonly Regex ShaderStage = new Regex(@"\bSet(Vertex|Hull|Domain|Geometry|Pixel|Compute)Shader\s*\(");
        static readonly Regex CompileShader = new Regex(@"\bCompileShader\s*\(\s*(\w+)\s*,\s*(\w+)\s*\(");
        static readonly HashSet<string> Modifiers = new HashSet<string> { "uniform", "static", "const", "extern", "shared", "groupshared", "row_major", "column_major", "globallycoherent", "precise", "volatile", "export", "inline", "nointerpolation", "linear", "centroid", "noperspective", "sample", "in", "out", "inout" };

        List<string> tokens;
        int position;

        string Peek(int ahead = 0) => position + ahead < tokens.Count ? tokens[position + ahead] : "";

        string Next() => position < tokens.Count ? tokens[position++] : "";

        bool Accept(string token)
        {
            if (Peek() != token)
                return false;
            position++;
            return true;
        }

        public static EffectSource Parse(string source)
        {
            var result = new EffectSource();
            var text = Directives.Replace(Comments.Replace(source, " "), " ");
            result.tokens = Tokens.Matches(text).Cast<Match>().Select(m => m.Value).ToList();
            var globals = new EffectBufferSource { Name = "$Globals" };
            while (result.position < result.tokens.Count)
                result.ParseTopLevel(globals, result.Techniques);
            if (globals.Variables.Count > 0)
                result.Buffers.Insert(0, globals);
            return result;
        }

        void ParseTopLevel(EffectBufferSource globals, List<EffectTechniqueSource> techniques)
        {
            var token = Peek();
            switch (token)
            {
                case ";":
                    position++;
                    return;
                case "[":
                    SkipBalanced("[", "]");
                    return;
                case "technique":
                case "technique10":
                case "technique11":
                    position++;
                    techniques.Add(ParseTechnique());
                    return;
                case "fxgroup":
                    position++;
                    Next();
                    Annotations();
                    if (Accept("{"))
                    {
                        while (Peek() != "}" && Peek() != "")
                            ParseTopLevel(globals, techniques);
                        Accept("}");
                    }
                    return;
                case "cbuffer":
                case "tbuffer":
                    position++;
                    ParseBuffer(token == "tbuffer");
                    return;
                case "struct":
                    position++;
                    ParseStruct();
                    return;
                case "interface":
                case "class":
                    position++;
                    (token == "interface" ? interfaces : classes).Add(Next());
                    while (Peek() != "{" && Peek() != ";" && Peek() != "")
                        position++;
                    if (Peek() == "{")
                        SkipBalanced("{", "}");
                    return;
                case "typedef":
                case "namespace":
                    while (Peek() != ";" && Peek() != "{" && Peek() != "")
                        position++;
                    if (Peek() == "{")
                        SkipBalanced("{", "}");
                    return;
            }
            ParseDeclaration(globals, Variables);
        }

        EffectTechniqueSource ParseTechnique()
        {
            var technique = new EffectTechniqueSource { Name = Peek() == "{" || Peek() == "<" ? "" : Next() };
            technique.Annotations = Annotations();
            if (!Accept("{"))
                return technique;
            while (Peek() != "}" && Peek() != "")
            {
                if (!Accept("pass"))
                {
                    position++;
                    continue;
                }
                var pass = new EffectPassSource { Name = Peek() == "{" || Peek() == "<" ? "" : Next() };
                pass.Annotations = Annotations();
                if (Peek() == "{")
                {
                    var start = position;
                    SkipBalanced("{", "}");
                    ReadShaders(string.Join(" ", tokens.Skip(start).Take(position - start)), pass);
                }
                technique.Passes.Add(pass);
            }
            Accept("}");
            return technique;
        }

        /// <summary>The shader each Set*Shader of a pass names: compiled in place or through a shader variable.</summary>
        void ReadShaders(string body, EffectPassSource pass)
        {
            foreach (Match m in ShaderStage.Matches(body))
            {
                var argument = Argument(body, m.Index + m.Length);
                var compiled = CompileShader.Match(argument);
                if (compiled.Success)
                    pass.Shaders.Add(new EffectShaderSource { Stage = m.Groups[1].Value, Profile = compiled.Groups[1].Value, EntryPoint = compiled.Groups[2].Value });
                else if (shaderVariables.TryGetValue(argument.Trim(), out var shader))
                    pass.Shaders.Add(new EffectShaderSource { Stage = m.Groups[1].Value, Profile = shader.Profile, EntryPoint = shader.EntryPoint });
            }
        }

        static string Argument(string text, int start)
        {
            int depth = 1;
            for (int i = start; i < text.Length; i++)
            {
                if (text[i] == '(') depth++;
                else if (text[i] == ')' && --depth == 0) return text.Substring(start, i - start);
            }
            return text.Substring(start);
        }

        void ParseBuffer(bool isTextureBuffer)
        {
            var buffer = new EffectBufferSource { Name = Next(), IsTextureBuffer = isTextureBuffer };
            while (Accept(":"))
            {
                if (Peek() == "register")
                    SkipRegister();
                else
                    Next();
            }
            buffer.Annotations = Annotations();
            if (!Accept("{"))
                return;
            while (Peek() != "}" && Peek() != "")
                ParseDeclaration(buffer, Variables);
            Accept("}");
            Buffers.Add(buffer);
        }

        void ParseStruct()
        {
            var type = new EffectTypeSource { Name = Next(), Kind = EffectValueKind.Numeric, Class = ShaderVariableClass.Struct, Type = ShaderVariableType.Void, Rows = 1, Columns = 1, Members = new List<EffectVariableSource>() };
            if (!Accept("{"))
                return;
            var scratch = new EffectBufferSource();
            while (Peek() != "}" && Peek() != "")
                ParseDeclaration(scratch, type.Members);
            Accept("}");
            foreach (var member in type.Members)
                member.Buffer = null;
            structs[type.Name] = type;
        }

        /// <summary>A declaration of one or more variables, or a function (skipped).</summary>
        void ParseDeclaration(EffectBufferSource buffer, List<EffectVariableSource> into)
        {
            var modifiers = new List<string>();
            while (Modifiers.Contains(Peek()))
                modifiers.Add(Next());
            if (Peek() == ";" || Peek() == "}" || Peek() == "")
            {
                Accept(";");
                return;
            }
            var typeName = Next();
            string typeArgument = null;
            if (Peek() == "<")
            {
                var start = position + 1;
                SkipBalanced("<", ">");
                typeArgument = string.Join(" ", tokens.Skip(start).Take(position - start - 1));
            }
            while (Modifiers.Contains(Peek()))
                modifiers.Add(Next());
            var hidden = modifiers.Contains("static") || modifiers.Contains("const") || modifiers.Contains("groupshared");
            var type = Resolve(typeName, typeArgument, modifiers.Contains("row_major"));
            while (true)
            {
                if (!IsIdentifier(Peek()))
                {
                    SkipStatement();
                    return;
                }
                var name = Next();
                if (Peek() == "(")
                {
                    SkipBalanced("(", ")");
                    while (Peek() != "{" && Peek() != ";" && Peek() != "")
                        position++;
                    if (Peek() == "{")
                        SkipBalanced("{", "}");
                    else
                        Accept(";");
                    return;
                }
                var variable = new EffectVariableSource { Name = name, Type = type, Buffer = buffer };
                while (Accept("["))
                {
                    // A size that is not a plain number gives 0 here, and the variable then counts
                    // as no array. Such a size can be a static const name or an expression. The
                    // HLSL compiler folds these constant sizes to their value.
                    var count = Peek() == "]" ? 0 : ParseCount(Next());
                    // Each later dimension multiplies the count, so float a[2][3] ends with
                    // Elements 6.
                    variable.Elements = variable.Elements == 0 ? count : variable.Elements * count;
                    while (Peek() != "]" && Peek() != "") position++;
                    Accept("]");
                }
                while (Accept(":"))
                {
                    if (Peek() == "register")
                        SkipRegister();
                    else if (Peek() == "packoffset")
                        SkipRegister();
                    else
                        variable.Semantic = Next();
                }
                variable.Annotations = Annotations();
                if (Accept("="))
                {
                    var start = position;
                    while (Peek() != ";" && Peek() != "," && Peek() != "")
                    {
                        if (Peek() == "{") SkipBalanced("{", "}");
                        else if (Peek() == "(") SkipBalanced("(", ")");
                        else position++;
                    }
                    variable.Initializer = string.Join(" ", tokens.Skip(start).Take(position - start));
                    var compiled = CompileShader.Match(variable.Initializer);
                    // Only an initializer holding CompileShader(profile, entry(...)) is kept for
                    // ReadShaders to look up by name. A shader variable given any other
                    // initializer is not found when a pass names it.
                    if (type.Kind == EffectValueKind.Shader && compiled.Success)
                        shaderVariables[name] = new EffectShaderSource { Profile = compiled.Groups[1].Value, EntryPoint = compiled.Groups[2].Value };
                }
                else if (Peek() == "{")
                    SkipBalanced("{", "}");
                if (type.Kind != EffectValueKind.Numeric)
                    variable.Buffer = null;
                if (!hidden && type.Kind != EffectValueKind.Other)
                {
                    into.Add(variable);
                    variable.Buffer?.Variables.Add(variable);
                }
                if (!Accept(","))
                    break;
            }
            Accept(";");
        }

        /// <summary>The annotations between angle brackets after a name: each one a typed, initialized variable.</summary>
        List<EffectVariableSource> Annotations()
        {
            var annotations = new List<EffectVariableSource>();
            if (!Accept("<"))
                return annotations;
            while (Peek() != ">" && Peek() != "")
            {
                var typeName = Next();
                if (typeName == ";")
                    continue;
                var annotation = new EffectVariableSource { Type = Resolve(typeName, null, false), Name = Next() };
                while (Accept("["))
                {
                    annotation.Elements = Peek() == "]" ? 0 : ParseCount(Next());
                    while (Peek() != "]" && Peek() != "") position++;
                    Accept("]");
                }
                if (Accept("="))
                {
                    var start = position;
                    while (Peek() != ";" && Peek() != ">" && Peek() != "")
                        position++;
                    annotation.Initializer = string.Join(" ", tokens.Skip(start).Take(position - start));
                }
                annotations.Add(annotation);
                Accept(";");
            }
            Accept(">");
            return annotations;
        }

        void SkipRegister()
        {
            Next();
            if (Peek() == "(")
                SkipBalanced("(", ")");
        }

        void SkipBalanced(string open, string close)
        {
            int depth = 0;
            do
            {
                var token = Next();
                if (token == open) depth++;
                else if (token == close) depth--;
                else if (token == "") return;
            } while (depth > 0);
        }

        void SkipStatement()
        {
            while (Peek() != ";" && Peek() != "")
            {
                if (Peek() == "{") { SkipBalanced("{", "}"); if (Peek() != ";") return; }
                else position++;
            }
            Accept(";");
        }

        static bool IsIdentifier(string token) => token.Length > 0 && (char.IsLetter(token[0]) || token[0] == '_');

        static int ParseCount(string token) => int.TryParse(token, out var n) ? n : 0;

        EffectTypeSource Resolve(string name, string argument, bool rowMajor)
        {
            if (name == "matrix") name = "float4x4";
            if (name == "vector") name = "float4";
            if (structs.TryGetValue(name, out var structType))
                return structType;
            var type = new EffectTypeSource { Name = name, Kind = EffectValueKind.Other, Class = ShaderVariableClass.Object, Type = ShaderVariableType.Void, Rows = 1, Columns = 1 };
            var scalar = Scalar(name);
            var v = VectorName.Match(name);
            var m = MatrixName.Match(name);
            if (scalar != null)
            {
                type.Kind = EffectValueKind.Numeric; type.Class = ShaderVariableClass.Scalar; type.Type = scalar.Value;
            }
            else if (v.Success)
            {
                type.Kind = EffectValueKind.Numeric; type.Class = ShaderVariableClass.Vector; type.Type = Scalar(v.Groups[1].Value).Value;
                type.Columns = int.Parse(v.Groups[2].Value);
            }
            else if (m.Success)
            {
                type.Kind = EffectValueKind.Numeric; type.Class = rowMajor ? ShaderVariableClass.MatrixRows : ShaderVariableClass.MatrixColumns; type.Type = Scalar(m.Groups[1].Value).Value;
                type.Rows = int.Parse(m.Groups[2].Value); type.Columns = int.Parse(m.Groups[3].Value);
            }
            else if (name == "string")
                type.Kind = EffectValueKind.String;
            else if (Regex.IsMatch(name, @"^(RWTexture(1D|1DArray|2D|2DArray|3D)|RWBuffer|RWStructuredBuffer|AppendStructuredBuffer|ConsumeStructuredBuffer|RWByteAddressBuffer)$"))
                type.Kind = EffectValueKind.UnorderedAccess;
            else if (Regex.IsMatch(name, @"^(Texture(1D|1DArray|2D|2DArray|2DMS|2DMSArray|3D|Cube|CubeArray)?|texture|Buffer|StructuredBuffer|ByteAddressBuffer)$"))
                type.Kind = EffectValueKind.ShaderResource;
            else if (Regex.IsMatch(name, @"^(SamplerState|SamplerComparisonState|sampler|sampler1D|sampler2D|sampler3D|samplerCUBE)$"))
                type.Kind = EffectValueKind.Sampler;
            else if (Regex.IsMatch(name, @"^(BlendState|RasterizerState|DepthStencilState)$"))
                type.Kind = EffectValueKind.State;
            else if (Regex.IsMatch(name, @"^(VertexShader|HullShader|DomainShader|GeometryShader|PixelShader|ComputeShader)$"))
                type.Kind = EffectValueKind.Shader;
            else if (interfaces.Contains(name))
            {
                type.Kind = EffectValueKind.Interface;
            }
            else if (classes.Contains(name))
            {
                type.Kind = EffectValueKind.ClassInstance;
            }
            return type;
        }

        static ShaderVariableType? Scalar(string name)
        {
            switch (name)
            {
                case "bool": return ShaderVariableType.Bool;
                case "int":
                case "min16int": return ShaderVariableType.Int;
                case "uint":
                case "dword":
                case "min16uint": return ShaderVariableType.UInt;
                case "float":
                case "half":
                // double and the min16 types are read here as 4-byte Float, Int or UInt, and
                // InitialBytes stores 4 bytes for each component. D3D reflection reports them as
                // Double, Min16Float, Min16Int and Min16UInt.
                case "double":
                case "min16float": return ShaderVariableType.Float;
            }
            return null;
        }

        /// <summary>The initializer's numbers, one 4-byte value a component (bools as 0 or 1), or null.</summary>
        public static byte[] InitialBytes(EffectVariableSource variable)
        {
            var count = variable.Type.Components * Math.Max(1, variable.Elements);
            if (variable.Type.Kind != EffectValueKind.Numeric || count == 0)
                return null;
            var bytes = new byte[count * 4];
            // A struct variable's initializer is not read, so its bytes stay zero.
            if (string.IsNullOrWhiteSpace(variable.Initializer) || variable.Type.Members != null)
                return bytes;
            // The numbers are picked out by pattern after any name before a parenthesis is
            // dropped, and nothing is evaluated. So float2(1, 2) gives 1 and 2, sqrt(4) gives 4,
            // and 2 * 3 gives 2 and 3, where the compiler would fold them to 2 and 6.
            var values = Regex.Matches(Regex.Replace(variable.Initializer, @"[A-Za-z_]\w*(?=\s*\()", ""), @"true|false|[-+]?\s*(?:\d+\.?\d*|\.\d+)(?:[eE][-+]?\d+)?").Cast<Match>().Select(m => m.Value.Replace(" ", "")).ToList();
            if (values.Count == 0)
                return bytes;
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
                    // A non-float initializer is parsed as a double and cut toward zero, so 2.7
                    // gives 2 and -2.7 gives -2. A bool keeps only 0 or 1.
                    var number = (int)double.Parse(value, CultureInfo.InvariantCulture);
                    component = BitConverter.GetBytes(variable.Type.Type == ShaderVariableType.Bool ? (number != 0 ? 1 : 0) : number);
                }
                System.Buffer.BlockCopy(component, 0, bytes, i * 4, 4);
            }
            return bytes;
        }

        /// <summary>A string initializer without its quotes, or null.</summary>
        public static string InitialString(EffectVariableSource variable)
        {
            if (variable.Initializer == null)
                return null;
            var m = Regex.Match(variable.Initializer, @"""((?:[^""\\]|\\.)*)""");
            // The text between the quotes is unescaped by .NET regex rules, not by HLSL string
            // rules.
            return m.Success ? Regex.Unescape(m.Groups[1].Value) : null;
        }
    }
}
