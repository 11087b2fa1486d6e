/*
 * Four forward-material scene-graph nodes that draw connected geometry with their own effects:
 * spline tubes with normals, stencil-increment draws, and two tube renderers for plain geometry.
 * Each node keeps its inputs in fields that connect and disconnect events from the container sink
 * update. OnUpdate forwards updates to the geometry source, and OnRender binds geometry, shader
 * parameters and global semantics. Drawing then goes either to each connected controller or
 * straight to DrawGeometry with an identity world matrix. DrawGeometry reads the settings saved in
 * OnRender, so it is only usable during a render pass.
 */
using FeralTic.DX11;
using FeralTic.DX11.Resources;
using SeldaVik.API;
using SeldaVik.API.DX11;
using SeldaVik.Core;
using SeldaVik.DX11;
using SeldaVik.DX11.Interfaces;
using SeldaVik.DX11.SceneGraph;
using SharpDX;
using SharpDX.D3DCompiler;
using SharpDX.Direct3D;
using SharpDX.Direct3D11;
using System;
using System.Collections.Generic;

namespace SeldaVik.DX11.SceneGraph.Nodes
{
    /// <summary>
    /// Spline tube drawer whose effect is built at runtime from the host shader plus a connected
    /// sub-shader. It stays unable to draw until that sub-shader is connected and compiles.
    /// </summary>
    [SceneGraphNode(Name="SplineNormalsSub",Category="Materials",SubCategory="Forward", SystemName= "flt.dx11.sg.fmat.splinenormalssub")]
    public class SplineNormalsSubDrawerNode : SceneGraphRenderObjectNode, IRenderableObject
    {

        /// <summary>
        /// Single spline source; OnRender returns early while it is null.
        /// </summary>
        ISplineGeometryObject splines;
        ISubShaderScriptObject subshader;
        /// <summary>
        /// Replaced as a whole list from FindSources on every controller connect or disconnect,
        /// rather than added to or removed from one item at a time.
        /// </summary>
        List<IRenderableControllerObject> controllers = new List<IRenderableControllerObject>();

        SceneGraphSettings settings;

        /// <summary>
        /// Enum parameter whose selected index CompileShader turns into the TUBE_RES macro value,
        /// so the shader must be recompiled when it changes.
        /// </summary>
        IEnumParameter res;
        enum eResMode
        {
            Three = 3,
            Four=4,
            Six = 6
        }
        /// <summary>
        /// Per-frame shader inputs; Tess Factor is limited to 0..1 and scaled by 64 in OnRender.
        /// </summary>
        INodeParameter<float> tessfactor;
        INodeParameter<float> radius;
        INodeParameter<bool> flatnorm;
        INodeParameter<float> smoothnorm;
        /// <summary>
        /// Semantic cache tied to one effect; CompileShader replaces it whenever a new effect is
        /// compiled so it never points at a disposed one.
        /// </summary>
        RenderSemanticCache cache = new RenderSemanticCache();

        /// <summary>
        /// Registers inputs and parameters and seeds the cache from the stock SplineNormals effect.
        /// ShaderInstance is not created here, only in CompileShader.
        /// </summary>
        protected override void Initialized()
        {
            Container.AddHandler<ISplineGeometryObject>(false);
            Container.AddHandler<ISubShaderScriptObject>(false);
            Container.AddHandler<IRenderableControllerObject>(true);
            Container.Sink.SubObjectConnected += new SubObjectConnectionDelegate(Sink_SubObjectConnected);
            Container.Sink.SubObjectDisconnected += new SubObjectConnectionDelegate(Sink_SubObjectDisconnected);
            // Used only to initialise the cache until a sub-shader compile replaces it.
            DX11Effect compiled = ShaderManager.Instance.GetShader("forward.splines.SplineNormals");
            res = Container.CreateEnumParameter("Res");
            res.SetEnum(new StaticEnum<eResMode>());
            res.ValueChanged += new EventHandler(res_ValueChanged);
            tessfactor = Container.CreateParameter<float>("Tess Factor", 0.1f).SetLimit(0f, 1f);
            radius = Container.CreateParameter<float>("Radius", 0.05f);
            flatnorm = Container.CreateParameter<bool>("Flat Normals", false);
            // Flat Normals is baked into the FLAT_NORM macro, so toggling it needs the same
            // recompile as a change of Res.
            flatnorm.ValueChanged += new EventHandler(res_ValueChanged);
            smoothnorm = Container.CreateParameter<float>("Smooth Norm", 0f);
            // The cache is initialised last, after the parameters exist, and only for the stock
            // effect.
            cache.Initialize(compiled);
        }

