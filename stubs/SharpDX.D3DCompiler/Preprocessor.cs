// Stand-in plumbing for the SharpDX.D3DCompiler stand-in (see README.md), not a SharpDX API: the
// preprocessing part of a compile. It keeps #define/#undef, follows #ifdef/#ifndef/#if/#elif/#else/
// #endif (integer expressions with defined()), honours #pragma once, and opens each #include of
// the active lines through the include handler, so the kept source is what the compiler would see.
// Macros are not substituted in the code itself.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using SharpDX.Direct3D;

namespace SharpDX.D3DCompiler
{
    internal sealed class Preprocessor
    {
        sealed class Branch
        {
            public bool ParentActive, Taken;
        }

        static readonly Regex DirectiveLine = new Regex(@"^\s*#\s*(\w+)\s*(.*)$");
        static readonly Regex IncludeName = new Regex(@"^([""<])([^"">]+)[>""]");
        static readonly Regex DefineName = new Regex(@"^(\w+)(\([^)]*\))?\s*(.*)$");

        readonly Include include;
        readonly Dictionary<string, string> macros = new Dictionary<string, string>();
        readonly HashSet<string> once = new HashSet<string>();
        readonly StringBuilder output = new StringBuilder();

        Preprocessor(Include include)
        {
            this.include = include;
        }

        public static string Run(string source, string fileName, ShaderMacro[] defines, Include include)
        {
            var preprocessor = new Preprocessor(include);
            var text = new StringBuilder();
            if (defines != null)
                foreach (var define in defines)
                    text.Append("#define ").Append(define.Name).Append(' ').AppendLine(define.Definition);
            preprocessor.Process(text + source, fileName, null, 0);
            return preprocessor.output.ToString();
        }

        void Process(string source, string fileName, Stream parentStream, int depth)
        {
            var lines = Regex.Replace(source.Replace("\r\n", "\n"), @"\\\n", " ").Split('\n');
            var branches = new Stack<Branch>();
            bool active = true;
            for (int i = 0; i < lines.Length; i++)
            {
                var directive = DirectiveLine.Match(lines[i]);
                if (!directive.Success)
                {
                    if (active)
                        output.AppendLine(lines[i]);
                    continue;
                }
                var rest = Regex.Replace(directive.Groups[2].Value, @"//.*$", "").Trim();
                switch (directive.Groups[1].Value)
                {
                    case "ifdef":
                    case "ifndef":
                    case "if":
                        bool condition = directive.Groups[1].Value == "if" ? Evaluate(rest) : macros.ContainsKey(rest.Split(' ')[0]) == (directive.Groups[1].Value == "ifdef");
                        branches.Push(new Branch { ParentActive = active, Taken = condition });
                        active = active && condition;
                        continue;
                    case "elif":
                        // An #elif, #else or #endif with no open #if leaves this switch and is
                        // copied into the kept source as an ordinary line, where the real
                        // preprocessor stops with an error.
                        if (branches.Count == 0) break;
                        var elif = branches.Peek();
                        active = elif.ParentActive && !elif.Taken && Evaluate(rest);
                        elif.Taken |= active;
                        continue;
                    case "else":
                        if (branches.Count == 0) break;
                        var other = branches.Peek();
                        active = other.ParentActive && !other.Taken;
                        other.Taken = true;
                        continue;
                    case "endif":
                        if (branches.Count == 0) break;
                        active = branches.Pop().ParentActive;
                        continue;
                }
                if (!active)
                    continue;
                switch (directive.Groups[1].Value)
                {
                    case "define":
                        var define = DefineName.Match(rest);
                        if (define.Success)
                            macros[define.Groups[1].Value] = define.Groups[2].Success ? "" : define.Groups[3].Value;
                        break;
                    case "undef":
                        macros.Remove(rest);
                        break;
                    case "pragma":
                        if (rest == "once" && !once.Add(fileName))
                            return;
                        break;
                    case "include":
                        Include(IncludeName.Match(rest), fileName, i, parentStream, depth);
                        continue;
                }
                output.AppendLine(lines[i]);
            }
        }

