/*
 * Holds two forward material nodes that own their effect instances and draw what is connected to
 * them. PlaneSideDrawerNode draws connected geometry with separate front and back colors and an
 * optional texture, switching between an untextured and a textured technique and dropping its
 * input layout whenever the geometry or technique changes. When a controller is connected it
 * receives the node and the settings and does the drawing. SpriteAddNode draws sprites from up to
 * three sources in one render: plain geometry, a particle system's buffers and compute-generated
 * points. The three share one effect instance, and a technique is chosen per source from whether a
 * texture and per-particle colors are present.
 */
using SeldaVik.API;
using SeldaVik.API.DX11;
using FeralTic.DX11;
using SeldaVik.DX11.Interfaces;
using SeldaVik.DX11.SceneGraph;
using FeralTic.DX11.Resources;
using SharpDX;
using SharpDX.Direct3D11;
using FeralTic.DX11.Geometry;
using SeldaVik.Core.DX11;

namespace SeldaVik.DX11.SceneGraph.Nodes
{
    /// <summary>
    /// Material node drawing geometry with a front and a back color, plus a texture when a resource
    /// is connected, and exposing DrawGeometry, ShaderInstance and its bounding box through
    /// IRenderableObject.
    /// </summary>
    [SceneGraphNode(Name="PlaneSide",Category="Materials",SubCategory="Forward",SystemName="flt.dx11.sg.fmat.planeside")]
    public class PlaneSideDrawerNode : SceneGraphRenderObjectNode,IRenderableObject
    {
        IGeometryObject geometry;
        IRenderableControllerObject controller;
        IResourceObject resource;
        /// <summary>
        /// Created once in Initialized; afterwards its technique changes only in OnRender, which
        /// records the current name in oldtechnique.
        /// </summary>
        EffectInstance instance;
        /// <summary>
        /// Valid only for the current geometry and the pass 0 signature of the current technique;
        /// it is set to null when either changes, and the next OnRender rebuilds it.
        /// </summary>
        InputLayout layout;
        INodeParameter<Color4> colorfront;
        INodeParameter<Color4> colorback;
        RenderSemanticCache cache = new RenderSemanticCache();
        /// <summary>
        /// Settings from the latest OnRender; DrawGeometry reads and writes this object, so it
        /// cannot run before the first render.
        /// </summary>
        SceneGraphSettings settings;
        EffectShaderResourceVariable vartexture;
        /// <summary>
        /// Geometry that DrawGeometry draws; set to null when the controller provides its own
        /// geometry.
        /// </summary>
        public IDxGeometry CurrentGeometry {get;set;}
        /// <summary>
        /// Name of the selected technique, compared each render so SelectTechnique runs only on an
        /// actual switch.
        /// </summary>
        string oldtechnique;

        protected override void Initialized()
        {
            Container.AddHandler<IGeometryObject>(false);
            Container.AddHandler<IRenderableControllerObject>(false);
            Container.AddHandler<IResourceObject>(false);

            DX11Effect effect = ShaderManager.Instance.GetShader("forward.PlaneSide");

            Container.Sink.SubObjectConnected += new SubObjectConnectionDelegate(Sink_SubObjectConnected);
            Container.Sink.SubObjectDisconnected += new SubObjectConnectionDelegate(Sink_SubObjectDisconnected);
            cache.Initialize(effect);

            instance = new EffectInstance(RenderContext.Device, effect);
            instance.SelectTechnique("Render");
            // Seeded to match the technique just selected, so an untextured first frame does no
            // switch and keeps its layout.
            oldtechnique = "Render";

            colorfront = Container.CreateParameter<Color4>("Color Front", Color4.White);
            colorback = Container.CreateParameter<Color4>("Color Back", (Color4)Color.Red);

            // The texture variable is looked up once by name and reused; it is set only on renders
            // where a resource object is connected.
            vartexture = instance.Effect.GetVariableByName("texture2d").AsShaderResource();
        }

        /// <summary>
        /// Each interface check runs separately, so one object matching several interfaces fills
        /// several slots. A new geometry drops the old layout, because a layout describes one
        /// vertex format. The parameter hides the instance field here.
        /// </summary>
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
                controller = instance as IRenderableControllerObject;
            }

