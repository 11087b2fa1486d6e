/*
 * Draws connected geometry in one constant colour with the "forward.ConstantUV" shader and passes
 * a UV transform to it, taken from a connected UV object or the identity matrix. Initialized
 * registers handlers for geometry, controller, resource and UV sub-objects, builds the effect
 * instance and the Color parameter. The connect and disconnect handlers keep the four references
 * current and drop the cached input layout on geometry changes. OnRender binds geometry unless a
 * controller provides its own, switches between "Render" and "RenderTextured" when a resource is
 * connected or disconnected, and sets the texture, UV transform, colour and global semantics. It
 * then lets the controller draw or draws once with the identity world. DrawGeometry depends on the
 * settings and CurrentGeometry stored in that call.
 */
using SharpDX;
using SharpDX.Direct3D11;
using SeldaVik.DX11.SceneGraph;
using SeldaVik.API.DX11;
using SeldaVik.API;
using SeldaVik.DX11.Interfaces;
using SharpDX.D3DCompiler;
using SeldaVik.DX11;
using FeralTic.DX11;
using SharpDX.Direct3D;

namespace SeldaVik.DX11.SceneGraph.Nodes
{
    [SceneGraphNode(Name = "SimpleUv", Category = "Materials",SubCategory="Forward", SystemName = "flt.dx11.sg.fmat.constantuv")]
    public class ConstantUVDrawerNode : SceneGraphRenderObjectNode, IRenderableObject
    {
        /// <summary>
        /// Initialized from the shader; it supplies world and global semantic values at draw time.
        /// </summary>
        RenderSemanticCache cache = new RenderSemanticCache();
        IGeometryObject geometry;
        IRenderableControllerObject controller;
        IResourceObject resource;
        /// <summary>
        /// Optional source of the UV transform matrix; null means the identity transform.
        /// </summary>
        ITransformUVObject uv;
        EffectInstance instance;
        /// <summary>
        /// Built lazily from pass 0's signature and cleared on geometry or technique changes, so
        /// the next render rebuilds it.
        /// </summary>
        InputLayout layout;
        INodeParameter<Color4> camb;
        SceneGraphSettings settings;
        EffectShaderResourceVariable vartexture;
        /// <summary>
        /// Tracks the selected technique, so switching happens only when the resource connection
        /// state changes.
        /// </summary>
        string oldtechnique;
        IDxGeometry _currentgeometry;

        public IDxGeometry CurrentGeometry {
            get { return _currentgeometry; }
            set { _currentgeometry = value; }
        }
        
        protected override void Initialized()
        {
            Container.AddHandler<IGeometryObject>(false);
            Container.AddHandler<IRenderableControllerObject>(false);
            Container.AddHandler<IResourceObject>(false);
            // Registered like the other handlers so UV transform objects reach the sink events
            // below.
            Container.AddHandler<ITransformUVObject>(false);
            
            Container.Sink.SubObjectConnected +=new SubObjectConnectionDelegate(Sink_SubObjectConnected);
            Container.Sink.SubObjectDisconnected += new SubObjectConnectionDelegate(Sink_SubObjectDisconnected);
            var shader = ShaderManager.Instance.GetShader("forward.ConstantUV");
            cache.Initialize(shader);
            this.instance = new EffectInstance(RenderContext.Device, shader);
            this.instance.SelectTechnique("Render");

            // Matches the technique just selected, so the first untextured frame does not reselect
            // it or drop the layout.
            oldtechnique = "Render";
            camb = Container.CreateParameter<Color4>("Color", Color.White);

            vartexture = this.instance.Effect.GetVariableByName("texture2d").AsShaderResource();
        }

        void Sink_SubObjectConnected(object instance)
        {
            // Each interface is tested on its own, so an object that implements several fills each
            // matching field.
            if (instance is IGeometryObject)
            {
                geometry = (IGeometryObject)instance; ;
                // The layout depends on the vertex format, which changes with the geometry.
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
            if (instance is ITransformUVObject)
            {
                uv = (ITransformUVObject)instance;
            }
        }
        void Sink_SubObjectDisconnected(object instance)
        {
            // Clears whichever fields match the type of the disconnected object.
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
                controller = null; ;
            }
            if (instance is IResourceObject)
            {
                resource = null;
            }
            if (instance is ITransformUVObject)
            {
                uv = null;
            }
        }

        protected override void OnAfterRender(IRenderObject parent, SceneGraphSettings settings)
        {

        }

