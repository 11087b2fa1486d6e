/*
 * Declares a script node that reports each compile through ScriptCompiled with its
 * CompilerResults. It also keeps the last compile result as a bool, signals code changes and
 * exposes its editor.
 */
using SeldaVik.API;
using SeldaVik.Core.Serialization;
using System.CodeDom.Compiler;

namespace SeldaVik.Runtime.Scripting
{
    public delegate void ScriptCompiledDelegate(IScriptNodeInstance sender, CompilerResults results);

    public interface IScriptNodeInstance : IScriptContent
    {
        event ScriptCompiledDelegate ScriptCompiled;

        bool LastCompileResult { get;}

        event System.EventHandler OnCodeChanged;

        IScriptEditor Editor { get; }
    }
}
