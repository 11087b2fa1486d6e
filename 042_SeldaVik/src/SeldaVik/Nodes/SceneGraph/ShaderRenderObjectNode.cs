/*
 * Renders connected geometry with an effect script written by the user and compiled at run time,
 * exposing the effect's techniques and parameters as node inputs. A shared script manager handles
 * editing and compilation. Saving in the editor, setting Code or loading the template all call
 * CompileShader. A successful compile, or loading persisted bytecode, runs PrepareShader, which
 * replaces the effect instance, input layout, technique list, parameter bindings and texture
 * variable. Each frame, OnRender binds an optional resource to that texture variable and binds the
 * geometry unless a controller supplies its own. It then selects the chosen technique, reads its
 * instancing annotation, and either hands drawing to the controller or calls DrawGeometry once.
 */
using SeldaVik.Runtime;
using SeldaVik.Runtime.Scripting;
namespace SeldaVik.Nodes.SceneGraph
{
    using System;
    using SeldaVik.API;
    using SeldaVik.API.DX11;
    using SeldaVik.Core;
    using SeldaVik.DX11.Interfaces;
    using SeldaVik.DX11.SceneGraph;
    using SharpDX;
    using SharpDX.Direct3D;
    using SharpDX.Direct3D11;
    using SharpDX.D3DCompiler;
    using FeralTic.DX11;
    using FeralTic.DX11.Resources;
    using SeldaVik.Patches.DX11.Rendering;
    using SeldaVik.Core.DX11;
    using FeralTic.DX11.Geometry;
    using Newtonsoft.Json.Linq;

    [SceneGraphNode(Name = "ShaderForward", Category = "Scripts", SystemName = "flt.dx11.sg.fmat.customshader")]
    public class ShaderRenderObjectNode : SceneGraphRenderObjectNode, IRenderableObject, IScriptNodeInstance, IBinaryPersistableNodeInstance
    {
        /// <summary>
        /// Null until the first successful compile or load. OnRender does nothing while it is null.
        /// </summary>
        private EffectInstance instance;
        /// <summary>
        /// Technique chooser. Its choices are replaced with the effect's technique names after each
        /// successful prepare.
        /// </summary>
        private IEnumParameter technique;

        private RenderSemanticCache cache = new RenderSemanticCache();
        /// <summary>
        /// Turns the effect's parameters into container inputs and applies their values each frame.
        /// </summary>
        private ShaderParameterCache shaderparams = new ShaderParameterCache();
    
        /// <summary>
        /// Built against pass 0 of the current instance, so it is discarded whenever the instance
        /// or the connected geometry changes.
        /// </summary>
        InputLayout layout;

        IGeometryObject geometry;
        /// <summary>
        /// Single controller and resource inputs: a later connection replaces an earlier one.
        /// </summary>
        IRenderableControllerObject controller;
        IResourceObject resource;
        SceneGraphSettings settings;

        readonly ShaderScriptManager scriptManager;
        /// <summary>
        /// The last global shader-resource variable with the TEXTURE semantic, or null. The
        /// connected resource is bound to it.
        /// </summary>
        private EffectShaderResourceVariable  resvar;

        /// <summary>
        /// Geometry that the next DrawGeometry call draws. It is null when a controller supplies
        /// its own geometry.
        /// </summary>
        public IDxGeometry CurrentGeometry { get; set; }

        public bool LastCompileResult { get; private set; }

        public void ShowWindow()
        { 
            scriptManager.ShowEditor();
        }

        public event ScriptCompiledDelegate ScriptCompiled;

        /// <summary>
        /// The script manager is supplied from outside. It provides the editor, the compilation and
        /// the compiled effect for this node.
        /// </summary>
        public ShaderRenderObjectNode(ShaderScriptManager scriptManager)
		{
            this.scriptManager = scriptManager;
		}

		protected override void Initialized()
		{
            Container.AddHandler<IGeometryObject>(false);
            Container.AddHandler<IRenderableControllerObject>(false);
            Container.AddHandler<IResourceObject>(false);
            Container.AddHandler<IFFTObject>(false);

            Container.Sink.SubObjectConnected += new SubObjectConnectionDelegate(Sink_SubObjectConnected);
            Container.Sink.SubObjectDisconnected += new SubObjectConnectionDelegate(Sink_SubObjectDisconnected);

            technique = Container.CreateEnumParameter("Technique");
            // Starts with an empty technique list until a shader is prepared.
            technique.SetEnum(new DynamicEnum("tech", new String[0]));

            shaderparams.SetContainer(Container);

            // Registering with the manager and hooking the editor's save event makes every save
            // recompile the shader.
            scriptManager.Register(this);
            scriptManager.ScriptEditor.OnSave += new EventHandler(editor_OnSave);
		}