        /// <summary>
        /// One object may implement several of these interfaces, so each check runs independently
        /// instead of as an else-if chain.
        /// </summary>
        void Sink_SubObjectConnected(object instance)
        {
            if (instance is ISplineGeometryObject)
            {
                splines = instance as ISplineGeometryObject;
            }
            if (instance is ISubShaderScriptObject)
            {
                subshader = instance as ISubShaderScriptObject;
                subshader.Changed += new EventHandler(subshader_Changed);
                subshader.SetTemplate("splineradius.fxh");
                CompileShader();
            }
            // FindSources returns every connected controller, so this also covers the case of
            // several controllers connected at once.
            if(instance is IRenderableControllerObject){
                controllers = Container.Sink.FindSources<IRenderableControllerObject>();
            }
        }

        /// <summary>
        /// Clearing a field here makes OnRender return early on its next call instead of using a
        /// stale input.
        /// </summary>
        void Sink_SubObjectDisconnected(object instance)
        {
            if (instance is ISplineGeometryObject)
            {
                splines = null;
            }
            if (instance is ISubShaderScriptObject)
            {
                if (subshader != null)
                {
                    // A newly created delegate still removes the earlier subscription because
                    // delegate equality compares target and method; without this step, a detached
                    // sub-shader would keep triggering recompiles.
                    subshader.Changed -= new EventHandler(subshader_Changed);
                }
                subshader = null;
            }
            if (instance is IRenderableControllerObject)
            {
                controllers = Container.Sink.FindSources<IRenderableControllerObject>();
            }
        }

        void res_ValueChanged(object sender, EventArgs e)
        {
            CompileShader();
        }

        void subshader_Changed(object sender, EventArgs e)
        {
            CompileShader();
        }
        /// <summary>
        /// Compiles the host SplineNormals code with the sub-shader handler and macros, and swaps
        /// in the result only on success. A failed compile leaves the previous ShaderInstance and
        /// cache untouched, and with no sub-shader nothing happens.
        /// </summary>
        private void CompileShader()
        {
            if (subshader != null)
            {
                // Maps the selected enum index rather than the enum values: index 0 gives 3, index
                // 1 gives 4, any other index gives 6. For example, choosing the second entry
                // passes TUBE_RES=4.
                int res;
                if (this.res.Value == 0)
                {
                    res = 3;
                }
                else if (this.res.Value == 1)
                {
                    res = 4;
                }
                else
                {
                    res = 6;
                }
                // The host path is set on the handler before compiling, presumably so the handler
                // resolves includes relative to the host shader.
                string code = ShaderManager.Instance.GetShaderHostCode("forward.splines.SplineNormals");
                subshader.Handler.hostpath = ShaderManager.Instance.ResolveHostPath("forward.splines.SplineNormals");
                // Both macros are fixed at compile time; e.g. Res index 2 with Flat Normals on
                // gives TUBE_RES=6 and FLAT_NORM=1.
                ShaderMacro[] macros = new ShaderMacro[] {
                    new ShaderMacro("TUBE_RES",res.ToString()),
                    new ShaderMacro("FLAT_NORM",flatnorm.Value?"1":"0"),
                };
                DX11Effect e = DX11Effect.CompileFromString(code, subshader.Handler, macros);

                // The old instance is disposed before the new one is created, so only one
                // EffectInstance is held at a time.
                if (e.IsCompiled)
                {
                    if (ShaderInstance != null)
                    {
                        ShaderInstance.Dispose();
                        ShaderInstance = null;
                    }
                    ShaderInstance = new EffectInstance(RenderContext.Device, e);
                    subshader.Bind(ShaderInstance, "", false);
                    // A fresh cache is needed because the old one was initialised against the
                    // previous effect.
                    cache = new RenderSemanticCache();
                    cache.Initialize(e);
                }
            }
        }


