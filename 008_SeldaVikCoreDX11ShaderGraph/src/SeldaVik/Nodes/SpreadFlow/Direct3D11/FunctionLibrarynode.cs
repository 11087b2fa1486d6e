/*
 * Compiles the HLSL text of a script editor as a shader function library and publishes this node
 * to the graph as an IFunctionLibrarySource. Compilation runs when the editor saves, when Code is
 * set and when the template is loaded. Each run updates Module, LastCompileResult and the editor's
 * error markers. It then raises OnCodeChanged (only when a module is held), ScriptCompiled and
 * LibraryChanged, in that order. AssignContainer must run before any compile, because
 * CompileShader reads the container's title.
 */
using System;
using SeldaVik.Runtime;
using SeldaVik.Runtime.Scripting;
using SeldaVik.Graph.Interface;
using SeldaVik.API;
using SeldaVik.Graphics.Direct3D11;
using FeralTic.DX11;
using SeldaVik.Runtime.Graph;
using SeldaVik.Core.Serialization;
using SeldaVik.Core.DX11.ShaderGraph;
using SharpDX.D3DCompiler;

namespace SeldaVik.Nodes.SpreadFlow.Direct3D11
{
	[RootPatchNode(
	    Name = "FunctionLibrary",
	    Category = "DX11",
	    SubCategory = "Script",
	    Author = "daldetro",
        SystemName = "flt.spreadflow.direct3d11.functionlibvrary.shaderscript",
        Header = "CodeFile"
	)]	
    [ScriptAttribute("HLSL_Effect", "functionlibrary.fx", "fx")]
	public class FunctionLibrarynode: IRootNodeInstance, IScriptNodeInstance, IScriptContent, IDisposable, IFunctionLibrarySource
	{
        #region Private
		private readonly Direct3D11GraphicsDevice graphicsDevice;
        private readonly RenderDevice device;
        private IRootNodeContainer container;
		private IScriptEditor editor;
        private IEventSourcePin<IFunctionLibrarySource> source;
        #endregion

        public ShaderBytecode Module { get; private set; }

		public FunctionLibrarynode(IScriptEditor editor,RenderDevice device, Direct3D11GraphicsDevice graphicsDevice)
		{			
            this.device = device;
			this.graphicsDevice = graphicsDevice;            
			this.editor = editor;
            this.editor.OnSave += editor_OnSave;
			this.editor.SetHighlighter("HLSL");
		}            
        public void AssignContainer(IRootNodeContainer container)
        {
            this.container = container;
            // The pin's state is this node itself, so whatever reads the pin gets the live node,
            // whose Module changes with each successful compile, rather than a fixed bytecode.
            source = this.container.CreateEventSource<IFunctionLibrarySource>("Library Source");
            source.SetState(this);
        }

		public void Evaluate()
		{
            
		}


        public event ScriptCompiledDelegate ScriptCompiled;

        public bool LastCompileResult { get; private set; }
        public string Extension { get { return ".fx"; } }
        public string Code 
        {
            get { return editor.Code; }
            set { editor.SetCode(value); CompileShader(); }
        }

        public void SetTemplateCode()
        {
            editor.SetTemplate("functionlibrary.fx");
            CompileShader();
        }

        void editor_OnSave(object sender, EventArgs e)
        {
            CompileShader();
        }

        public event EventHandler OnCodeChanged;

        public event EventHandler LibraryChanged;
        public IScriptEditor Editor { get { return editor; } }

        private void CompileShader()
        {
            var result = ShaderCompiler.CompileLibraryFromString(Code);
            // A failed compile leaves Module at its previous value, so readers keep the last
            // library that compiled.
            LastCompileResult = result.HasErrors == false && result.Bytecode != null;
            if (LastCompileResult)            
                Module = result.Bytecode;
            // PrepareShader overwrites LastCompileResult. It becomes true whenever any Module is
            // held, including one kept from an earlier successful compile, and stays false only
            // until the first successful compile.
            PrepareShader();

            var errors = ShaderCompilerErrorParser.ParseCompilerResult(result.Message, ((IParameter<string>)container.Title).Value);

            editor.ApplyCompileResults(errors);

            if (ScriptCompiled != null)
                ScriptCompiled(this, errors);

            if (LibraryChanged != null) LibraryChanged(this, EventArgs.Empty);
        }

        private void PrepareShader()
        {
            if (Module != null)
            {                
                LastCompileResult = true;
                if (OnCodeChanged != null)
                   OnCodeChanged(this, new EventArgs());
            }
            else
                LastCompileResult = false;
        }

        public void Dispose()
        {
        }
	}
}