            if (instance is IResourceObject)
            {
                resource = instance as IResourceObject;
            }
        }
        /// <summary>
        /// Disconnecting any object of a type clears that slot, without checking that it is the
        /// object that was stored.
        /// </summary>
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
                controller = null;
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
            // Stored for DrawGeometry, which reads these settings outside this method.
            this.settings = settings;
            RenderContext.ClearShaderStages();


            // With a controller that provides geometry nothing is bound here. Otherwise connected,
            // non-null geometry is required; without it the method returns before any technique,
            // color or global semantic is set, so nothing is drawn this frame.
            if (controller != null)
            {
                if (controller.ProvidesGeometry)
                {
                    CurrentGeometry = null;
                }
                else
                {
                    if (geometry == null) return;
                    if (geometry.Geometry == null) return;
                    // The layout is validated lazily against pass 0 of the technique selected at
                    // this point.
                    if (layout == null) geometry.Geometry.ValidateLayout(instance.GetPass(0).Description.Signature, ref layout);
                    geometry.Geometry.Bind(RenderContext, layout);
                    CurrentGeometry = geometry.Geometry;
                }
            }
            else
            {
                if (geometry == null) return;
                if (geometry.Geometry == null) return;
                if (layout == null) geometry.Geometry.ValidateLayout(instance.GetPass(0).Description.Signature, ref layout);
                geometry.Geometry.Bind(RenderContext, layout);
                CurrentGeometry = geometry.Geometry;
            }

            // The technique follows the presence of a resource object, not of an actual texture: a
            // connected resource with no texture still selects RenderTextured and binds a null
            // view. A switch discards the layout, so the next OnRender rebuilds it against the new
            // pass signature.
            string tech;
            if (resource == null)
            {
                tech = "Render";
                if (oldtechnique != tech)
                {
                    instance.SelectTechnique(tech);
                    oldtechnique = tech;
                    if (layout != null)
                    {
                        layout.Dispose();
                        layout = null;
                    }
                }
            }
            else
            {
                tech = "RenderTextured";
                if (oldtechnique != tech)
                {
                    instance.SelectTechnique(tech);
                    oldtechnique = tech;
                    if (layout != null)
                        {
                            layout.Dispose();
                            layout = null;
                        }
                }

                if (resource.Resource != null)
                {
                    vartexture.SetResource(resource.Resource.ShaderView);
                }
                else
                {
                    vartexture.SetResource(null);
                }
            }

            // Colors and global semantics are set once per render, before any DrawGeometry call.
            instance.SetBySemantic("COLORFRONT", colorfront.Value);
            instance.SetBySemantic("COLORBACK", colorback.Value);

            settings.SetGlobalSemantics(instance,cache);
            // With a controller connected, drawing is handed to it together with this node and the
            // settings; otherwise there is one draw with the identity world.
            if (controller != null)
            {
                controller.Render(this, settings);
            }
            else
            {
                DrawGeometry(Matrix.Identity);
            }
        }
        protected override void OnUpdate(IRenderObject parent, SceneGraphSettings settings)
        {
            if (geometry != null) geometry.Update(this, settings);
            if (resource != null) resource.Update(this, settings);
        }
        protected override bool AllowControllers
        {
            get
            {
                return false;
            }
        }
        /// <summary>
        /// Writes the world into the shared settings, applies only the world semantics from the
        /// cache, commits pass 0 and draws CurrentGeometry. OnRender must have run first to store
        /// settings, bind geometry and set the other parameters; with a null CurrentGeometry
        /// nothing can be drawn.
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
                if (geometry == null) return false;
                if (geometry.Geometry == null) return false;
                return geometry.Geometry.HasBoundingBox;
            }
        }
        /// <summary>
        /// Reads through geometry.Geometry with no null checks, so callers must consult
        /// HasBoundingBox first.
        /// </summary>
        public BoundingBox BoundingBox
        {
            get { return geometry.Geometry.BoundingBox; }
        }
    }

    /// <summary>
    /// Sprite material whose sources are independent: each connected one is drawn in turn with the
    /// same effect instance, and the technique and buffers are reselected per source. The radius
    /// and color parameters apply to all three.
    /// </summary>
    [SceneGraphNode(Name = "Sprites", Category = "Materials", SubCategory = "Forward", SystemName = "flt.dx11.sg.fmat.sprites")]
    public class SpriteAddNode : SceneGraphRenderObjectNode
    {
        IGeometryObject geometry;
        IParticleSystemObject particles;
        IComputeGeometryObject compute;
        IResourceObject resource;
        EffectInstance instance;
        /// <summary>
        /// Used only for the plain geometry source; the particle and compute sources bind without
        /// this layout.
        /// </summary>
        InputLayout layout;
        INodeParameter<float> radius;
        INodeParameter<Color4> color;
        RenderSemanticCache cache = new RenderSemanticCache();
        protected override void Initialized()
        {
            Container.AddHandler<IGeometryObject>(true);
            Container.AddHandler<IResourceObject>(true);
            Container.AddHandler<IParticleSystemObject>(true);
            Container.AddHandler<IComputeGeometryObject>(false);


            Container.Sink.SubObjectConnected += new SubObjectConnectionDelegate(Sink_SubObjectConnected);
            Container.Sink.SubObjectDisconnected += new SubObjectConnectionDelegate(Sink_SubObjectDisconnected);

            DX11Effect effect = ShaderManager.Instance.GetShader("forward.Sprites");
            cache.Initialize(effect);

            instance = new EffectInstance(RenderContext.Device, effect);
            radius = Container.CreateParameter<float>("Radius", 0.01f);
            color = Container.CreateParameter<Color4>("Color", (Color4)Color.White);
        }

        /// <summary>
        /// Same pattern as the plane node: a new geometry invalidates the layout, each matching
        /// interface slot is filled independently, and the parameter hides the instance field.
        /// </summary>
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
            if (instance is IResourceObject)
            {
                resource = instance as IResourceObject;
            }

            if (instance is IParticleSystemObject)
            {
                particles = instance as IParticleSystemObject;
            }

            if (instance is IComputeGeometryObject)
            {
                compute = instance as IComputeGeometryObject;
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
            if (instance is IResourceObject)
            {
                resource = null;
            }
            if (instance is IParticleSystemObject)
            {
                particles = null;
            }
            if (instance is IComputeGeometryObject)
            {
                compute = null;
            }
        }

        protected override void OnAfterRender(IRenderObject parent, SceneGraphSettings settings)
        {
        }
        protected override void OnRender(IRenderObject parent, SceneGraphSettings settings)
        {
            // A resource connected without any of the three sources draws nothing, and shader
            // stages are not cleared.
            if (geometry == null && particles == null && compute == null) return;

            RenderContext.ClearShaderStages();
            if (geometry != null && geometry.Geometry != null)
            {
                // As in the plane node, geometry.Geometry is checked for null here before
                // use.
                if (layout == null) geometry.Geometry.ValidateLayout(instance.GetPass(0).Description.Signature, ref layout);
                geometry.Geometry.Bind(RenderContext, layout);
                // The textured technique needs both a connected resource and an actual texture;
                // otherwise the untextured sprite technique is used.
                if (resource != null)
                {
                    if (resource.Resource != null)
                    {
                        instance.SelectTechnique("RenderSpriteTextured");
                        instance.SetBySemantic("SPRITETEXTURE", resource.Resource.ShaderView);
                    }
                    else
                    {
                        instance.SelectTechnique("RenderSprite");
                    }
                }
                else
                {
                    instance.SelectTechnique("RenderSprite");
                }

                instance.SetBySemantic("SPRITERADIUS", radius.Value);
                instance.SetBySemantic("SPRITECOLOR", new Color4((Vector4)color.Value));
                settings.SetGlobalSemantics(instance,cache);

                // Each source resets the world to identity before the world matrices are updated,
                // so its positions are used as given.
                settings.World = Matrix.Identity;
                settings.UpdateWorldMatrices(instance, cache);
                
                instance.ApplyPass(RenderContext, 0);
                geometry.Geometry.Draw(RenderContext);
            }

            if (particles != null)
            {
                // An empty particle system returns from the whole method, so the compute source is
                // also skipped in that frame.
                if (particles.Particles.ReaderContext.ParticleCount == 0) return;
                // The null drawer is bound with no layout; positions, colors and sizes reach the
                // shader as shader views, not as vertex data.
                particles.Particles.ReaderContext.NullDrawer.Bind(RenderContext, null);
                // Two facts pick the technique: whether a texture is available and whether
                // particles carry colors. Example: a texture with EnableColor on gives
                // RenderSpriteBufferColorTextured plus COLORBUFFER; no texture with EnableColor
                // off gives RenderSpriteBuffer.
                if (resource != null)
                {
                    if (resource.Resource != null)
                    {
                        if (particles.Particles.Properties.EnableColor)
                        {
                            instance.SelectTechnique("RenderSpriteBufferColorTextured");
                            instance.SetBySemantic("COLORBUFFER", particles.Particles.ReaderContext.GetShaderView(EvveTo.Particles.ParticleAttribute.Color));
                        }
                        else
                        {
                            instance.SelectTechnique("RenderSpriteBufferTextured");
                        }
                        instance.SetBySemantic("SPRITETEXTURE", resource.Resource.ShaderView);
                    }
                    else
                    {
                        if (particles.Particles.Properties.EnableColor)
                        {
                            instance.SelectTechnique("RenderSpriteBufferColor");
                            instance.SetBySemantic("COLORBUFFER", particles.Particles.ReaderContext.GetShaderView(EvveTo.Particles.ParticleAttribute.Color));
                        }
                        else
                        {
                            instance.SelectTechnique("RenderSpriteBuffer");
                        }
                    }
                }
                else
                {
                    if (particles.Particles.Properties.EnableColor)
                    {
                        instance.SelectTechnique("RenderSpriteBufferColor");
                        instance.SetBySemantic("COLORBUFFER", particles.Particles.ReaderContext.GetShaderView(EvveTo.Particles.ParticleAttribute.Color));
                    }
                    else
                    {
                        instance.SelectTechnique("RenderSpriteBuffer");
                    }
                }

                // USESIZE is sent on every particle render, true or false, while SIZEBUFFER is set
                // only when sizes are enabled.
                instance.SetBySemantic("USESIZE", particles.Particles.Properties.EnableSize);
                if (particles.Particles.Properties.EnableSize)
                {
                    instance.SetBySemantic("SIZEBUFFER", particles.Particles.ReaderContext.GetShaderView(EvveTo.Particles.ParticleAttribute.Size));
                }

                instance.SetBySemantic("SPRITERADIUS", radius.Value);
                instance.SetBySemantic("SPRITECOLOR", new Color4((Vector4)color.Value));
                instance.SetBySemantic("POSITIONBUFFER", particles.Particles.ReaderContext.GetShaderView(EvveTo.Particles.ParticleAttribute.Position));
                settings.SetGlobalSemantics(instance,cache);
                settings.World = Matrix.Identity;
                settings.UpdateWorldMatrices(instance, cache);
            
                instance.ApplyPass(RenderContext, 0);
                particles.Particles.ReaderContext.NullDrawer.Draw(RenderContext);

            }

            if (compute != null)
            {
                // The compute geometry is bound as a point list and GenerateDrawCall is issued
                // with 1 before the technique and buffers are chosen; the draw itself comes after
                // ApplyPass.
                compute.Geometry.Bind(RenderContext, SharpDX.Direct3D.PrimitiveTopology.PointList);
                compute.Geometry.GenerateDrawCall(RenderContext, 1);


                // The compute source has no color variant: only the texture decides between
                // RenderSpriteBufferTextured and RenderSpriteBuffer.
                if (resource != null)
                {
                    if (resource.Resource != null)
                    {
                        instance.SelectTechnique("RenderSpriteBufferTextured");
                        instance.SetBySemantic("SPRITETEXTURE", resource.Resource.ShaderView);
                    }
                    else
                    {
                        instance.SelectTechnique("RenderSpriteBuffer");
                    }
                }
                else
                {
                    instance.SelectTechnique("RenderSpriteBuffer");
                }
                

                instance.SetBySemantic("SPRITERADIUS", radius.Value);
                instance.SetBySemantic("SPRITECOLOR", new Color4((Vector4)color.Value));
                instance.SetBySemantic("POSITIONBUFFER", compute.Geometry.Vertices.PositionBuffer.ShaderView);
                settings.SetGlobalSemantics(instance,cache);
                settings.World = Matrix.Identity;
                settings.UpdateWorldMatrices(instance, cache);
            
                instance.ApplyPass(RenderContext, 0);
                compute.Geometry.Draw(RenderContext);
            }
        }
        /// <summary>
        /// Passes this node and the settings to the update of each connected source.
        /// </summary>
        protected override void OnUpdate(IRenderObject parent, SceneGraphSettings settings)
        {
            if (geometry != null) geometry.Update(this, settings);
            if (resource != null) resource.Update(this, settings);
            if (particles != null) particles.Update(this, settings);
            if (compute != null) compute.Update(this, settings);
        }
        protected override bool AllowControllers
        {
            get
            {
                return false;
            }
        }
    }
}