        protected override void OnRender(IRenderObject parent, SceneGraphSettings settings)
        {
            this.settings = settings;
            RenderContext.ClearShaderStages();

            // Without geometry, when no controller supplies it, the method returns before touching
            // technique, texture or parameters for this frame.
            if (this.controller != null)
            {
                if (controller.ProvidesGeometry)
                {
                    this.CurrentGeometry = null;
                }
                else
                {
                    if (this.geometry == null)
                    {
                        return;
                    }
                    if (this.geometry.Geometry == null)
                    {
                        return;
                    }
                    if (this.layout == null)
                    {
                        // ValidateLayout gets the layout by ref so it can build it from the pass-0
                        // signature.
                        geometry.Geometry.ValidateLayout(instance.GetPass(0).Description.Signature, ref layout);
                    }
                    this.geometry.Geometry.Bind(this.RenderContext, layout);
                    this.CurrentGeometry = geometry.Geometry;
                }
            }
            else
            {
                if (this.geometry == null)
                {
                    return;
                }

                if (this.geometry.Geometry == null)
                {
                    return;
                }

                if (this.layout == null)
                {
                    geometry.Geometry.ValidateLayout(instance.GetPass(0).Description.Signature, ref layout);
                }

                this.geometry.Geometry.Bind(this.RenderContext, layout);
                this.CurrentGeometry = geometry.Geometry;
            }

            // Selecting a different technique also changes pass 0's signature, so the layout is
            // dropped to be rebuilt against it.
            if (this.resource == null)
            {
                var technique = "Render";
                if (oldtechnique != technique)
                {
                    this.instance.SelectTechnique(technique);
                    oldtechnique = technique;
                    if (layout != null)
                    {
                        layout.Dispose();
                        layout = null;
                    }
                }
            }
            else
            {
                var technique = "RenderTextured";
                if (oldtechnique != technique)
                {
                    this.instance.SelectTechnique(technique);
                    oldtechnique = technique;
                    if (layout != null)
                    {
                        layout.Dispose();
                        layout = null;
                    }
                }

                // A connected resource with nothing loaded clears the texture slot instead of
                // keeping the last view.
                if (resource.Resource != null)
                {
                    vartexture.SetResource(resource.Resource.ShaderView);
                }
                else
                {
                    vartexture.SetResource(null);
                }
            }


            // The transform is set by semantic every frame, so disconnecting the UV object resets
            // it to identity on the next render.
            if (uv != null)
            {
                instance.SetBySemantic("UVTRANSFORM", uv.Matrix);
            }
            else
            {
                instance.SetBySemantic("UVTRANSFORM", Matrix.Identity);
            }

            // The colour is rebuilt from its Vector4 components before being set by name.
            this.instance.SetByName("color",new Color4(camb.Value.ToVector4()));

            // Global semantics are applied after the node's own values.
            settings.SetGlobalSemantics(instance, cache);

            // A controller may call DrawGeometry many times with its own world matrices. Without
            // one, a single draw uses identity.
            if (controller != null)
            {
                controller.Render(this, settings);
            }
            else
            {
                this.DrawGeometry(Matrix.Identity);
            }
        }

        /// <summary>
        /// Forwards updates to geometry and resource only; the UV object is read directly in
        /// OnRender.
        /// </summary>
        protected override void OnUpdate(IRenderObject parent, SceneGraphSettings settings)
        {
            if (this.geometry != null)
            {
                this.geometry.Update(this, settings);
            }
            if (this.resource != null)
            {
                resource.Update(this, settings);
            }
        }

        protected override bool AllowControllers
        {
            get { return false; }
        }

        /// <summary>
        /// Order matters: the world is applied before ApplyPass so the pass commits it, and the
        /// draw uses the geometry bound in OnRender.
        /// </summary>
        public void DrawGeometry(Matrix world)
        {
            settings.World = world;
            cache.ApplyWorld(instance, settings);
            instance.ApplyPass(RenderContext, 0);
            CurrentGeometry.Draw(RenderContext);
        }

        public EffectInstance ShaderInstance
        {
            get { return instance; }
        }

        public bool HasBoundingBox
        {
            get
            {
                // False when either level of the geometry chain is null.
                if (this.geometry == null) { return false; }
                if (this.geometry.Geometry == null) { return false; }
                return geometry.Geometry.HasBoundingBox;
            }
        }

        public BoundingBox BoundingBox
        {
            // No null checks; callers should check HasBoundingBox first.
            get { return this.geometry.Geometry.BoundingBox; }
        }
    }
}