        public void DrawGeometry(Matrix world)
        {
            // Nothing is drawn when OnRender bound no geometry, as happens when the controller
            // provides its own.
            if (CurrentGeometry == null)
                return;

            // World is set first so ApplyWorld and ApplyPass commit it before the draw.
            settings.World = world;
            cache.ApplyWorld(instance, settings);
            instance.ApplyPass(settings.RenderContext, 0);

            // Instancing is switched on by the technique annotation that OnRender reads.
            if (useinstancing)
            {
                // The instanced drawer is assigned to a shallow copy, so the connected geometry
                // keeps its own drawer. For example, an annotation value of 64 draws the copied
                // mesh 64 times in one call. Geometry of any other type draws nothing here.
                IDxGeometry inst = CurrentGeometry.ShallowCopy();

                if (inst is DX11VertexGeometry)
                {
                    DX11VertexGeometry geom = (DX11VertexGeometry)inst;
                    DX11InstancedVertexDrawer drawer = new DX11InstancedVertexDrawer();
                    drawer.InstanceCount = instancecount;

                    geom.AssignDrawer(drawer);
                    geom.Draw(settings.RenderContext);
                }
                else if(inst is DX11IndexedGeometry)
                {
                    DX11IndexedGeometry geom = (DX11IndexedGeometry)inst;
                    DX11InstancedIndexedDrawer drawer = new DX11InstancedIndexedDrawer();
                    drawer.InstanceCount = instancecount;

                    geom.AssignDrawer(drawer);
                    geom.Draw(settings.RenderContext);
                }
            }
            else
            {
                CurrentGeometry.Draw(settings.RenderContext); 
            }
        }

        public EffectInstance ShaderInstance { get { return instance; } }

        private void Sink_SubObjectConnected(object instance)
        {
            if (instance is IGeometryObject)
            {
                geometry = (IGeometryObject)instance;
                if (layout != null)
                {
                    layout.Dispose();
                    layout = null;
                }
            }
            if (instance is IRenderableControllerObject)
            {
                controller = (IRenderableControllerObject)instance;
            }
            if (instance is IResourceObject)
            {
                resource = (IResourceObject)instance;
            }
        }

        private void Sink_SubObjectDisconnected(object instance)
        {
            if (instance is IGeometryObject)
            {
                geometry = null;
                if (layout != null)
                {
                    layout.Dispose();
                    layout = null;
                }
            }
            if (instance is IRenderableControllerObject)
            {
                controller = null;
            }
            if (instance is IResourceObject)
            {
                resource = null;
            }
        }


        /// <summary>
        /// Unregisters from the script manager, then releases the layout and the effect instance
        /// this node created.
        /// </summary>
        public override void Dispose()
        {
            scriptManager.Dispose(this);
            
            if (layout != null)
            {
                layout.Dispose();
                layout = null;
            }
            if (instance != null)
            {
                instance.Dispose();
                instance = null;
            }
        }

        void editor_OnSave(object sender, EventArgs e)
        {
            CompileShader();
        }

        public void SetTemplateCode()
        { 
            //template
            scriptManager.ScriptEditor.SetTemplate("template.fx");
            CompileShader();
        }

        public IScriptEditor Editor
        {
            get { return scriptManager.ScriptEditor; }
        }

        public string Code
        {
            get
            {
                return scriptManager.ScriptEditor.Code;
            }
            set
            {
                scriptManager.ScriptEditor.Code = value;
                CompileShader();
            }
        }

        public string Extension { get { return ".fx"; } }
        public event EventHandler OnCodeChanged;

        private void CompileShader()
        {

            if (Container.Context.AppMode == AppMode.Embedded)
                return; //don't recompile in dev mode

            // Compiles under the node title. The manager's effect is read back afterwards, even
            // when compilation failed.
            scriptManager.CompileShader(Container.Title.Value);

            effect = scriptManager.Effect;

            // PrepareShader acts only on a compiled effect, so a failed compile leaves the
            // previous instance in use.
            PrepareShader();

            LastCompileResult = effect.IsCompiled;

            // OnCodeChanged fires only after a successful compile, while ScriptCompiled reports
            // every attempt with the manager's results.
            if (effect.IsCompiled)
            {
                if (OnCodeChanged != null)
                {
                    OnCodeChanged(this, new EventArgs());
                }
            }

            if(ScriptCompiled != null)
            {
                ScriptCompiled(this, scriptManager.LastCompileResults);
            }
        }

        private void PrepareShader()
        {
            if (effect.IsCompiled)
            {                
                // The old instance and layout are released first, since the layout was matched to
                // the old pass 0 signature.
                if (instance != null)
                {
                    instance.Dispose();
                    instance = null;
                }

                if (layout != null)
                {
                    layout.Dispose();
                    layout = null;
                }

                instance = new EffectInstance(RenderContext.Device, effect);

                // Parameter inputs are rebuilt from the new instance before the technique list is
                // replaced.
                shaderparams.UpdateParameters(instance, true, technique);

                ShaderTechniqueEnum enm = new ShaderTechniqueEnum(); 
                enm.Initialize(instance);

                technique.SetEnum(enm);

                // The cache is initialised from the same effect the instance was created from.
                cache.Initialize(effect);

                resvar = null;

                // Scans every global variable. When several carry the TEXTURE semantic the last
                // one wins. When none does, resvar stays null and the resource input is ignored.
                for (int i = 0; i < instance.Effect.Description.GlobalVariableCount; i++)
                {
                    EffectVariable var = instance.Effect.GetVariableByIndex(i);
                    if (var.AsShaderResource() != null && var.Description.Semantic == "TEXTURE")
                    {
                        resvar = var.AsShaderResource();
                    }
                }
            }
        }