        protected override void OnAfterRender(IRenderObject parent, SceneGraphSettings settings)
        {

            
        }

        /// <summary>
        /// Nothing is drawn without splines, a compiled ShaderInstance and a sub-shader. The order
        /// matters: technique, clear stages, geometry bind, global semantics, per-node parameters,
        /// then sub-shader values, and only then the draw.
        /// </summary>
        protected override void OnRender(IRenderObject parent, SceneGraphSettings settings)
        {
            if (splines == null)
            {
                return;
            }

            // ShaderInstance stays null until the first successful CompileShader, which needs a
            // connected sub-shader.
            if (ShaderInstance == null || subshader == null)
            {
                return;
            }
           // Saved for DrawGeometry, which controllers may call during this render.
           this.settings = settings;
            ShaderInstance.SelectTechnique("Render");
            RenderContext.ClearShaderStages();
            // Bound with a null input layout.
            splines.Splines.Geometry.Bind(RenderContext, null);
            settings.SetGlobalSemantics(ShaderInstance,cache);
            // Tess Factor 0..1 becomes 0..64; the default 0.1 yields 6.4.
            ShaderInstance.SetBySemantic("TESSELATIONFACTOR", tessfactor.Value*64.0f);
            ShaderInstance.SetBySemantic("CONTROLPOINTSBUFFER", splines.Splines.PositionBuffer.ShaderView);
            ShaderInstance.SetBySemantic("VERTEXPERSPLINE", splines.Splines.VertexCountPerSpline);
            ShaderInstance.SetBySemantic("CONTROLPOINTSPERSPLINE", splines.Splines.ControlPointPerSpline);
            ShaderInstance.SetBySemantic("USERADIUS", splines.Splines.UseRadius);
            ShaderInstance.SetBySemantic("RADIUS", radius.Value);
            ShaderInstance.SetBySemantic("NORMALSMOOTH", smoothnorm.Value);
            // The radius buffer is only bound when the spline data carries per-spline radii.
            if (splines.Splines.UseRadius)
            {
                ShaderInstance.SetBySemantic("SPLINERADIUSBUFFER", splines.Splines.RadiusBuffer.ShaderView);
            }
            // Applied after the node's own semantics.
            subshader.Apply(ShaderInstance);
            // With controllers, drawing is left to them; with none, the geometry is drawn once at
            // identity.
            if (controllers.Count > 0)
            {
                foreach (IRenderableControllerObject o in controllers)
                {
                    o.Render(this, settings);
                }
            }
            else
            {
                DrawGeometry(Matrix.Identity);
            }

        }

        /// <summary>
        /// Lets the spline source refresh its buffers before rendering reads them.
        /// </summary>
        protected override void OnUpdate(IRenderObject parent, SceneGraphSettings settings)
        {
            if (splines != null)
            {
                splines.Update(this, settings);
            }
        }
        protected override bool AllowControllers
        {
            get { return false; }
        }
        
        
        /// <summary>
        /// Precondition: called during OnRender, after settings and ShaderInstance are set and
        /// splines is connected. Writes the world matrix into the shared settings, reapplies
        /// world-dependent semantics, applies pass 0 and draws.
        /// </summary>
        public void DrawGeometry(Matrix world)
        {
            settings.World = world;
            cache.ApplyWorld(ShaderInstance, settings);
            ShaderInstance.ApplyPass(RenderContext, 0);
            splines.Splines.Geometry.Draw(RenderContext);
        }

