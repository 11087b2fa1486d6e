/*
 * A graph node whose behaviour comes from a user-compiled C# script held in a ScriptContainer. The
 * constructor gives the container an initializer and relays its code-change notifications.
 * AssignContainer stores the graph container, registers the node with the error panel and forwards
 * compile results as this node's ScriptCompiled event. A new script instance creates its pins on
 * the stored container inside a bulk update, and Evaluate runs the compiled instance once one
 * exists. Dispose unregisters the node from the error panel and disposes the script.
 */
using System;

using SeldaVik.Graph.Model;
using SeldaVik.Graph.Interface;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Xml.Serialization;
using SeldaVik.API;
using SeldaVik.Runtime.Scripting;

namespace SeldaVik.Scripting
{
	[AutomatonNode(Name = "CSScript", Category = "Scripts", SystemName = "flt.automaton.script")]
	public class AutomatonScriptObjectNode : IAutomatonNodeInstance, IScriptNodeInstance
	{
		#region Fields

		private readonly ScriptContainer<IAutomatonScript> script;
        private readonly SeldaVik.API.IErrorPanel errorPanel;
        private IAutomatonNodeContainer container;

		#endregion fields

		#region Constructor

		public AutomatonScriptObjectNode(ScriptContainer<IAutomatonScript> scriptcontainer, SeldaVik.API.IErrorPanel errorPanel)
        {
			this.script = scriptcontainer;

            // InitializeScript reads the container field, so AssignContainer must run before the
            // script is first initialized; otherwise BeginBulkUpdate is called on a null
            // container.
            this.script.InitializeScript = this.InitializeScript;
            this.script.OnCodeChanged += (a, b) =>
            {
                if (this.OnCodeChanged != null)
                {
                    this.OnCodeChanged(this, new EventArgs());
                }
            };
            this.errorPanel = errorPanel;
        }

        #endregion Constructor

        #region Script

        public void InitializeScript(IAutomatonScript script)
        {
			// The script's pins are created between BeginBulkUpdate and EndBulkUpdate. If the
			// script's AssignContainer throws, EndBulkUpdate is not reached.
			container.BeginBulkUpdate();
			script.AssignContainer(container);
			container.EndBulkUpdate();
        }

		#endregion Script

		#region IAutomatonNode

		public void Evaluate()
		{
			// Until a compile produces an instance, CompiledInstance is null and evaluation does
			// nothing.
			if (script.CompiledInstance != null)
			{
				script.CompiledInstance.Evaluate();
			}
		}

		public void AssignContainer(IAutomatonNodeContainer container)
		{
            this.container = container;

            this.errorPanel.RegisterScript(this);
            this.script.ScriptCompiled += this.script_ScriptCompiled;
        }

        #endregion IAutomatonNode

        #region IScriptNode

        public event ScriptCompiledDelegate ScriptCompiled;

        private void script_ScriptCompiled(IScriptNodeInstance sender, CompilerResults results)
        {
            if (ScriptCompiled != null)
            {
                // The result is re-raised with this node, not the script container, as the sender.
                ScriptCompiled(this, results);
            }
        }

        public bool LastCompileResult
        {
            get
            {
                return this.script.LastCompileResult;
            }
        }

        public void SetAsClient(bool client)
        {
            this.script.SetAsClient(client);
        }

        public void SetTemplateCode()
        {
            this.script.SetTemplateCode("automaton.cs");
        }

        #endregion Interface

        #region Code Management

        public string Code
        {
            get { return this.script.Code; }
            set { this.script.Code = value; }
		}

		public event EventHandler OnCodeChanged;

		public string Extension
		{
			get { return ".cs"; }
		}

        #endregion Code Management

        #region Dispose/Cleanup

        public void Dispose()
        {
            this.errorPanel.UnRegisterScript(this);
            this.script.Dispose();
        }

        #endregion Dispose/Cleanup

        #region Control

        public void ResetControl()
        {
        }

        #endregion Control

        #region Editing

        public IScriptEditor Editor
        {
            get
            {
                // Asking for the editor switches the script out of client mode before returning
                // it.
                this.script.SetAsClient(false);
                return this.script.Editor;
            }
        }

        #endregion Editing
    }
}
