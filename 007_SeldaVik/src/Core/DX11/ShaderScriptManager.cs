/*
 * Ties one shader script node to an editor and an error panel. Register records the node with the
 * panel and switches the editor to HLSL highlighting. CompileShader compiles the editor's current
 * code, parses the effect's error text into CompilerResults, pushes them back to the editor and
 * keeps them. Dispose unregisters the node and disposes the editor.
 */
using System;
using FeralTic.DX11;
using SeldaVik.API;
using System.CodeDom.Compiler;
using SeldaVik.Runtime.Scripting;

namespace SeldaVik.Core.DX11
{
	public class ShaderScriptManager
	{
		readonly IScriptEditor scriptEditor;
		readonly IErrorPanel errorPanel;
		
		public IScriptEditor ScriptEditor {
			get {
				return this.scriptEditor;
			}
		}
		
		public ShaderScriptManager(IScriptEditor scriptEditor, IErrorPanel errorPanel)
		{		
			if(scriptEditor == null)
				throw new ArgumentNullException("scriptEditor");
			if(errorPanel == null)
				throw new ArgumentNullException("errorPanel");
			
			this.scriptEditor = scriptEditor;
			this.errorPanel = errorPanel;
		}
		
		public void Register(IScriptNodeInstance instance)
		{
			errorPanel.RegisterScript(instance);
			scriptEditor.SetHighlighter("HLSL");
		}
		
		public void ShowEditor()
		{
			this.scriptEditor.ShowEditor();
		}


		public DX11Effect Effect {
			get;
			private set;
		}
		
		public CompilerResults LastCompileResults {
			get;
			private set;
		}
		
		public void CompileShader(string shaderName)
		{
			// Effect is replaced on every call, whether or not the parsed results hold errors;
			// shaderName labels those errors.
			this.Effect = DX11Effect.CompileFromString(this.scriptEditor.Code);
			CompilerResults results = ShaderCompilerErrorParser.ParseCompilerResult(this.Effect.ErrorMessage, shaderName);
			this.scriptEditor.ApplyCompileResults(results);
			this.LastCompileResults = results;
		}

		public void Dispose(IScriptNodeInstance instance)
		{
			errorPanel.UnRegisterScript(instance);
			((IDisposable)scriptEditor).Dispose();
		}
	}
}
