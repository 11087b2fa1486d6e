// Stand-in for FeralTic's ShaderCompilerErrorParser (the FeralTic DX11 layer, see README.md): turns
// an HLSL compiler message ("file(line,column): error X3000: text", one a line) into compiler
// results for the script editor.
using System.CodeDom.Compiler;
using System.Text.RegularExpressions;

namespace FeralTic.DX11
{
    public static class ShaderCompilerErrorParser
    {
        private static readonly Regex Line = new Regex(@"^(.*?)\((\d+),(\d+)(?:-\d+)?\)\s*:\s*(error|warning)\s+(\w+)\s*:\s*(.*)$");

        public static CompilerResults ParseCompilerResult(string message, string fileName)
        {
            var results = new CompilerResults(new TempFileCollection());
            if (string.IsNullOrEmpty(message))
                return results;

            foreach (var text in message.Split('\n'))
            {
                var line = text.TrimEnd('\r');
                if (line.Length == 0)
                    continue;
                var match = Line.Match(line);
                if (match.Success)
                {
                    results.Errors.Add(new CompilerError(fileName, int.Parse(match.Groups[2].Value), int.Parse(match.Groups[3].Value), match.Groups[5].Value, match.Groups[6].Value)
                    {
                        IsWarning = match.Groups[4].Value == "warning"
                    });
                }
                else
                {
                    results.Errors.Add(new CompilerError(fileName, 0, 0, string.Empty, line));
                }
            }
            return results;
        }
    }
}