        private DX11Effect effect;

        #region Persistence

        /// <summary>
        /// Persists the compiled bytecode, or an empty array when the current effect is not
        /// compiled.
        /// </summary>
        public byte[] PersistObject
        {
            get
            {
                if (effect.IsCompiled)
                    return (byte[])effect.ByteCode;
                else
                    return new byte[0];
            }
        }

        public void LoadObject(byte[] data)
        {
            // Loading skips the script manager: the bytecode becomes the effect directly and is
            // prepared as after a compile.
            effect = DX11Effect.LoadFromByteCode(data);
            PrepareShader();
        }

        #endregion

        protected override bool AllowControllers
        {
            get { return true; }
        }

        protected override void OnAfterRender(IRenderObject parent, SceneGraphSettings settings)
        {
            
        }

        /// <summary>
        /// Set each frame in OnRender from the selected technique. instancecount is only used while
        /// useinstancing is true.
        /// </summary>
        bool useinstancing = false;
        int instancecount = 1;

        protected override void OnRender(IRenderObject parent, SceneGraphSettings settings)
        {
            this.settings = settings;
            // Before any successful compile or load there is nothing to render.
            if (instance == null) return;

            RenderContext.ClearShaderStages();

            // The resource is updated here rather than in OnUpdate, and only when the effect has a
            // TEXTURE variable. A resource input that holds no resource clears the variable.
            if (resource != null && resvar != null)
            {
                resource.Update(this, settings);
                if (resource.Resource != null)
                {
                    resvar.SetResource(resource.Resource.ShaderView);
                }
                else
                {
                    resvar.SetResource(null);
                }
            }
            
            if (controller != null)
            {
                // A controller that provides geometry draws its own, so CurrentGeometry is cleared
                // and DrawGeometry will draw nothing.
                if (controller.ProvidesGeometry)
                {
                    this.CurrentGeometry = null;
                }
                else
                {
                    if (geometry == null)
                        return;

                    if (geometry.Geometry == null)
                        return;

                    // Fills layout by reference from pass 0's input signature, only while it is
                    // null.
                    if (layout == null)
                    {
                        geometry.Geometry.ValidateLayout(instance.GetPass(0).Description.Signature, ref layout);
                    }
                    geometry.Geometry.Bind(RenderContext, layout);

                    this.CurrentGeometry = geometry.Geometry;
                }
            }
            else
            {
                if (geometry == null)
                    return;

                if (geometry.Geometry == null)
                    return;

                if (layout == null)
                {
                    geometry.Geometry.ValidateLayout(instance.GetPass(0).Description.Signature, ref layout);
                }
                geometry.Geometry.Bind(RenderContext, layout);
                this.CurrentGeometry = geometry.Geometry;
            }

            // The technique must be selected before its annotation is read on the next line.
            instance.SelectTechnique(technique.Value);

            // An "instancecount" annotation on the technique turns instancing on with that count.
            // A technique without one draws a single instance.
            EffectScalarVariable usevar = instance.CurrentTechnique.GetAnnotationByName("instancecount").AsScalar();
            if (usevar != null && usevar.IsValid)
            {
                 useinstancing = true;
                 instancecount = usevar.GetInt();
            }
            else
            {
                useinstancing = false;
            }
            // Global semantics are written first, then the values of the user parameter inputs.
            settings.SetGlobalSemantics(instance, cache);
            shaderparams.Apply();
            
            // With a controller, drawing is left to it, and it can call DrawGeometry once per
            // world matrix. Otherwise there is one identity-world draw.
            if (controller != null)
            {
                controller.Render(this,settings);
            }
            else
            {
                DrawGeometry(Matrix.Identity);
            }
        }

        /// <summary>
        /// Only the geometry is updated here. The resource is updated during OnRender.
        /// </summary>
        protected override void OnUpdate(IRenderObject parent, SceneGraphSettings settings)
        {
            if (geometry != null)
            {
                geometry.Update(this, settings);
            }
        }

        public bool HasBoundingBox
        {
            get 
            {
                if (geometry == null)
                    return false;

                if (geometry.Geometry == null)
                    return false;

                return geometry.Geometry.HasBoundingBox;
            }
        }

        /// <summary>
        /// Reads the bounds without null checks, so it needs a connected, built geometry.
        /// HasBoundingBox is the guarded query.
        /// </summary>
        public BoundingBox BoundingBox
        {
            get 
            {
                return geometry.Geometry.BoundingBox;
            }
        }
    }
}
