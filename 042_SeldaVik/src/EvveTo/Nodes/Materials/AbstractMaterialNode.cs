/*
 * Base class for scene-graph material nodes that binds an effect, geometry and an optional
 * controller, and issues the draw for each render pass. Initialized loads a fixed effect when
 * StaticShader is true, registers the geometry and controller inputs, hooks connection events and
 * then calls the subclass's OnInitialize. On each frame OnUpdate updates the geometry and calls
 * DoUpdate. OnRender binds geometry, picks a technique and sets global semantics, then lets the
 * subclass set its own values in PrepareRender. Finally it either hands drawing to the controller
 * or calls DrawGeometry once with the identity matrix. The settings from the latest OnRender are
 * kept in a field because DrawGeometry takes no settings parameter.
 */
using FeralTic.DX11;
using FeralTic.DX11.Resources;
using SeldaVik.API.DX11;
using SeldaVik.Core.DX11;
using SeldaVik.DX11;
using SeldaVik.DX11.Interfaces;
using SeldaVik.DX11.SceneGraph;
using SharpDX;
using SharpDX.D3DCompiler;
using SharpDX.Direct3D;
using SharpDX.Direct3D11;
using System.Linq;
using DXGI = SharpDX.DXGI;

namespace EvveTo.Nodes.Materials
{
    public abstract class AbstractMaterialNode : SceneGraphRenderObjectNode, IRenderableObject
    {
        /// <summary>
        /// Key passed to ShaderManager to fetch the effect in Initialized and in
        /// GetShaderWithDefine.
        /// </summary>
        protected abstract string EffectName { get; }
        /// <summary>
        /// When true, OnRender maps the render hint to the RenderShadow, RenderForward or RenderMRT
        /// technique; when false it calls the SelectTechnique hook instead.
        /// </summary>
        protected abstract bool AutoSelectTechnique { get; }

        protected IGeometryObject geometry;
        private IRenderableControllerObject controller;
        protected EffectInstance instance;
        protected SceneGraphSettings settings;
        /// <summary>
        /// Built lazily in OnRender from the pass 0 signature and dropped whenever a new geometry
        /// object connects, so the next render rebuilds it for the new vertex format.
        /// </summary>
        protected InputLayout layout;

        /// <summary>
        /// Semantic lookup used with SceneGraphSettings; it must be initialized from the same
        /// effect the instance uses, either here in Initialized or by a subclass after it compiles
        /// its effect.
        /// </summary>
        protected RenderSemanticCache cache = new RenderSemanticCache();

        protected abstract void OnInitialize();

        protected abstract void PrepareRender();

        protected string GetMaterialShader(string name)
        {
            return ShaderManager.Instance.GetShaderHostCode(name);
        }

        protected EffectInstance GetShaderWithDefine(ShaderMacro[] macros)
        {
            return ShaderManager.Instance.GetShaderInstance(RenderDevice, EffectName, macros);
        }

        protected virtual bool StaticShader
        {
            get { return true; }
        }

        protected virtual void DoUpdate(IRenderObject parent, SceneGraphSettings settings)
        {

        }

        /// <summary>
        /// Order matters here: the static effect and cache are ready, and the handlers and events
        /// are registered, before OnInitialize runs, so subclasses can rely on them. When
        /// StaticShader is false, instance stays null and OnRender skips the node until a subclass
        /// assigns it.
        /// </summary>
        protected override void Initialized()
        {
            if (StaticShader)
            {
                var pe = ShaderManager.Instance.GetShader(this.EffectName);
                cache.Initialize(pe);
                instance = new EffectInstance(RenderContext.Device, pe);
            }

            if (NeedGeometry)
            {
                this.Container.AddHandler<IGeometryObject>(false);
            }

            this.Container.AddHandler<IRenderableControllerObject>(false);

            this.Container.Sink.SubObjectConnected += Sink_SubObjectConnected;
            this.Container.Sink.SubObjectDisconnected += Sink_SubObjectDisconnected;

            OnInitialize();
        }

        protected virtual void SelectTechnique()
        {

        }

        protected virtual bool CanRender { get { return true; } }

        protected virtual bool NeedGeometry { get { return true; } }


        IDxGeometry currentGeometry;
        public IDxGeometry CurrentGeometry { get { return currentGeometry; } set { currentGeometry = value; } }

        /// <summary>
        /// Uses the settings stored by the latest OnRender, so it only works during or after
        /// OnRender. With no current geometry, as when a controller provides its own, it draws
        /// nothing.
        /// </summary>
        public virtual void DrawGeometry(Matrix world)
        {
            if (CurrentGeometry != null)
            {
                settings.World = world;
                settings.UpdateWorldMatrices(instance, cache);
                instance.ApplyPass(settings.RenderContext, 0);
                CurrentGeometry.Draw(settings.RenderContext);
            }
        }

