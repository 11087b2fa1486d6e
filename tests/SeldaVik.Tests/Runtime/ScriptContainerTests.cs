/*
 * Checks ScriptContainer, which compiles the source text assigned to Code in memory, creates an
 * instance of the compiled type as the requested interface, and hands it to InitializeScript. The
 * second test shows what a failed compile does: it raises ScriptCompiled with errors, raises no
 * code-change event, and keeps the instance from the earlier good compile.
 */
using System.CodeDom.Compiler;
using SeldaVik.Core;
using SeldaVik.Graph.Model;
using SeldaVik.Runtime.Scripting;
using Xunit;

namespace SeldaVik.Tests.Runtime
{
    public class ScriptContainerTests
    {
        // The player's editor is NullEditor, which keeps no code; the container holds it.
        private class PlayerEditor : NullEditor, IExtendedScriptEditor
        {
            public void AttachReference(string reference) { }
        }

        /// <summary>
        /// A minimal ITypeConverter that doubles an int; Warning and WarnMessage only satisfy the
        /// interface.
        /// </summary>
        private const string Doubler =
            "public class Doubler : SeldaVik.Core.ITypeConverter {" +
            " public object Convert(object s) { return (int)s * 2; }" +
            " public bool Warning { get { return false; } }" +
            " public string WarnMessage { get { return \"\"; } } }";

        [Fact]
        public void CompilesUserCodeInMemoryAndInstantiatesTheScript()
        {
            var script = new ScriptContainer<ITypeConverter>(new PlayerEditor());
            ITypeConverter initialized = null;
            script.InitializeScript = s => initialized = s;

            // Assigning Code compiles at once; no separate compile call follows.
            script.Code = Doubler;

            Assert.True(script.LastCompileResult);
            Assert.Same(script.CompiledInstance, initialized);
            // 21 doubled gives 42 through the compiled Convert.
            Assert.Equal(42, script.CompiledInstance.Convert(21));
        }

        [Fact]
        public void FailedCompileKeepsThePreviousInstanceAndReportsErrors()
        {
            var script = new ScriptContainer<ITypeConverter>(new PlayerEditor());
            script.InitializeScript = s => { };
            script.Code = Doubler;
            var previous = script.CompiledInstance;
            CompilerResults reported = null;
            bool changed = false;
            // The handlers are attached after the first compile, so they record only the broken
            // code's outcome.
            script.ScriptCompiled += (sender, results) => reported = results;
            script.OnCodeChanged += (a, b) => changed = true;

            // The class body is never closed, so compilation must fail.
            script.Code = "public class Broken : SeldaVik.Core.ITypeConverter {";

            Assert.False(script.LastCompileResult);
            Assert.True(reported.Errors.HasErrors);
            Assert.False(changed);
            Assert.Same(previous, script.CompiledInstance);
        }
    }
}