        void Include(Match name, string fileName, int line, Stream parentStream, int depth)
        {
            var file = name.Groups[2].Value;
            var stream = name.Success ? include?.Open(name.Groups[1].Value == "<" ? IncludeType.System : IncludeType.Local, file, parentStream) : null;
            if (stream == null || depth > 32)
                throw new CompilationException(string.Format("{0}({1},10): error X1507: failed to open source file: '{2}'", fileName, line + 1, file));
            try
            {
                var reader = new StreamReader(stream, Encoding.UTF8, true, 1024, true);
                Process(reader.ReadToEnd(), file, stream, depth + 1);
            }
            finally
            {
                include.Close(stream);
            }
        }

        /// <summary>An #if expression; one this reader can't follow counts as true, keeping its lines.</summary>
        bool Evaluate(string expression)
        {
            var text = Regex.Replace(expression, @"\bdefined\s*(?:\(\s*(\w+)\s*\)|(\w+))", m => macros.ContainsKey(m.Groups[1].Success ? m.Groups[1].Value : m.Groups[2].Value) ? "1" : "0");
            for (int pass = 0; pass < 8 && Regex.IsMatch(text, @"[A-Za-z_]"); pass++)
                text = Regex.Replace(text, @"\b[A-Za-z_]\w*\b", m => macros.TryGetValue(m.Value, out var value) && value.Length > 0 ? "(" + value + ")" : "0");
            try
            {
                int position = 0;
                var tokens = Regex.Matches(text, @"\d+|&&|\|\||==|!=|<=|>=|[-+*/%()<>!]");
                var result = Expression(tokens, ref position, 0);
                return position == tokens.Count ? result != 0 : true;
            }
            catch (Exception e) when (e is FormatException || e is ArgumentOutOfRangeException || e is DivideByZeroException || e is OverflowException)
            {
                return true;
            }
        }

        static readonly string[][] Levels = { new[] { "||" }, new[] { "&&" }, new[] { "==", "!=" }, new[] { "<", ">", "<=", ">=" }, new[] { "+", "-" }, new[] { "*", "/", "%" } };

        static long Expression(MatchCollection tokens, ref int position, int level)
        {
            if (level == Levels.Length)
                return Unary(tokens, ref position);
            var left = Expression(tokens, ref position, level + 1);
            while (position < tokens.Count && Array.IndexOf(Levels[level], tokens[position].Value) >= 0)
            {
                var op = tokens[position++].Value;
                var right = Expression(tokens, ref position, level + 1);
                switch (op)
                {
                    case "||": left = (left != 0 || right != 0) ? 1 : 0; break;
                    case "&&": left = (left != 0 && right != 0) ? 1 : 0; break;
                    case "==": left = left == right ? 1 : 0; break;
                    case "!=": left = left != right ? 1 : 0; break;
                    case "<": left = left < right ? 1 : 0; break;
                    case ">": left = left > right ? 1 : 0; break;
                    case "<=": left = left <= right ? 1 : 0; break;
                    case ">=": left = left >= right ? 1 : 0; break;
                    case "+": left += right; break;
                    case "-": left -= right; break;
                    case "*": left *= right; break;
                    case "/": left /= right; break;
                    case "%": left %= right; break;
                }
            }
            return left;
        }

        static long Unary(MatchCollection tokens, ref int position)
        {
            var token = tokens[position++].Value;
            if (token == "!") return Unary(tokens, ref position) == 0 ? 1 : 0;
            if (token == "-") return -Unary(tokens, ref position);
            if (token == "+") return Unary(tokens, ref position);
            if (token == "(")
            {
                var value = Expression(tokens, ref position, 0);
                if (tokens[position++].Value != ")") throw new FormatException();
                return value;
            }
            return long.Parse(token);
        }
    }
}
