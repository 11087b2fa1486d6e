/*
 * Hosts a user-edited HLSL effect that draws the connected geometry once per particle of a
 * connected particle system. Code comes from the script editor or, in client mode, from a stored
 * string. Setting the code, saving in the editor or applying the template runs CompileShader,
 * which swaps in a new effect instance, rebuilds the technique and parameter lists, and finds the
 * TEXTURE, POSITIONBUFFER and AGEBUFFER variables. OnUpdate updates the geometry and the particle
 * system. OnRender binds the texture, geometry and input layout, selects the technique, pushes
 * globals and parameters, then lets a controller render or calls DrawGeometry, which binds the
 * particle views and draws instanced.
 */
#pragma warning disable 0169, 0649
using EvveTo.Particles;
using System;

using SeldaVik.API;
using SeldaVik.API.DX11;
using SeldaVik.Core;
using SeldaVik.Runtime.Scripting;
using SeldaVik.Core.DX11;
using SeldaVik.DX11.Interfaces;
using SeldaVik.DX11.SceneGraph;
using SeldaVik.Patches.DX11.Rendering;

using FeralTic.DX11;
using FeralTic.DX11.Resources;

using SharpDX;
using SharpDX.Direct3D11;
using SharpDX.D3DCompiler;

using Buffer = SharpDX.Direct3D11.Buffer;

// A SceneGraph that encapsulates an arbitrary dx11 shader
// and provides it an interface to a geometry node

namespace SeldaVik.Nodes.SceneGraph
{
    [SceneGraphNode(Name = "ParticleForward", Category = "Scripts", SystemName = "flt.dx11.sg.fmat.customparticle")]
    public class ParticleRenderObjectNode : SceneGraphRenderObjectNode,IRenderableObject,IScriptNodeInstance
    {
        /// <summary>
        /// The constructor supplies this; Dispose also disposes it, together with the node.
        /// </summary>
        IScriptEditor editor;

        private EffectInstance instance;
        /// <summary>
        /// This starts with a placeholder enum; each successful compile replaces it with the
        /// techniques of the new effect.
        /// </summary>
        private IEnumParameter technique;

        /// <summary>
        /// The layout is built lazily in OnRender from the pass 0 signature. Geometry changes,
        /// recompiles and Dispose dispose it and set it to null so that it is rebuilt or released.
        /// </summary>
        private InputLayout layout;

        private RenderSemanticCache cache = new RenderSemanticCache();
        /// <summary>
        /// This exposes the effect's variables as node parameters. It is bound to the container in
        /// Initialized, refreshed after each successful compile and applied in OnRender.
        /// </summary>
        private ShaderParameterCache shaderparams = new ShaderParameterCache();

        // world connected geometry
        private IGeometryObject geometry;

        // world connected controller
        private IRenderableControllerObject controller;

        // world connected resource
        private IResourceObject resource;

        private IErrorPanel errorPanel;

        // settings
        SceneGraphSettings settings;

        EffectShaderResourceVariable resvar;

        // particle logic

        private GenericHandler<IParticleSystemObject> particles;

        /// <summary>
        /// These stay null when the compiled effect lacks the matching semantic, and DrawGeometry
        /// then skips binding them.
        /// </summary>
        EffectShaderResourceVariable pos;
        EffectShaderResourceVariable age;

        public event ScriptCompiledDelegate ScriptCompiled;

        /// <summary>
        /// This is true only after SetAsClient(false), and it decides whether Code reads and writes
        /// the editor or clientcode.
        /// </summary>
        private bool haseditor = false;

        private string clientcode;

        public event EventHandler OnCodeChanged;

        public IDxGeometry CurrentGeometry { get; set; }

        public bool LastCompileResult { get; private set; }

        private bool useinstancing = false;

        private int instancecount = 1;

        /// <summary>
        /// The editor and error panel are injected; the error panel is used from Initialized
        /// onward, so it must be non-null.
        /// </summary>
        public ParticleRenderObjectNode(IScriptEditor editor,IErrorPanel errorPanel)
        {
            this.errorPanel = errorPanel;
            this.editor = editor;
        }

        public void ShowWindow()
        {
            editor.ShowEditor();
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
            // This placeholder enum stands in until CompileShader fills in the real technique
            // names.
            technique.SetEnum(new DynamicEnum("tech"));

            // The node stays registered for compile errors until Dispose unregisters it.
            errorPanel.RegisterScript(this);

            shaderparams.SetContainer(Container);

            // Without a connected particle system, Interface is null, so DrawGeometry draws
            // nothing and OnUpdate skips the update.
            particles = new GenericHandler<IParticleSystemObject>(Container, null);
        }