        /// <summary>
        /// Null until a sub-shader compile succeeds; replaced and the old one disposed on each
        /// later successful compile.
        /// </summary>
        public EffectInstance ShaderInstance { get; private set; }

        public bool HasBoundingBox
        {
            get { return false; }
        }

        public BoundingBox BoundingBox
        {
            // An empty default box.
            get { return new BoundingBox(); }
        }

        public IDxGeometry CurrentGeometry { get; set; }

    }

    /// <summary>
    /// Draws geometry with the stock Stencil effect while a stencil-increment depth-stencil state
    /// is pushed. It accepts one controller and does not bind geometry itself.
    /// </summary>
    [SceneGraphNode(Name="Stencil",Category="Materials",SubCategory="Forward", SystemName= "flt.dx11.sg.fmat.stencil")]
    public class StencilDrawerNode : SceneGraphRenderObjectNode, IRenderableObject
    {

        IRenderableControllerObject controller;
        EffectInstance instance;

        SceneGraphSettings settings;

        RenderSemanticCache cache = new RenderSemanticCache();

        /// <summary>
        /// Built once in Initialized and pushed around every render.
        /// </summary>
        RenderState state;

        public IDxGeometry CurrentGeometry { get; set; }

        /// <summary>
        /// The effect instance is created immediately, unlike the spline node, so ShaderInstance is
        /// never null after initialisation.
        /// </summary>
        protected override void Initialized()
        {
            Container.AddHandler<IGeometryObject>(false);
            Container.AddHandler<IRenderableControllerObject>(false);
            Container.AddHandler<IResourceObject>(false);
            Container.Sink.SubObjectConnected += new SubObjectConnectionDelegate(Sink_SubObjectConnected);
            Container.Sink.SubObjectDisconnected += new SubObjectConnectionDelegate(Sink_SubObjectDisconnected);
            DX11Effect compiled = ShaderManager.Instance.GetShader("forward.Stencil");
            cache.Initialize(compiled);
            instance = new EffectInstance(RenderContext.Device, compiled);

            state = new RenderState();
            // Only the depth-stencil part of the state is set.
            state.DepthStencil = RenderDevice.DepthStencilStates.StencilIncrement;

        }

        void Sink_SubObjectConnected(object instance)
        {
            if (instance is IRenderableControllerObject)
            {
                controller = instance as IRenderableControllerObject;
            }
        }

        void Sink_SubObjectDisconnected(object instance)
        {
            if (instance is IRenderableControllerObject)
            {
                controller = null;
            }
        }



        protected override void OnAfterRender(IRenderObject parent, SceneGraphSettings settings)
        {

            
        }

        /// <summary>
        /// Pushes the stencil state around the draw so it is popped again before the next node
        /// renders; without the pop, the state would leak into later nodes.
        /// </summary>
        protected override void OnRender(IRenderObject parent, SceneGraphSettings settings)
        {

           this.settings = settings;
            RenderContext.ClearShaderStages();
            // Cleared every frame, so DrawGeometry only draws if something assigns CurrentGeometry
            // between here and the draw call.
            CurrentGeometry = null;
            settings.SetGlobalSemantics(instance, cache);
            // Everything drawn until the matching Pop uses the stencil-increment depth-stencil
            // state.
            RenderContext.RenderStateStack.Push(state);

                if (controller != null)
                {
                    controller.Render(this, settings);
                }
                else
                {
                    DrawGeometry(Matrix.Identity);
                }
            
            RenderContext.RenderStateStack.Pop();
        }