        public EffectInstance ShaderInstance
        {
            get { return instance; }
        }

        /// <summary>
        /// A single object implementing both interfaces fills both slots, because the two checks
        /// are independent.
        /// </summary>
        void Sink_SubObjectConnected(object instance)
        {
            if (instance is IGeometryObject)
            {
                this.geometry = (IGeometryObject)instance;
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
        }

        void Sink_SubObjectDisconnected(object instance)
        {
            if(instance is IGeometryObject)
            {
                this.geometry = null;
            }

            if(instance is IRenderableControllerObject)
            {
                controller = null;
            }
        }

        public virtual void OnDispose()
        {
        }

        /// <summary>
        /// False unless a geometry object is connected and currently holds geometry. BoundingBox
        /// reads through both without checks, so callers test this first.
        /// </summary>
        public bool HasBoundingBox
        {
            get
            {
                if (geometry == null) return false;
                if (geometry.Geometry == null) return false;

                return geometry.Geometry.HasBoundingBox;
            }
        }

        public BoundingBox BoundingBox
        {
            get 
            {
                return geometry.Geometry.BoundingBox;
            }
        }

        protected override bool AllowControllers
        {
            get
            {
                return false;
            }
        }

        protected override void OnAfterRender(IRenderObject parent, SceneGraphSettings settings)
        {

        }

        protected override void OnRender(IRenderObject parent, SceneGraphSettings settings)
        {
            if (instance == null) //Dynamic !!!! For dynamic shaders
            {
                return;
            }

            if (!CanRender)
            {
                return;
            }

            // Stored so that DrawGeometry, called below either directly or through the controller,
            // can reach the world matrix and the render context.
            this.settings = settings;

            //Lookup geometry topology and bind or let the controller do
            if (controller != null)
            {
                if (controller.ProvidesGeometry)
                {
                    CurrentGeometry = null;
                }
                else
                {
                    if (geometry == null && NeedGeometry) return;
                    if (NeedGeometry)
                    {
                        if (geometry.Geometry == null) return;
                        // The layout is validated against pass 0 of whichever technique is
                        // selected at this point, which comes before this frame's technique
                        // selection below.
                        if (layout == null)
                        {
                            geometry.Geometry.ValidateLayout(instance.GetPass(0).Description.Signature, ref layout);
                        }
                        geometry.Geometry.Bind(settings.RenderContext, layout);
                        CurrentGeometry = geometry.Geometry;
                    }
                }
            }
            else
            {
                if (geometry == null && NeedGeometry) return;
                if (NeedGeometry)
                {
                    // As in the controller branch, this branch also skips drawing when the
                    // geometry object has no geometry yet.
                    if (geometry.Geometry == null) return;
                    if (layout == null)
                    {
                        geometry.Geometry.ValidateLayout(instance.GetPass(0).Description.Signature, ref layout);
                    }
                    geometry.Geometry.Bind(settings.RenderContext, layout);
                    CurrentGeometry = geometry.Geometry;
                }
            }

            // Shader stages are cleared after the geometry is bound and before any pass of this
            // node is applied.
            RenderContext.ClearShaderStages();


            if (AutoSelectTechnique)
            {
                if (settings.RenderHint == eRenderHint.Shadow)
                {
                    instance.SelectTechnique("RenderShadow");
                }
                else if (settings.RenderHint == eRenderHint.Forward)
                {
                    instance.SelectTechnique("RenderForward");
                }
                else if (settings.RenderHint == eRenderHint.MRT)
                {
                    instance.SelectTechnique("RenderMRT");
                }
            }
            else
            {
                this.SelectTechnique();
            }

            // Global semantics go to the instance after the technique is chosen; PrepareRender
            // then sets the subclass's own values.
            settings.SetGlobalSemantics(instance, cache);

            PrepareRender();

            //Draw geometry !! Let controller draw geometry if controller is connected

            if (controller != null)
            {
                // With a controller connected, this node is passed to the controller's Render and
                // no identity-matrix draw is made here.
                controller.Render(this, settings);
            }
            else
            {
                DrawGeometry(Matrix.Identity);
            }
        }

        protected override void OnUpdate(IRenderObject parent, SceneGraphSettings settings)
        {

            // The connected geometry is updated first, and the subclass hook DoUpdate runs after
            // it.
            if (geometry != null)
            {
                geometry.Update(this, settings);
            }

            DoUpdate(this, settings);
        }


    }
}
