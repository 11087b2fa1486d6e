/*
 * Scene graph node that keeps HLSL sub-shader code in a script editor and offers itself to other
 * nodes as an ISubShaderScriptObject. Once given a container, it publishes itself through
 * BindInterface and ties an include handler and a parameter cache to that container. Values passed
 * to SetParameter are held until Flush. Both Bind and Apply call Flush, which writes the values to
 * the container and exposes the flagged ones on the parent patch of the node found in the
 * project's main graph. Editor saves and template insertion raise Changed, and ParamChanged relays
 * the cache's change event when Bind asks for it.
 */
using System;
using System.Collections.Generic;
using SeldaVik.API.DX11;
using SharpDX.Direct3D;
using SeldaVik.API;
using SeldaVik.Patches.DX11;
using SeldaVik.DX11.SceneGraph;
using SeldaVik.Patches;
using SeldaVik.Runtime.Scripting;

namespace SeldaVik.Nodes.SceneGraph
{
    [SceneGraphNode(Name = "SubShader", Category = "Scripts", SystemName = "flt.dx11.sg.scripts.subshader")]
    public class SubShaderScriptNode : ISceneGraphNodeInstance, ISubShaderScriptObject, IScriptNodeInstance
    {
        private IScriptEditor editor;
        private readonly SeldaVik.Core.Application.Project p;

        public event EventHandler ParamChanged;

        /// <summary>
        /// Dictionary.Add throws ArgumentException if the same name is set twice before Flush
        /// clears the caches.
        /// </summary>
        public void SetParameter(string name, string value, bool isexposed)
        {
            cache.Add(name, value);
            exposed.Add(name, isexposed);
        }

        private Dictionary<string, string> cache = new Dictionary<string, string>();
        private Dictionary<string, bool> exposed = new Dictionary<string, bool>();

        /// <summary>
        /// Looks up this node in the project's main graph, even when nothing is pending. Example:
        /// after SetParameter("Gain", "2", true), Flush sets Gain to 2 on the container and exposes
        /// it on the parent patch. Both caches are then cleared, so a second Flush sends nothing.
        /// </summary>
        public void Flush()
        {
            var onode = p.MainGraph.FindNode(Container.NodeId);
            foreach (var key in cache.Keys)
            {
                Container.SetParameter(key, cache[key]);
                bool isexposed = exposed[key];
                if (isexposed)
                {
                    var param = Container.GetParameter(key);
                    onode.ParentPatch.ExposeParameter(onode, param);
                }
            }
            cache.Clear();
            exposed.Clear();
        }
        public bool LastCompileResult { get; private set; }
        public void ShowWindow()
        {
            editor.ShowEditor();
        }

        protected ISceneGraphNodeContainer Container { get; private set; }
        #region ISubShaderScriptObject Members

        /// <summary>
        /// Tied to the container in AssignContainer; Bind and Apply pass the effect through it.
        /// </summary>
        SubShaderCache shaderparams = new SubShaderCache();

        /// <summary>
        /// Subscribes to editor saves so that each save raises Changed; Dispose releases the
        /// editor.
        /// </summary>
        public SubShaderScriptNode(IScriptEditor editor, SeldaVik.Core.Application.Project project)
        {
            p = project;
            this.editor = editor;
            this.editor.SetHighlighter("HLSL");
            this.editor.OnSave += new EventHandler(editor_OnSave);
        }


        /// <summary>
        /// Binding the interface first makes this object available through its source pin before
        /// the include handler and the parameter cache are set up. LastCompileResult starts out
        /// true.
        /// </summary>
        public void AssignContainer(ISceneGraphNodeContainer container)
        {
            Container = container;
            Container.BindInterface<ISubShaderScriptObject>(this);

            Handler = new SubShaderIncludeHandler();
            Handler.Initialize(this);
            shaderparams.SetContainer(Container);
            LastCompileResult = true;
        }

        public event ScriptCompiledDelegate ScriptCompiled;
        private void script_ScriptCompiled(IScriptNodeInstance sender, System.CodeDom.Compiler.CompilerResults results)
        {
            if (ScriptCompiled != null)
                ScriptCompiled(this, results);
        }

        #endregion
        public void Dispose()
        {
            if(editor != null) editor.Dispose();
        }

        private void editor_OnSave(object sender, EventArgs e)
        {
            if (Changed != null)
                Changed(this, new EventArgs());
        }

        #region IScriptNodeInstance Members

        public void SetTemplateCode()
        {

        }

        public IScriptEditor Editor
        {
            get { return editor; }
        }

        public string Code
        {
            get
            {
                return editor.Code;
            }
            set
            {
                editor.SetCode(value);
            }
        }

        public string Extension
        {
            get { return ".fxh"; }
        }

        protected void RaiseCodeChanged()
        {
            if (OnCodeChanged != null)
                OnCodeChanged(this, new EventArgs());
        }

        public event EventHandler OnCodeChanged;

        #endregion

        #region IScriptNodeInstance Members


        /// <summary>
        /// Fills only an empty editor, so a template never overwrites existing code, and Changed
        /// fires only in that case.
        /// </summary>
        public void SetTemplate(string code)
        {
            if (editor.Code == "")
            {
                editor.SetTemplate(code);
                if (Changed != null)
                    Changed(this, new EventArgs());
            }
        }

        #endregion

        #region IDelayedParamNodeInstance Members

        /// <summary>
        /// Unsubscribing before the optional re-subscription keeps repeated Bind calls from
        /// stacking handlers, so ParamChanged fires at most once per change. Pending parameters are
        /// flushed last, after the cache has been updated from the effect.
        /// </summary>
        public void Bind(FeralTic.DX11.EffectInstance effect, string varname, bool updateevent = false)
        {
            shaderparams.BindInterface = varname;
            shaderparams.UpdateParameters(effect, true, null);
            shaderparams.ParamChanged -= new EventHandler(shaderparams_ParamChanged);
            shaderparams.RegisterEvents = updateevent;
            if (shaderparams.RegisterEvents)
            {
                shaderparams.ParamChanged += new EventHandler(shaderparams_ParamChanged);
            }

            Flush();
        }

        void shaderparams_ParamChanged(object sender, EventArgs e)
        {
            if (ParamChanged != null)
                ParamChanged(sender, e);
        }



        /// <summary>
        /// Flushes pending values first so the effect receives the latest parameters.
        /// </summary>
        public void Apply(FeralTic.DX11.EffectInstance instance)
        {
            Flush();
            shaderparams.Apply(instance);
        }

        #endregion

        public event EventHandler Changed;

        public SubShaderIncludeHandler Handler { get; private set; }
    }
}
