/*
 * Runs user-written HLSL effect code as a scene-graph node that draws procedurally, with a vertex
 * count and instance count but no connected vertex data. Code comes from an editor, or from a
 * stored string when in client mode; every save or Code assignment recompiles it. A successful
 * compile replaces the effect instance, rebuilds the shader-driven parameters and the technique
 * list, and reinitializes the semantic cache. Every compile, whether or not it succeeds, reports
 * parsed errors to the editor and the ScriptCompiled listeners. OnRender selects the chosen
 * technique, applies global semantics and shader parameters, then calls DrawGeometry, which binds
 * the null geometry, sets the topology, optionally pushes a render state and issues the draw.
 */
using SeldaVik.Core;
using SeldaVik.Runtime;
using System;
using SeldaVik.Runtime.Scripting;
using SharpDX;
using SharpDX.Direct3D11;
using SeldaVik.DX11.SceneGraph;
using SeldaVik.API.DX11;
using SeldaVik.API;
using SeldaVik.DX11.Interfaces;
using SharpDX.D3DCompiler;
using System.CodeDom.Compiler;
using FeralTic.DX11;
using SeldaVik.Patches.DX11.Rendering;
using SeldaVik.Core.DX11;
using FeralTic.DX11.Resources;
using SeldaVik.DX11;
using SharpDX.Direct3D;

namespace SeldaVik.Nodes.SceneGraph
{
    [SceneGraphNode(Name = "NullRender", Category = "Scripts", SystemName = "flt.dx11.sg.fmat.nullrender")]
    public class ShaderNullRenderObjectNode : SceneGraphRenderObjectNode, IRenderableObject, IScriptNodeInstance
    {
        IScriptEditor editor;
        EffectInstance instance;
        /// <summary>
        /// Starts with an empty list and is refilled from the compiled effect's techniques after
        /// every successful compile.
        /// </summary>
        IEnumParameter technique;
        IEnumParameter topology;
        INodeParameter<bool> applytopo;
        /// <summary>
        /// Used for every draw; it changes only when the Apply Topology toggle changes value, not
        /// when Topology alone is edited.
        /// </summary>
        PrimitiveTopology topo = PrimitiveTopology.TriangleList;
        SceneGraphSettings settings;

        INodeParameter<int> vcount;
        INodeParameter<int> icount;
        GenericHandler<IStateObject> state;
        RenderSemanticCache cache = new RenderSemanticCache();
        ShaderParameterCache shaderparams = new ShaderParameterCache();
        IErrorPanel errorPanel;

        /// <summary>
        /// Bound in place of real vertex data; the vertex count parameter decides how many vertices
        /// are drawn.
        /// </summary>
        DX11NullGeometry geom;

        /// <summary>
        /// The setter ignores assignments, so the getter always returns the node's null geometry.
        /// </summary>
        public IDxGeometry CurrentGeometry
        {
            get { return geom; }
            set { }
        }

        public ShaderNullRenderObjectNode(IScriptEditor editor, IErrorPanel errorPanel)
        {
            this.editor = editor;
            // Subscribed at construction so saving in the editor triggers CompileShader.
            this.editor.OnSave += new EventHandler(editor_OnSave);
            this.errorPanel = errorPanel;
        }

        public void ShowWindow()
        {
            editor.ShowEditor();
        }

        protected override void Initialized()
        {
            this.technique = Container.CreateEnumParameter("Technique");
            this.technique.SetEnum(new DynamicEnum("tech", new string[] { }));

            this.topology = Container.CreateEnumParameter("Topology");
            this.topology.SetEnum<PrimitiveTopology>();
            this.topology.Value = (int)PrimitiveTopology.TriangleList;

            this.applytopo = Container.CreateParameter<bool>("Apply Topology", false).SetBoolBehaviour(BoolBehaviour.Toggle);
            // Any change of the toggle reparses the topology by its enum name. Example: set
            // Topology to LineList, then flip Apply Topology, and topo becomes LineList.
            this.applytopo.ValueChanged += (s, e) =>
            {
                topo = (PrimitiveTopology)Enum.Parse(typeof(PrimitiveTopology), topology.ValueAsString);
            };

            this.vcount = Container.CreateParameter<int>("Vertex Count", 3);
            this.icount = Container.CreateParameter<int>("Instance Count", 1);
            // Optional render-state sub-object; when one is connected, its state wraps each draw.
            this.state = new GenericHandler<IStateObject>(Container, null);
            Container.MarkAsDefault(topology);
            Container.MarkAsDefault(vcount);
            Container.MarkAsDefault(icount);
            Container.MarkAsDefault(applytopo);
            // Paired with UnRegisterScript in Dispose.
            errorPanel.RegisterScript(this);

            // Lets compiled shader variables be exposed as parameters on this node's container.
            shaderparams.SetContainer(Container);
            geom = new DX11NullGeometry(RenderDevice,3);
        }

