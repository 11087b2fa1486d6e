/*
 * A shader-function node whose HLSL source can be changed at runtime. A code set, an editor save
 * or a template load triggers CompileShader. It builds a library from the code, wraps the
 * library's first function in a new ShaderFunctionInstance, rebuilds this container's pins from it
 * and swaps it in. Reset, Collect, Evaluate and SetData only forward to that inner instance and do
 * nothing until a compile succeeds. The haseditor flag decides whether the code lives in the
 * editor or in a plain string.
 */
using System;

using SeldaVik.Graph.Interface;
using SeldaVik.Graph.Interface.RootPatch;
using SeldaVik.Nodes.DX11.Shader;
using SeldaVik.Common;

using SharpDX.D3DCompiler;
using SeldaVik.API;
using FeralTic.DX11;
using System.Windows.Forms;
using System.CodeDom.Compiler;
using SeldaVik.Runtime.Scripting;

namespace SeldaVik.Graph.Interface
{
    public class ShaderFunctionScriptInstance : BaseShaderPatchNodeInstance, IScriptNodeInstance
    {
        ShaderFunctionInstance functionInstance;
        string clientcode;
        bool lastcomp;

        /// <summary>
        /// Stays false until SetAsClient(false) is called. While it is false, Code reads and writes
        /// clientcode and SetTemplateCode does nothing.
        /// </summary>
        private bool haseditor = false;

        /// <summary>
        /// The editor must be non-null, because it is dereferenced here to subscribe to OnSave.
        /// </summary>
        public ShaderFunctionScriptInstance(IScriptEditor editor)
        {
            this.editor = editor;
            this.editor.OnSave += new EventHandler(editor_OnSave);

        }

        protected override void Initialized()
        {
            
        }

        public void ResetControl()
        {

        }

        public event ScriptCompiledDelegate ScriptCompiled;

        private void script_ScriptCompiled(IScriptNodeInstance sender, CompilerResults results)
        {
            if (ScriptCompiled != null)
            {
                ScriptCompiled(this, results);
            }
        }

        public override void Reset()
        {
            if (functionInstance != null)
            {
                functionInstance.Reset();
            }
        }

        public override void Collect()
        {
            if (functionInstance != null)
            {
                functionInstance.Collect();
            }
        }

        public override void Evaluate()
        {

            if (functionInstance != null)
            {
                functionInstance.Evaluate();
            }
        }

        public override void SetData(RenderContext context)
        {
            if (functionInstance != null)
            {
                functionInstance.SetData(context);
            }
        }

        void editor_OnSave(object sender, EventArgs e)
        {
            CompileShader();
        }

        public void SetTemplateCode()
        {
            if (haseditor)
            {
                editor.SetTemplate("ShaderFunc.hlsl");
                CompileShader();
            }
        }
        
        private IScriptEditor editor;
        public IScriptEditor Editor
        {
            get 
            {
                return editor;
            }
        }

        /// <summary>
        /// Reads come from the editor or from clientcode depending on haseditor. Every set
        /// recompiles in either mode.
        /// </summary>
        public string Code
        {
            get 
            {
                if (haseditor)
                {
                    return editor.Code;
                }
                else
                {
                    return clientcode;
                }
            }
            set
            {
                if (haseditor)
                {
                    editor.SetCode(value);
                }
                else
                {
                    clientcode = value;                    
                }
                    CompileShader();
   
            }
        }

        public string Extension
        {
            get
            {
                return ".hlsl";
            }
        }

        /// <summary>
        /// Passing true keeps the code in clientcode with no editor. Passing false shows the editor
        /// with HLSL highlighting.
        /// </summary>
        public void SetAsClient(bool client)
        {
            haseditor = !client;
            if (haseditor)
            {
                editor.SetHighlighter("HLSL");
                editor.ShowEditor();
            }
        }

        public event EventHandler OnCodeChanged;

        public bool LastCompileResult
        {
            get
            {
                return lastcomp;
            }
            private set
            {
                lastcomp = value;
            }
        }

        private void CompileShader()
        {
            try
            {
                FlgLibrary fl = new FlgLibrary();
                fl.Initialize(this.Code, "CustomFunction");
                ShaderFunctionInstance newInstance = new ShaderFunctionInstance();
                newInstance.Library = fl;
                // Only Functions[0] is used, so a source that defines several functions exposes
                // just the first one.
                newInstance.Function = fl.Functions[0];

                //collect inputs & outputs automatically:
                ShaderNodeContainer container = (ShaderNodeContainer)this.Container;
                // If an exception is thrown from here on, functionInstance stays null and the node
                // forwards nothing. An exception earlier than this leaves the previous instance in
                // place.
                this.functionInstance = null;
                container.CleanController();
                // AssignContainer runs Initialized and so builds the pins, and that pin creation
                // is wrapped in the bulk-update calls.
                this.Container.PinFactory.BeginBulkUpdate();
                newInstance.AssignContainer(this.Container);
                this.Container.PinFactory.EndBulkUpdate();
                this.functionInstance = newInstance;
                LastCompileResult = true;

                if (ScriptCompiled != null)
                {
                    // On success ScriptCompiled is raised with null results.
                    ScriptCompiled(this, null);
                }
            }
            catch
            {
                // Any exception in the try block ends here. ScriptCompiled and OnCodeChanged are
                // then not raised.
                LastCompileResult = false;
                return;
            }

            if (OnCodeChanged != null)
            {
                OnCodeChanged(this, new EventArgs());
            }
        }
    }
}
