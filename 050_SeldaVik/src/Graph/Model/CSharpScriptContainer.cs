/*
 * Holds C# script source either in an IScriptEditor or, in client mode, in a private string, and
 * compiles it in memory when the editor saves, when a template is set or when Code is assigned.
 * The abstract base owns the source storage and the editor hookup. ScriptContainer<TInstance> does
 * the compiling: it references the assemblies loaded in the current AppDomain, sends the results
 * to the editor, and on success creates each exported type assignable to TInstance and hands it to
 * InitializeScript. SetAsClient should be called before code is set, because SetCode and Code both
 * branch on the mode flag.
 */
using SeldaVik.Core;
using SeldaVik.Runtime;
using SeldaVik.Runtime.Scripting;
using Microsoft.CSharp;
using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.IO;
using System.Reflection;

namespace SeldaVik.Graph.Model
{
    public abstract class AbstractScriptContainer
    {
        public IScriptEditor Editor { get; private set; }
        public bool LastCompileResult { get; protected set; }

        /// <summary>
        /// The editor is required, and its OnSave is wired here, so every save in the editor
        /// triggers a compile.
        /// </summary>
        public AbstractScriptContainer(IScriptEditor editor)
        {
            if (editor == null) throw new ArgumentNullException("editor");
            this.Editor = editor;
            this.Editor.OnSave += Editor_OnSave;
        }

        private void Editor_OnSave(object sender, EventArgs e)
        {
            this.CompileCode();
        }

        public void SetTemplateCode(string filename)
        {
            this.Editor.SetTemplate(filename);
            // The compile reads Code, which returns the editor text only in editor mode; in client
            // mode it compiles clientcode, not the template.
            this.CompileCode();
        }

        /// <summary>
        /// Without an editor (client mode, the default) the code lives in clientcode.
        /// </summary>
        public void SetAsClient(bool client)
        {
            this.haseditor = !client;
        }

        public void SetCode(string code)
        {
            // Only one store is written, so switching modes later makes Code return whatever the
            // other store last held.
            if (this.haseditor)
            {
                this.Editor.SetCode(code);
            }
            else
            {
                this.clientcode = code;
            }
        }

        public string Code
        {
            get
            {
                return this.haseditor ? this.Editor.Code : this.clientcode;
            }
            set
            {
                // Code reads back from the editor or clientcode, so the new code must be there
                // before CompileCode reads this.Code.
                this.SetCode(value);
                this.CompileCode();
            }
        }

        /// <summary>
        /// false is client mode, so a new container keeps its code in clientcode until
        /// SetAsClient(false) is called.
        /// </summary>
        private bool haseditor = false;
        private string clientcode;

        protected abstract void CompileCode();
    }

    public delegate void ScriptEventDelegate<TInstance>(TInstance tinstance);

    public class ScriptContainer<TInstance> : AbstractScriptContainer
    {
        /// <summary>
        /// If compilation succeeded this property returns a valid instance
        /// of the compiled class and OnCodeChanged will be raised.
        /// </summary>
        public TInstance CompiledInstance
        {
            get { return this.compiledInstance; }
        }

        public ScriptEventDelegate<TInstance> InitializeScript;

        public ScriptContainer(IExtendedScriptEditor editor) : base(editor)
        {
            this.Editor.SetHighlighter("CSharpDark");
            // The extended editor is kept separately because AttachReference exists only on
            // IExtendedScriptEditor, while the base class stores it as IScriptEditor.
            this.extEditor = editor;
        }

        public void AttachReference(string reference)
        {
            this.extEditor.AttachReference(reference);
        }

        public event EventHandler OnCodeChanged;

        /// <summary>
        /// Raised at the point in time when a script compiles.
        /// </summary>
        public event ScriptCompiledDelegate ScriptCompiled;

        protected override void CompileCode()
        {
            // The CompilerVersion option selects the v4.0 C# compiler for the CodeDom provider.
            CSharpCodeProvider csharpCodeProvider = new CSharpCodeProvider(new Dictionary<string, string>
            {
                {
                    "CompilerVersion",
                    "v4.0"
                }
            });
            System.CodeDom.Compiler.CompilerParameters compilerParameters = new System.CodeDom.Compiler.CompilerParameters();
            compilerParameters.GenerateExecutable = false;
            // The assembly is built without an output file and loaded into the current AppDomain.
            compilerParameters.GenerateInMemory = true;
            List<string> fullNames = new List<string>();
            List<string> locations = new List<string>();
            // Every loaded assembly is referenced once per full name, files whose name contains
            // Microsoft.VisualStudio are skipped, and the empty catch skips assemblies whose
            // Location throws, such as dynamic ones.
            foreach (System.Reflection.Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                try
                {
                    string fileName = Path.GetFileName(assembly.Location);
                    if (!fileName.Contains("Microsoft.VisualStudio"))
                    {
                        if (!fullNames.Contains(assembly.FullName))
                        {
                            fullNames.Add(assembly.FullName);
                            locations.Add(assembly.Location);
                        }
                    }
                }
                catch { }
            }
            compilerParameters.ReferencedAssemblies.AddRange(locations.ToArray());
            CompilerResults compilerResults = csharpCodeProvider.CompileAssemblyFromSource(compilerParameters, new string[] { this.Code });
            // Only errors count; warnings still leave LastCompileResult true.
            LastCompileResult = !compilerResults.Errors.HasErrors;
            if (this.Editor != null)
            {
                this.Editor.ApplyCompileResults(compilerResults);
            }
            // On failure the previous compiled instance is kept.
            if (!compilerResults.Errors.HasErrors)
            {
                // Raised before the instance below is replaced, so handlers that read
                // CompiledInstance still see the previous one.
                if (this.OnCodeChanged != null)
                {
                    this.OnCodeChanged(this, new System.EventArgs());
                }
                System.Reflection.Assembly compiledAssembly = compilerResults.CompiledAssembly;
                // Each exported type assignable to TInstance is created in turn through its public
                // parameterless constructor, after the previous instance is disposed; if several
                // types match, the last one created remains.
                foreach (Type type in compiledAssembly.GetExportedTypes())
                {
                    if (typeof(TInstance).IsAssignableFrom(type))
                    {
                        Utilities.DisposeIfNeeded(this.compiledInstance);
                        compiledInstance = (TInstance)Activator.CreateInstance(type);
                        InitializeScript(this.CompiledInstance);
                    }
                }
            }
            if (this.ScriptCompiled != null)
            {
                // Raised after both successful and failed compiles, always with a null sender.
                this.ScriptCompiled(null, compilerResults);
            }
        }

        private void editor_OnSave(object sender, EventArgs e)
        {
            this.CompileCode();
        }

        public string Extension
        {
            get
            {
                return ".cs";
            }
        }

        /// <summary>
        /// Disposes the editor and the current compiled instance.
        /// </summary>
        public void Dispose()
        {
            if (this.Editor != null)
            {
                this.Editor.OnSave -= this.editor_OnSave;
                this.Editor.Dispose();
            }
            Utilities.DisposeIfNeeded(this.compiledInstance);
        }

        private TInstance compiledInstance;
        private IExtendedScriptEditor extEditor;
    }
}