        public void DrawGeometry(Matrix world)
        {
            // Both are required: OnRender sets the geometry, and the handler supplies the particle
            // system.
            if (CurrentGeometry == null) return;
            if (particles.Interface == null) return;

            // prepare per-object settings
            settings.World = world;
            this.cache.ApplyWorld(instance, settings);

            instance.ApplyPass(settings.RenderContext, 0);

            // The particle position view is bound only when the effect declares a POSITIONBUFFER
            // variable; age is handled the same way.
            if(pos!=null)
                pos.SetResource((ShaderResourceView)particles.Interface.Particles.ReaderContext.GetShaderView(ParticleAttribute.Position));

            if(age!=null)
                age.SetResource((ShaderResourceView)particles.Interface.Particles.ReaderContext.GetShaderView(ParticleAttribute.Age));

            // Instancing is switched on before the check, so every draw from this method takes the
            // instanced path, whatever OnRender read from the technique annotation.
            useinstancing = true;

            if (useinstancing)
            {
                // The instanced drawer is assigned to this copy rather than to the connected
                // geometry itself.
                var copy = CurrentGeometry.ShallowCopy();

                // Geometry that is neither vertex nor indexed draws nothing in this branch.
                if (copy is DX11VertexGeometry)
                {
                    var vertexcopy = (DX11VertexGeometry)copy;

                    var instancedrawer = new DX11InstancedVertexDrawer();
                    // For example, 5000 live particles give 5000 instances of the geometry in one
                    // draw call.
                    instancedrawer.InstanceCount = particles.Interface.Particles.ReaderContext.ParticleCount;

                    vertexcopy.AssignDrawer(instancedrawer);
                    vertexcopy.Draw(settings.RenderContext);
                }
                else if (copy is DX11IndexedGeometry)
                {
                    var indexcopy = (DX11IndexedGeometry)copy;

                    var instancedrawer = new DX11InstancedIndexedDrawer();
                    instancedrawer.InstanceCount = particles.Interface.Particles.ReaderContext.ParticleCount;

                    indexcopy.AssignDrawer(instancedrawer);
                    indexcopy.Draw(settings.RenderContext);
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

                // A new geometry may use a different vertex format, so the old layout is dropped
                // for OnRender to rebuild.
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
                // With no geometry, OnRender returns before drawing, and HasBoundingBox reports
                // false.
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

        public override void Dispose()
        {
            // The node unregisters from the error panel first, then releases the editor, layout
            // and effect instance it owns.
            errorPanel.UnRegisterScript(this);

            if (editor != null)
            {
                editor.Dispose();
            }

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

        public void SetAsClient(bool client)
        {
            // Client mode has no editor. Otherwise the editor gets HLSL highlighting, and each
            // save triggers a compile.
            this.haseditor = !client;
            if (this.haseditor)
            {
                editor.SetHighlighter("HLSL");
                editor.OnSave += new EventHandler(editor_OnSave);
            }
        }

        private void editor_OnSave(object sender, EventArgs e)
        {
            CompileShader();
        }

        public void SetTemplateCode()
        {
            if (haseditor)
            {
                // The template is loaded into the editor and compiled at once; in client mode
                // nothing happens.
                editor.SetTemplate("template.fx");
                CompileShader();
            }
        }

        public IScriptEditor Editor
        {
            get
            {
                return this.editor;
            }
        }

        public void ResetControl()
        {
            // The current text is kept across SetAsClient(false) and written straight back to the
            // editor, which bypasses the Code setter and so does not compile.
            var c = this.editor.Code;
            SetAsClient(false);
            this.editor.Code = c;
        }

        public string Code
        {
            get
            {
                if (this.haseditor)
                {
                    return this.editor.Code;
                }
                else
                {
                    return this.clientcode;
                }
            }
            set
            {
                if (this.haseditor)
                {
                    editor.SetCode(value);
                }
                else
                {
                    this.clientcode = value;
                }
                // Every assignment recompiles, even when the text has not changed.
                CompileShader();
            }
        }

        public string Extension
        {
            get { return ".fx"; }
        }

        private void CompileShader()
        {
            // On failure the previous instance, layout and variables stay in place, so the last
            // working effect keeps rendering. LastCompileResult becomes false, and errors are
            // still reported.
            DX11Effect b = DX11Effect.CompileFromString(Code);

            if (b.IsCompiled)
            {
                // The old instance and layout are disposed only after a successful compile,
                // because the layout was built from the old pass signature.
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


                instance = new EffectInstance(RenderContext.Device, b);

                // Node parameters are rebuilt from the new instance before the technique enum is
                // replaced with its techniques.
                shaderparams.UpdateParameters(instance, true,technique);

                ShaderTechniqueEnum e = new ShaderTechniqueEnum();
                e.Initialize(instance);
                this.technique.SetEnum(e);

                cache.Initialize(b);

                // These are reset so that variables of the disposed effect do not linger; an
                // effect without these semantics leaves them null.
                resvar = null;
                pos = null;
                age = null;

                // Semantics must match exactly, and if two variables share one, the one with the
                // higher index wins.
                for (int i = 0; i < instance.Effect.Description.GlobalVariableCount; i++)
                {
                    var vard = instance.Effect.GetVariableByIndex(i);

                    if ((vard.AsShaderResource() != null) && (vard.Description.Semantic == "TEXTURE"))
                    {
                        resvar = vard.AsShaderResource();
                    }

                    if ((vard.AsShaderResource() != null) && (vard.Description.Semantic == "POSITIONBUFFER"))
                    {
                        pos = vard.AsShaderResource();
                    }

                    if ((vard.AsShaderResource() != null) && (vard.Description.Semantic == "AGEBUFFER"))
                    {
                        age = vard.AsShaderResource();
                    }
                }

                // Listeners hear about a code change only after a successful compile.
                if (OnCodeChanged != null)
                {
                    OnCodeChanged(this, new EventArgs());
                }
            }

            LastCompileResult = b.IsCompiled;

            // The compiler output is parsed with the node title after every compile, successful or
            // not, and goes to the editor and to ScriptCompiled subscribers.
            var eresult = ShaderCompilerErrorParser.ParseCompilerResult(b.ErrorMessage, Container.Title.Value);

            if (this.editor != null)
            {
                editor.ApplyCompileResults(eresult);
            }

            if (ScriptCompiled != null)
            {
                ScriptCompiled(this, eresult);
            }
        }

        protected override bool AllowControllers { get { return true; } }

        protected override void OnAfterRender(IRenderObject parent, SceneGraphSettings settings)
        {
        }

        protected override void OnRender(IRenderObject parent, SceneGraphSettings settings)
        {
            // store settings
            this.settings = settings;

            // The settings are stored even when there is no effect yet, but nothing is bound or
            // drawn until a compile succeeds.
            if (instance == null) return;

            this.RenderContext.ClearShaderStages();

            if (resource != null)
            {
                if (resvar != null)
                {
                    // The resource is updated and bound only when the effect declares a TEXTURE
                    // variable; a resource with no texture unbinds it.
                    resource.Update(this, settings);

                    if (resource.Resource != null)
                    {
                        resvar.SetResource((ShaderResourceView)resource.Resource.ShaderView);
                    }
                    else
                    {
                        resvar.SetResource(null);
                    }
                }
            }

            if (controller != null)
            {
                // A controller that supplies its own geometry leaves CurrentGeometry null, so
                // DrawGeometry returns at once unless the controller sets it.
                if (controller.ProvidesGeometry)
                {
                    // no valid geometry
                    CurrentGeometry = null;

                    // direct call, so the controller can manipulate the world
                }
                else
                {
                    // Missing geometry ends the whole render for this frame: no technique
                    // selection and no draw.
                    if (geometry == null) return;
                    if (geometry.Geometry == null) return;

                    // destroyed?
                    if (layout == null)
                    {
                        // The layout is matched against the input signature of pass 0 and kept
                        // through ref, so it is created once and reused until it is cleared.
                        geometry.Geometry.ValidateLayout(instance.GetPass(0).Description.Signature, ref layout);
                    }
                    geometry.Geometry.Bind(this.RenderContext, layout);
                    CurrentGeometry = geometry.Geometry;

                }
            }
            else
            {
                // just the geometry
                if (geometry == null) return;
                if (geometry.Geometry == null) return;

                // destroyed?
                if (layout == null)
                {
                    geometry.Geometry.ValidateLayout(instance.GetPass(0).Description.Signature, ref layout);
                }

                geometry.Geometry.Bind(this.RenderContext, layout);
                CurrentGeometry = geometry.Geometry;
            }

            // The technique is chosen each frame from the enum parameter, so a user change applies
            // on the next render.
            instance.SelectTechnique(this.technique.Value);

            // The instancecount annotation of the selected technique sets useinstancing;
            // DrawGeometry then forces it on again before drawing.
            var instancecountvar = instance.CurrentTechnique.GetAnnotationByName("instancecount").AsScalar();

            if (instancecountvar != null)
            {
                useinstancing = true;
                instancecount = instancecountvar.GetInt();
            }
            else
            {
                useinstancing = false;
            }

            // transfer
            settings.SetGlobalSemantics(instance, cache);

            // User parameters are pushed after the global semantics, just before the draw.
            shaderparams.Apply();

            // A controller may call DrawGeometry several times with its own world matrices;
            // without one, the node draws once with the identity matrix.
            if (controller != null)
            {
                controller.Render(this, settings);

            }
            else
            {
                this.DrawGeometry(Matrix.Identity);
            }

        }

        protected override void OnUpdate(IRenderObject parent, SceneGraphSettings settings)
        {
            // run the object
            if (geometry != null)
                geometry.Update(this, settings);

            if (particles.HasInterface)
            {
                // The particle system is updated with the parent, while the geometry above
                // receives this node.
                particles.Interface.Update(parent, settings);
            }
        }

        public bool HasBoundingBox
        {
            get 
            {
                // Bounds are reported only when a geometry is connected, has loaded, and itself
                // has bounds.
                if (geometry == null) return false;
                if (geometry.Geometry == null) return false;

                return (geometry.Geometry.HasBoundingBox);
            }
        }

        public BoundingBox BoundingBox
        {
            // There is no null guard here, so callers must check HasBoundingBox first.
            get { return geometry.Geometry.BoundingBox; }
        }
    }
}
