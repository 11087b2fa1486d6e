/*
 * Holds HLSL library source in an editor and compiles it as a lib_5_0 shader library on each save.
 * The first function accepted by the signature predicate is handed to a code builder.
 * AssignContainer has to run before any save or Code assignment, because it creates the builder
 * and signature that the save handler reads. Until then a save fails inside the try and records
 * false. Setting Code writes the editor text, runs the same compile path synchronously, then
 * raises OnCodeChanged.
 */
using SeldaVik.API;
using SeldaVik.API.DX11;
using SeldaVik.Core.DX11.Library;
using SeldaVik.DX11;
using SharpDX.D3DCompiler;
using System;
using System.Linq;
using SeldaVik.Runtime.Scripting;

namespace SeldaVik.Core.DX11
{
    public class LibraryFunctionScriptNode<TBuilder,TSignature> : SeldaVik.API.DX11.ISceneGraphNodeInstance, IDisposable, IScriptNodeInstance
        where TBuilder : LibraryCodeBuilder,new()
        where TSignature : IFunctionPredicator,new()
    {
        private IScriptEditor editor = null;
        private bool haseditor = false;

        protected ISceneGraphNodeContainer container;
        protected FeralTic.DX11.RenderDevice device;

        protected TBuilder codebuilder;
        protected TSignature signature;

        protected ISceneGraphNodeContainer Container { get; private set; }
        /// <summary>
        /// The editor must be non-null. Its OnSave event is subscribed here and is what drives
        /// compilation.
        /// </summary>
        public LibraryFunctionScriptNode(IScriptEditor editor)
        {
            this.editor = editor;
            this.editor.OnSave += editor_OnSave;
        }

        public bool LastCompileResult { get; private set; }

        public void SetTemplateCode()
        {
            
        }

        public IScriptEditor Editor
        {
            get { return this.editor; }
        }

        public void ShowWindow()
        {
            this.editor.ShowEditor();
        }

        public void AssignContainer(ISceneGraphNodeContainer container)
        {
            this.container = container;
            this.device = container.RenderDevice;

            this.codebuilder = new TBuilder();

            // The builder is bound as an interface on the container first, and only then given the
            // container itself.
            container.BindInterface(this.codebuilder);
            signature = new TSignature();
            codebuilder.AssignContainer(container);
        }
        
        public event ScriptCompiledDelegate ScriptCompiled;

        private void script_ScriptCompiled(IScriptNodeInstance sender, System.CodeDom.Compiler.CompilerResults results)
        {
            if (ScriptCompiled != null)
            {
                ScriptCompiled(this, results);
            }
        }
       
        public void Dispose()
        {
            if (editor != null)
            {
                editor.Dispose();
            }
        }

        /// <summary>
        /// HLSL highlighting is set only when client is false; a client instance just records that
        /// it has no editor.
        /// </summary>
        public void SetAsClient(bool client)
        {
            this.haseditor = !client;
            if (this.haseditor)
            {
                editor.SetHighlighter("HLSL");
            }
        }
        
        void editor_OnSave(object sender, EventArgs e)
        {
            var code = editor.Code;

            try
            {
                var res = ShaderBytecode.Compile(code, "lib_5_0");
                var lib = new LibraryReflection((byte[])(ShaderBytecode)res);

                // Each rebuild gets a fresh identifier: a Guid's 32 hex digits with the dashes
                // removed.
                var guid = Guid.NewGuid().ToString().Replace("-", "");

                // Only the first function that passes the predicate is used. If none passes, the
                // builder is not rebuilt and LastCompileResult keeps its previous value.
                var first = ShaderLibraryHelper.FilterFunctions(lib,signature.Predicate).FirstOrDefault();
                if (first != null)
                {
                    codebuilder.Rebuild(guid, code, first);
                    LastCompileResult = true;
                }
            }
            catch 
            {
                // Any compile, reflection or rebuild failure lands here and records false; the
                // builder keeps whatever it last built.
                LastCompileResult = false;
            }
        }

        public string Code
        {
            get
            {
                return this.editor.Code;
            }
            set
            {
                this.editor.Code = value;
                // The setter compiles immediately instead of waiting for an editor save, so
                // LastCompileResult reflects the new code on return.
                editor_OnSave(this, new EventArgs());

                if (OnCodeChanged != null)
                {
                    OnCodeChanged(this, new EventArgs());
                }
            }
        }

        public event EventHandler OnCodeChanged;

        public string Extension
        {
            get { return ".hlsl"; }
        }
    }
}