        protected override void OnUpdate(IRenderObject parent, SceneGraphSettings settings)
        {

        }
        protected override bool AllowControllers
        {
            get { return true; }
        }
        
        
        /// <summary>
        /// Draws only when CurrentGeometry is set; the world matrix is written into the settings
        /// saved by OnRender.
        /// </summary>
        public void DrawGeometry(Matrix world)
        {
            if (CurrentGeometry != null)
            {
                settings.World = world;
                cache.ApplyWorld(instance, settings);
                instance.ApplyPass(RenderContext, 0);
                CurrentGeometry.Draw(RenderContext);
            }
        }



        public EffectInstance ShaderInstance
        {
            get { return instance; }
        }

        public bool HasBoundingBox
        {
            get { return false; }
        }

        public BoundingBox BoundingBox
        {
            get { return new BoundingBox(); }
        }

    }

    /// <summary>
    /// Renders connected geometry with the stock TubeLine effect, exposing edge length limits and
    /// radius as parameters.
    /// </summary>
    [SceneGraphNode(Name="TubeLine",Category="Materials",SubCategory="Forward", SystemName= "flt.dx11.sg.fmat.tubeline")]
    public class TubeLineDrawerNode : SceneGraphRenderObjectNode, IRenderableObject
    {

        IGeometryObject geometry;
        EffectInstance instance;
        InputLayout layout;
        /// <summary>
        /// Rebuilt from FindSources on each controller change; an empty list means one identity
        /// draw.
        /// </summary>
        List<IRenderableControllerObject> controllers = new List<IRenderableControllerObject>();
        INodeParameter<float> minedge;
        INodeParameter<float> maxedge;
        INodeParameter<float> radius;
        RenderSemanticCache cache = new RenderSemanticCache();

        SceneGraphSettings settings;

        public IDxGeometry CurrentGeometry { get; set; }

        /// <summary>
        /// The effect instance and cache come from the same stock effect, so the cache matches the
        /// instance for this node's lifetime.
        /// </summary>
        protected override void Initialized()
        {
            Container.AddHandler<IGeometryObject>(false);
            Container.AddHandler<IRenderableControllerObject>(true);
            Container.Sink.SubObjectConnected += new SubObjectConnectionDelegate(Sink_SubObjectConnected);
            Container.Sink.SubObjectDisconnected += new SubObjectConnectionDelegate(Sink_SubObjectDisconnected);
            DX11Effect compiled = ShaderManager.Instance.GetShader("forward.TubeLine");
            cache.Initialize(compiled);
            instance = new EffectInstance(RenderContext.Device, compiled);

            minedge = Container.CreateParameter<float>("Min Edge", 0.0f);
            maxedge = Container.CreateParameter<float>("Max Edge", 1.0f);
            radius = Container.CreateParameter<float>("Radius", 0.05f);
        }

        /// <summary>
        /// A new geometry source gets its input layout disposed and nulled, so OnRender rebuilds it
        /// against the new vertex format.
        /// </summary>
        void Sink_SubObjectConnected(object instance)
        {
            if (instance is IGeometryObject)
            {
                geometry = instance as IGeometryObject;
                // Disposing before nulling frees the old layout instead of leaving it for the
                // collector.
                if (layout != null)
                {
                    layout.Dispose();
                    layout = null;
                }
            }
            if (instance is IRenderableControllerObject)
            {
                controllers = Container.Sink.FindSources<IRenderableControllerObject>();
            }
        }

