/*
 * Draws the connected geometry in one constant colour with the "forward.Constant" shader, and uses
 * a textured technique when a resource is connected. Initialized registers handlers for geometry,
 * controller and resource sub-objects, builds the effect instance and creates the Color parameter.
 * The connect and disconnect handlers keep those three references current and drop the cached
 * input layout when the geometry changes. OnRender binds geometry, picks the technique, sets
 * colour, camera buffer and global semantics, then either lets the controller draw or calls
 * DrawGeometry once. DrawGeometry uses the settings and CurrentGeometry stored by the same
 * OnRender call, so it only works after OnRender has run.
 */
using System;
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
    [SceneGraphNode(Name = "Simple", Category = "Materials",SubCategory="Forward", SystemName = "flt.dx11.sg.fmat.constant")]
    public class ConstantDrawerNode : SceneGraphRenderObjectNode, IRenderableObject
    {
        /// <summary>
        /// Filled from the shader in Initialized; it carries both the per-draw world values and the
        /// global semantics applied in OnRender.
        /// </summary>
        RenderSemanticCache cache = new RenderSemanticCache();

        IGeometryObject geometry;
        IRenderableControllerObject controller;
        IResourceObject resource;
        EffectInstance instance;
        /// <summary>
        /// Built lazily from pass 0's signature for the current geometry. It is set to null
        /// whenever the geometry or the technique changes, so the next render rebuilds it for the
        /// new vertex format or signature.
        /// </summary>
        InputLayout layout;
        INodeParameter<Color4> camb;
        SceneGraphSettings settings;
        EffectShaderResourceVariable vartexture;
        /// <summary>
        /// Mirrors the technique now selected, so SelectTechnique and the layout reset run only
        /// when the resource connection state flips.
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
            Container.Sink.SubObjectConnected +=new SubObjectConnectionDelegate(Sink_SubObjectConnected);
            Container.Sink.SubObjectDisconnected += new SubObjectConnectionDelegate(Sink_SubObjectDisconnected);
            // The cache and the instance both come from this one shader, so the semantic bindings
            // match the variables the instance exposes.
            var shader = ShaderManager.Instance.GetShader("forward.Constant");
            cache.Initialize(shader);
            this.instance = new EffectInstance(RenderContext.Device,shader);
            this.instance.SelectTechnique("Render");
            // Kept equal to the technique just selected, so the first OnRender without a resource
            // does not reselect "Render" or throw away the layout.
            oldtechnique = "Render";
            camb = Container.CreateParameter<Color4>("Color", Color.White);

            // Looked up once; the variable belongs to the effect, not to a technique, so it stays
            // usable after technique switches.
            vartexture = this.instance.Effect.GetVariableByName("texture2d").AsShaderResource();
        }

        void Sink_SubObjectConnected(object instance)
        {
            // The checks are separate ifs rather than else-if, so one object that implements
            // several interfaces fills every matching field.
            if (instance is IGeometryObject)
            {
                geometry = (IGeometryObject)instance; ;
                // The old layout was built for the previous geometry's vertex format.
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
        void Sink_SubObjectDisconnected(object instance)
        {
            // The field is cleared for any disconnected object of the matching type, without
            // checking that it is the stored one.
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
        }

        protected override void OnAfterRender(IRenderObject parent, SceneGraphSettings settings)
        {

        }

        protected override void OnRender(IRenderObject parent, SceneGraphSettings settings)
        {
            this.settings = settings;
            RenderContext.ClearShaderStages();

            // With a controller that supplies its own geometry, nothing is bound here and
            // CurrentGeometry is cleared. Otherwise, both with and without a controller, the
            // node's own geometry must be present, or the frame is skipped before any shader state
            // is set.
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
                        // Passed by ref so ValidateLayout can create the layout from the pass
                        // signature when it is null.
                        geometry.Geometry.ValidateLayout(instance.GetPass(0).Description.Signature,ref layout);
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


            // Example: a resource is connected, so "RenderTextured" is selected and the layout
            // dropped. When it disconnects, the next frame switches back to "Render" and drops the
            // layout again.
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

                if (resource != null)
                {
                    if (this.resource.Resource != null)
                    {
                        // Binds the resource's shader view; null clears the slot when the resource
                        // has nothing loaded.
                        vartexture.SetResource(resource.Resource.ShaderView);
                    }
                    else
                    {
                        vartexture.SetResource(null);
                    }
                }
                else
                {
                    vartexture.SetResource(null);
                }
            }

            this.instance.SetByName("color", camb.Value);


            // The camera constant buffer is found by name each frame and pointed at the buffer
            // held in the settings.
            var cbc = instance.Effect.GetConstantBufferByName("cbCamera").AsConstantBuffer();
            cbc.SetConstantBuffer(settings.CameraBuffer.Buffer);

            settings.SetGlobalSemantics(instance,cache);

            // A controller receives this node and can call DrawGeometry itself with its own world
            // matrices. Without one, a single draw uses the identity world.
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
        /// Only the geometry and resource sub-objects are updated here.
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
        /// The world is stored and applied before ApplyPass so the pass commits the current world
        /// values, then the bound geometry draws.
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
            get {
                // False when either the geometry object or its Geometry is missing.
                if (this.geometry == null) { return false; }
                if (this.geometry.Geometry == null) { return false; }
                return geometry.Geometry.HasBoundingBox;
            }
        }

        public BoundingBox BoundingBox
        {
            // Has no null checks, so it is only meaningful when HasBoundingBox is true.
            get { return this.geometry.Geometry.BoundingBox; }
        }
    }
}