        /// <summary>
        /// Needs OnRender to have stored the settings in the same frame. The pass is applied after
        /// the world values so they are committed.
        /// </summary>
        public void DrawGeometry(Matrix world)
        {
            settings.World = world;
            cache.ApplyWorld(instance, settings);
            instance.ApplyPass(settings.RenderContext, 0);
            geom.Bind(RenderContext, null);

            // Pushed only when a state object is connected and popped after the draw under the
            // same condition, so the stack stays balanced.
            if (state.Interface != null)
            {
                RenderContext.RenderStateStack.Push(state.Interface.State);
            }
            
            // Set after binding, just before the draw call.
            RenderContext.Context.InputAssembler.PrimitiveTopology = topo;

            // Example: Vertex Count 3, Instance Count 1 gives Draw(3, 0), while Instance Count 4
            // gives DrawInstanced(3, 4, 0, 0). Counts of 1 or less use the plain draw.
            if (icount.Value > 1)
            {
                RenderContext.Context.DrawInstanced(vcount.Value, icount.Value, 0, 0);
            }
            else
            {
                RenderContext.Context.Draw(vcount.Value, 0);
            }
            if (state.Interface != null)
            {
                RenderContext.RenderStateStack.Pop();
            }
        }

        public EffectInstance ShaderInstance
        {
            get { return instance; }
        }

        public override void Dispose()
        {
            // Releases the error panel registration, the editor and the compiled effect instance.
            errorPanel.UnRegisterScript(this);
            if (editor != null)
            {
                editor.Dispose();
            }
            if (instance != null)
            {
                this.instance.Dispose();
                this.instance = null;
            }
        }

        bool haseditor = false;
        public void SetAsClient(bool client)
        {
            // Client mode has no editor, and Code reads and writes the private string instead.
            // Editor mode also sets HLSL highlighting.
            haseditor = !client;
            if (haseditor)
            {
                editor.SetHighlighter("HLSL");
                editor.OnSave += new EventHandler(editor_OnSave);
            }
        }

        void editor_OnSave(object sender, EventArgs e)
        {
            this.CompileShader();
        }

        public void SetTemplateCode()
        {
            if (haseditor)
            {
                editor.SetTemplate("template.fx");
                this.CompileShader();
            }
        }

        public IScriptEditor Editor
        {
            get { return editor; }
        }

        public void ResetControl()
        {
            // The code is read out before switching to editor mode and written back afterwards, so
            // it survives the switch.
            var c = editor.Code;
            SetAsClient(false);
            editor.Code = c;
        }

        private string clientcode;
        /// <summary>
        /// Setting Code always recompiles, in either mode.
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
                this.CompileShader();
            }
        }

        public string Extension
        {
            get { return ".fx"; }
        }

        /// <summary>
        /// OnCodeChanged subscribers are stored here and raised only after a successful compile.
        /// </summary>
        event EventHandler VerificationHandler;
        public event EventHandler OnCodeChanged
        {
            add { VerificationHandler += value; }
            remove { VerificationHandler -= value; }
        }

        public bool LastCompileResult { get; private set; }
        public event ScriptCompiledDelegate ScriptCompiled;

        /// <summary>
        /// The current instance is replaced only when compilation succeeds. After a failure the
        /// last good shader keeps rendering, and only the errors are reported.
        /// </summary>
        private void CompileShader()
        {
            DX11Effect fx = DX11Effect.CompileFromString(this.Code);
                

            if (fx.IsCompiled)
            {
                if (this.instance != null)
                {
                    this.instance.Dispose();
                    this.instance = null;
                }
                this.instance = new EffectInstance(RenderContext.Device, fx);

                // Parameters are rebuilt against the new instance, using the Technique parameter.
                shaderparams.UpdateParameters(this.instance,true,this.technique);
                

                // The technique list is rebuilt from the new instance so the Technique choices
                // match the compiled code.
                var tech = new ShaderTechniqueEnum();
                tech.Initialize(this.instance);
                this.technique.SetEnum(tech);

                cache.Initialize(fx);

                if (VerificationHandler != null)
                {
                    VerificationHandler(this, new EventArgs());
                }
            }
            LastCompileResult = fx.IsCompiled;
            // Errors are parsed with the node title on every compile, successful or not, and
            // passed to the editor and the ScriptCompiled listeners.
            var result =  ShaderCompilerErrorParser.ParseCompilerResult(fx.ErrorMessage,Container.Title.Value);

            if (editor != null)
            {
                editor.ApplyCompileResults(result);
            }
            if (ScriptCompiled != null)
            {
                ScriptCompiled(this, result);
            }
        }

        protected override bool AllowControllers
        {
            get { return true; }
        }

        protected override void OnAfterRender(IRenderObject parent, SceneGraphSettings settings)
        {

        }

        /// <summary>
        /// Draws nothing if no shader has compiled yet, since instance is still null.
        /// </summary>
        protected override void OnRender(IRenderObject parent, SceneGraphSettings settings)
        {
            this.settings = settings;
            if (instance == null) { return; }
            RenderContext.ClearShaderStages();

            // The technique is reselected from the parameter every frame, so a change takes effect
            // on the next render.
            instance.SelectTechnique(technique.Value);
            settings.SetGlobalSemantics(instance,cache);
            // Shader parameters are applied after the global semantics and before the draw.
            shaderparams.Apply();
            this.DrawGeometry(Matrix.Identity);
        }

        protected override void OnUpdate(IRenderObject parent, SceneGraphSettings settings)
        {

        }

        public bool HasBoundingBox
        {
            // The node reports no bounds, and BoundingBox returns a default box.
            get { return false; }
        }

        public BoundingBox BoundingBox
        {
            get { return new BoundingBox(); }
        }
    }
}
