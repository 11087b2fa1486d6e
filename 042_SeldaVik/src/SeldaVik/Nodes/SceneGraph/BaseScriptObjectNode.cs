/*
 * Base for scene graph nodes whose behaviour comes from a user-edited C# script compiled into a
 * controller of type C. The script container's initialize hook, code-changed event and compiled
 * event are routed through this node, so listeners see the node as sender. AssignContainer has to
 * run before the script initializes a controller, because InitializeController uses the Container
 * it stores. Subclasses expose their interface in Bind and name a template file.
 */
using System;
using SeldaVik.Runtime.Scripting;
using SeldaVik.API;
using SeldaVik.Graph.Model;
using SeldaVik.DX11.SceneGraph;
using SeldaVik.DX11.Interfaces;
using SeldaVik.API.DX11;
using System.CodeDom.Compiler;

namespace SeldaVik.Nodes.SceneGraph
{
    [SceneGraphNode(Name="CSharp", Category="Scripts", SystemName="flt.dx11.sg.renderscript")]
    public abstract class BaseScriptObjectNode<C> : ISceneGraphNodeInstance, IScriptNodeInstance
        where C : IController
    {
        /// <summary>
        /// Called from AssignContainer once Container is set, so implementations can bind their
        /// interface to it.
        /// </summary>
        protected abstract void Bind();

        protected ScriptContainer<C> script;
        private readonly IErrorPanel errorPanel;

        public BaseScriptObjectNode(ScriptContainer<C> scriptContainer, IErrorPanel errorPanel)
        {
            script = scriptContainer;
            script.InitializeScript = InitializeController;
            this.errorPanel = errorPanel;

            script.OnCodeChanged += (a, b) =>
                {
                    if (OnCodeChanged != null)
                    {
                        OnCodeChanged(this, new EventArgs());
                    }
                };
        }

        protected abstract string TemplateCode {get;}

        protected ISceneGraphNodeContainer Container { get; private set; }

        public void AssignContainer(ISceneGraphNodeContainer container)
        {
            Container = container;
            Bind();
            // Adds a handler for IResourceKeyObject sources, which Prepare later walks to update.
            Container.AddHandler<IResourceKeyObject>(true);
            errorPanel.RegisterScript(this);
            script.ScriptCompiled += script_ScriptCompiled;
        }

        public event ScriptCompiledDelegate ScriptCompiled;

        void script_ScriptCompiled(IScriptNodeInstance sender, CompilerResults results)
        {
            if (ScriptCompiled != null)
            {
                ScriptCompiled(this, results);
            }
        }

        public void InitializeController(C controller)
        {
             // The controller's registrations are wrapped in a bulk update so the container
             // receives them as one batch.
             Container.BeginBulkUpdate();
             controller.AssignContainer(Container);
             Container.EndBulkUpdate();            
        }

        public bool LastCompileResult
        {
            get { return script.LastCompileResult; }
        }

        public void SetAsClient(bool client)
        {
            script.SetAsClient(client);
        }
       
        protected void Prepare()
        {
            // Updates every connected resource key source, with null arguments, before script
            // output is read; CameraScriptObjectNode calls this on each camera read.
            foreach (IResourceKeyObject x in Container.Sink.FindSources<IResourceKeyObject>())
            {
                x.Update(null, null);
            }
        }

        #region Interface IScriptNode Implementation

        public void SetTemplateCode()
        {
            script.SetTemplateCode(TemplateCode);
        }

        public string Code
        {
            get
            {
                return script.Code;
            }
            set
            {
                script.Code = value;
            }
        }

        public event EventHandler OnCodeChanged;

        public string Extension
        {
            get
            {
                return ".cs";
            }
        }
        #endregion

        #region Dispose

        public void Dispose()
        {
            // Unregisters from the error panel before disposing the script, undoing the
            // registration made in AssignContainer.
            errorPanel.UnRegisterScript(this);
            script.Dispose();
        }

        public void ResetControl()
        {
           // Leaves client mode and re-applies the current code text rather than the template.
           string code = script.Code;
           script.SetAsClient(false);
           script.SetCode(code);
        }

        #endregion

        public IScriptEditor Editor { get { return script.Editor; } }
    }
}