        void Sink_SubObjectDisconnected(object instance)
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
                controllers = Container.Sink.FindSources<IRenderableControllerObject>();
            }
        }

        protected override void OnAfterRender(IRenderObject parent, SceneGraphSettings settings)
        {
            
        }

        /// <summary>
        /// Skips drawing when the node is disabled or has no geometry. The layout is built lazily
        /// from pass 0's input signature and reused until the geometry changes.
        /// </summary>
        protected override void OnRender(IRenderObject parent, SceneGraphSettings settings)
        {
            this.settings = settings;
            if (enabled.Value)
            {

                if (geometry == null)
                {
                    return;
                }

                if (geometry.Geometry == null)
                {
                    return;
                }
                RenderContext.ClearShaderStages();

                // ValidateLayout fills the layout through the ref argument; it runs only after a
                // geometry change or on the first render.
                if (layout == null)
                {
                    geometry.Geometry.ValidateLayout(instance.GetPass(0).Description.Signature, ref layout);
                }
                geometry.Geometry.Bind(RenderContext, layout);
                // Per-node values are set before SetGlobalSemantics, which then applies the shared
                // scene values through the cache.
                instance.SetBySemantic("MINEDGELENGTH", minedge.Value);
                instance.SetBySemantic("MAXEDGELENGTH", maxedge.Value);
                instance.SetBySemantic("RADIUS", radius.Value);

                settings.SetGlobalSemantics(instance, cache);

                // Controllers draw through this node; without any, the geometry is drawn once at
                // identity.
                if (controllers.Count > 0)
                {
                    foreach (IRenderableControllerObject o in controllers)
                    {
                        o.Render(this, settings);
                    }
                }
                else
                {
                    DrawGeometry(Matrix.Identity);
                }
            }
        }

        protected override void OnUpdate(IRenderObject parent, SceneGraphSettings settings)
        {
            if (geometry != null)
            {
                geometry.Update(this, settings);
            }
        }
        protected override bool AllowControllers
        {
            get { return false; }
        }
        
        
        /// <summary>
        /// Precondition: called during OnRender with geometry and geometry.Geometry non-null, as
        /// OnRender checks before drawing.
        /// </summary>
        public void DrawGeometry(Matrix world)
        {
            settings.World = world;
            cache.ApplyWorld(instance, settings);
            instance.ApplyPass(RenderContext, 0);
                geometry.Geometry.Draw(RenderContext);
        }

        public EffectInstance ShaderInstance
        {
            get { return instance; }
        }

        /// <summary>
        /// False while either the source or its geometry is missing; otherwise it defers to the
        /// geometry.
        /// </summary>
        public bool HasBoundingBox
        {
            get 
            {
                if (geometry == null)
                {
                    return false;
                }
                else if (geometry.Geometry == null)
                {
                    return false;
                }
                return geometry.Geometry.HasBoundingBox;
            }
        }

        /// <summary>
        /// Dereferences the geometry without checks, so callers should read it only when
        /// HasBoundingBox is true.
        /// </summary>
        public BoundingBox BoundingBox
        {
            get {
                return geometry.Geometry.BoundingBox;
            }
        }
    }

    /// <summary>
    /// Same flow as the TubeLine node but with the Forward Tube effect, plus a technique chosen
    /// from the effect's own techniques.
    /// </summary>
    [SceneGraphNode(Name="Tube",Category="Materials",SubCategory="Forward", SystemName= "flt.dx11.sg.fmat.tube")]
    public class TubeDrawerNode : SceneGraphRenderObjectNode, IRenderableObject
    {

        IGeometryObject geometry;
        EffectInstance instance;
        InputLayout layout;
        List<IRenderableControllerObject> controllers = new List<IRenderableControllerObject>();
        IEnumParameter tech;
        INodeParameter<float> minedge;
        INodeParameter<float> maxedge;
        INodeParameter<float> radius;
        RenderSemanticCache cache = new RenderSemanticCache();

        SceneGraphSettings settings;

        public IDxGeometry CurrentGeometry { get; set; }

        protected override void Initialized()
        {
            Container.AddHandler<IGeometryObject>(false);
            Container.AddHandler<IRenderableControllerObject>(true);
            Container.Sink.SubObjectConnected += new SubObjectConnectionDelegate(Sink_SubObjectConnected);
            Container.Sink.SubObjectDisconnected += new SubObjectConnectionDelegate(Sink_SubObjectDisconnected);
            DX11Effect compiled = ShaderManager.Instance.GetShader("forward.Tube");
            cache.Initialize(compiled);
            instance = new EffectInstance(RenderContext.Device, compiled);
            // The enum is filled from the effect instance's techniques, so its entries follow
            // whatever the Tube shader defines.
            tech = Container.CreateEnumParameter("Technique");
            var e = new Patches.DX11.Rendering.ShaderTechniqueEnum();
            e.Initialize(instance);
            tech.SetEnum(e);
            minedge = Container.CreateParameter<float>("Min Edge", 0.0f);
            maxedge = Container.CreateParameter<float>("Max Edge", 1.0f);
            radius = Container.CreateParameter<float>("Radius", 0.05f);
        }

        void Sink_SubObjectConnected(object instance)
        {
            if (instance is IGeometryObject)
            {
                geometry = instance as IGeometryObject;
                if (layout != null)
                {
                    layout.Dispose();
                    layout = null;
                }
            }
            if (instance is IRenderableControllerObject)
            {
                controllers = Container.Sink.FindSources<IRenderableControllerObject>();
            }
        }

        void Sink_SubObjectDisconnected(object instance)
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
                controllers = Container.Sink.FindSources<IRenderableControllerObject>();
            }
        }

        protected override void OnAfterRender(IRenderObject parent, SceneGraphSettings settings)
        {
            
        }

        /// <summary>
        /// Selects the chosen technique before reading pass 0's signature, so a newly built layout
        /// matches that technique's input.
        /// </summary>
        protected override void OnRender(IRenderObject parent, SceneGraphSettings settings)
        {
            this.settings = settings;
            if (enabled.Value)
            {

                if (geometry == null)
                {
                    return;
                }

                if (geometry.Geometry == null)
                {
                    return;
                }
                RenderContext.ClearShaderStages();
                // Selected every frame, so a technique change takes effect on the next render
                // without a recompile.
                instance.SelectTechnique(tech.Value);
                if (layout == null)
                {
                    geometry.Geometry.ValidateLayout(instance.GetPass(0).Description.Signature, ref layout);
                }
                geometry.Geometry.Bind(RenderContext, layout);
                instance.SetBySemantic("MINEDGELENGTH", minedge.Value);
                instance.SetBySemantic("MAXEDGELENGTH", maxedge.Value);
                instance.SetBySemantic("RADIUS", radius.Value);

                settings.SetGlobalSemantics(instance, cache);

                if (controllers.Count > 0)
                {
                    foreach (IRenderableControllerObject o in controllers)
                    {
                        o.Render(this, settings);
                    }
                }
                else
                {
                    DrawGeometry(Matrix.Identity);
                }
            }
        }

        protected override void OnUpdate(IRenderObject parent, SceneGraphSettings settings)
        {
            if (geometry != null)
            {
                geometry.Update(this, settings);
            }
        }
        protected override bool AllowControllers
        {
            get { return false; }
        }
        
        
        public void DrawGeometry(Matrix world)
        {
            settings.World = world;
            cache.ApplyWorld(instance, settings);
            instance.ApplyPass(RenderContext, 0);
                geometry.Geometry.Draw(RenderContext);
        }

        public EffectInstance ShaderInstance
        {
            get { return instance; }
        }

        public bool HasBoundingBox
        {
            get 
            {
                if (geometry == null)
                {
                    return false;
                }
                else if (geometry.Geometry == null)
                {
                    return false;
                }
                return geometry.Geometry.HasBoundingBox;
            }
        }

        /// <summary>
        /// Like TubeLine, valid only when HasBoundingBox is true, since both geometry and its
        /// Geometry are dereferenced directly.
        /// </summary>
        public BoundingBox BoundingBox
        {
            get {
                return geometry.Geometry.BoundingBox;
            }
        }
    }
}
