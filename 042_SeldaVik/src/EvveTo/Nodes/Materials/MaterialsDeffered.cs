/*
 * Five deferred material nodes for the scene graph, each drawing a different kind of connected
 * source: particles or an instanced position buffer, a distance-field subshader drawn by ray
 * marching, compute-generated geometry, rope geometry and spline geometry. Each node listens to
 * its container's sink, stores a reference when a matching sub-object connects and clears it on
 * disconnect, and CanRender reports whether the references it needs are present. PrepareRender
 * pushes buffers and values into the effect instance by semantic, with a DefferedMaterialPreset
 * adding the shared material values, and DrawGeometry applies pass 0 and issues the draw. The ray
 * marcher and rope nodes compile their own effect from a subshader and replace the effect instance
 * and semantic cache each time a compile succeeds.
 */
using EvveTo.Particles;
using System;
//
using SharpDX;
using SharpDX.DXGI;
using SharpDX.Direct3D11;
using SharpDX.Direct3D;
//
using FeralTic.DX11;
using FeralTic.DX11.Resources;
//
using SeldaVik.API;
using SeldaVik.API.DX11;
//
using SeldaVik.DX11;
using SeldaVik.DX11.Interfaces;
using SeldaVik.DX11.SceneGraph;
using SeldaVik.Nodes.DX11.SceneGraph;

namespace EvveTo.Nodes.Materials
{
    #region Deffered

    /// <summary>
    /// Draws the bound geometry once per particle, or once per position in an instanced position
    /// buffer, using an instance count held in an indirect argument buffer for the latter.
    /// </summary>
    [SceneGraphNodeAttribute(Name = "Instancer", Category = "Materials", SubCategory = "Deffered", SystemName = "flt.dx11.sg.dmat.instancer")]
    public class InstancedMaterialNode : AbstractMaterialNode
    {
        protected override string EffectName
        {
            get
            {
                return "deffered.materials.RenderInstanced";
            }
        }

        /// <summary>
        /// The sink handlers keep particles and instancer in step with whatever is connected, and
        /// CanRender, SelectTechnique and DrawGeometry all read those two fields.
        /// </summary>
        protected override void OnInitialize()
        {
            Container.AddHandler<IParticleSystemObject>(false);
            Container.AddHandler<IInstancedPositionBuffer>(false);
            Container.Sink.SubObjectConnected += Sink_SubObjectConnected;
            Container.Sink.SubObjectDisconnected += Sink_SubObjectDisconnected;
            material = new DefferedMaterialPreset(Container);
        }

        /// <summary>
        /// Each interface is tested on its own, so an object that implements both clears both
        /// references.
        /// </summary>
        void Sink_SubObjectDisconnected(object instance)
        {
            if (instance is IParticleSystemObject)
            {
                particles = null;
            }
            if (instance is IInstancedPositionBuffer)
            {
                instancer = null;
            }
        }

        /// <summary>
        /// A later connection of the same kind replaces the earlier reference rather than adding to
        /// it.
        /// </summary>
        void Sink_SubObjectConnected(object instance)
        {
            if (instance is IParticleSystemObject)
            {
                particles = (IParticleSystemObject)instance;
            }
            if (instance is IInstancedPositionBuffer)
            {
                instancer = (IInstancedPositionBuffer)instance;
            }
        }

        DefferedMaterialPreset material;
        IParticleSystemObject particles;
        IInstancedPositionBuffer instancer;
        /// <summary>
        /// Either source is enough. When both are connected, PrepareRender binds only the particle
        /// buffers because of the else-if, while DrawGeometry issues one draw for each source.
        /// </summary>
        protected override bool CanRender
        {
            get
            {
                return particles != null || instancer != null;
            }
        }

        /// <summary>
        /// Starts empty and every chosen technique name is non-empty, so the first call always
        /// counts as a change.
        /// </summary>
        string lasttech = "";
        /// <summary>
        /// The shadow hint wins over everything else. Otherwise RenderColor is used only when
        /// particles are connected with color enabled. For example, particles with EnableColor
        /// false give RenderSimple, and an instancer alone also gives RenderSimple.
        /// </summary>
        protected override void SelectTechnique()
        {
            string tech = "";
            if (settings.RenderHint == eRenderHint.Shadow)
            {
                tech = "RenderShadow";
            }
            else
            {
                if (particles != null)
                {
                    if (particles.Particles.Properties.EnableColor)
                    {
                        tech = "RenderColor";
                    }
                    else
                    {
                        tech = "RenderSimple";
                    }
                }
                else
                {
                    tech = "RenderSimple";
                }
            }
            // The input layout belongs to the previous technique's pass, so it is released on a
            // technique change and not reused against a different pass signature.
            if (tech != lasttech)
            {
                if (layout != null)
                {
                    layout.Dispose();
                    layout = null;
                }
            }
            lasttech = tech;
            instance.SelectTechnique(tech);
        }

        /// <summary>
        /// Binds the per-instance buffers for whichever source is present, checking particles
        /// first.
        /// </summary>
        protected override void PrepareRender()
        {
            material.ApplySemantic(instance);
            if (particles != null)
            {
                instance.SetBySemantic("POSITIONBUFFER", particles.Particles.ReaderContext.GetShaderView(ParticleAttribute.Position));
                // The flag tells the effect whether a rotation buffer is bound. ROTATIONBUFFER is
                // set only when it is true, and COLORBUFFER only when color is enabled.
                instance.SetBySemantic("USEROTATION", particles.Particles.Properties.EnableRotation);

                if (particles.Particles.Properties.EnableColor)
                {
                    instance.SetBySemantic("COLORBUFFER", particles.Particles.ReaderContext.GetShaderView(ParticleAttribute.Color));
                }
                if (particles.Particles.Properties.EnableRotation)
                {
                    instance.SetBySemantic("ROTATIONBUFFER", particles.Particles.ReaderContext.GetShaderView(ParticleAttribute.Rotation));
                }
            }
            else if (instancer != null)
            {
                // Instanced positions come without rotation or color, so rotation is forced off
                // and only the position buffer is bound.
                instance.SetBySemantic("POSITIONBUFFER", instancer.PositionBuffer.ShaderView);
                instance.SetBySemantic("USEROTATION", false);
            }
        }

        /// <summary>
        /// Lets each connected source refresh its data before drawing. Both run when both are
        /// connected.
        /// </summary>
        protected override void DoUpdate(IRenderObject parent, SceneGraphSettings settings)
        {
            if (particles != null)
            {
                particles.Update(this, settings);
            }
            if (instancer != null)
            {
                instancer.Update(this, settings);
            }
        }

        /// <summary>
        /// False because SelectTechnique above picks the technique itself from the shadow hint and
        /// the particle settings.
        /// </summary>
        protected override bool AutoSelectTechnique
        {
            get { return false; }
        }

        /// <summary>
        /// World matrices are updated and pass 0 applied before any draw. For particles the
        /// instance count is the reader's ParticleCount. For example, a 36-index mesh with 1000
        /// particles draws 36 indices 1000 times. Geometry that is neither indexed nor vertex-only
        /// draws nothing, and the instancer path draws only indexed geometry.
        /// </summary>
        public override void DrawGeometry(Matrix world)
        {
            settings.World = world;
            settings.UpdateWorldMatrices(instance, cache);
            instance.ApplyPass(RenderContext, 0);

            if(particles != null)
            {
                if (geometry.Geometry is DX11IndexedGeometry)
                {
                    DX11IndexedGeometry t = (DX11IndexedGeometry)geometry.Geometry;
                    RenderContext.Context.DrawIndexedInstanced(t.IndexBuffer.IndicesCount, particles.Particles.ReaderContext.ParticleCount, 0, 0, 0);
                }
                else if (geometry.Geometry is DX11VertexGeometry)
                {
                    DX11VertexGeometry t = (DX11VertexGeometry)geometry.Geometry;
                    RenderContext.Context.DrawInstanced(t.VerticesCount, particles.Particles.ReaderContext.ParticleCount, 0, 0);
                }                
            }
            if (instancer != null)
            {
                if (geometry.Geometry is DX11IndexedGeometry)
                {
                    DX11IndexedGeometry t = (DX11IndexedGeometry)geometry.Geometry;
                    // The argument buffer holds the index count, so it is recreated when the
                    // geometry's count changes. For example, a switch from a 36-index mesh to a
                    // 24-index mesh disposes the old buffer and builds a new one.
                    if (indirectbuffer != null)
                    {
                        if (t.IndexBuffer.IndicesCount != indices)
                        {
                            indirectbuffer.Dispose();
                            indirectbuffer = null;
                        }
                    }
                    if (indirectbuffer == null)
                    {
                        // The instance count of 1 is only an initial value, because
                        // CopyInstanceCount overwrites it every frame.
                        indirectbuffer = new IndexedIndirectBuffer(RenderDevice, new DrawIndexedInstancedArgs(t.IndexBuffer.IndicesCount, 1, 0, 0, 0));
                        indices = t.IndexBuffer.IndicesCount;
                    }
                    // The instance count is taken on the GPU from the position buffer's unordered
                    // view, so the CPU never needs to know how many positions exist.
                    indirectbuffer.CopyInstanceCount(RenderContext.Context, instancer.PositionBuffer.UnorderedView);
                    RenderContext.Context.DrawIndexedInstancedIndirect(indirectbuffer.ArgumentBuffer, 0);
                }
            }
        }

        IndexedIndirectBuffer indirectbuffer;
        /// <summary>
        /// The index count the current indirect buffer was built with. It is compared each frame to
        /// detect a change of geometry.
        /// </summary>
        int indices = 0;
    }

    /// <summary>
    /// Ray marches a distance field that a connected subshader supplies. It draws a full-screen
    /// quad whose rays are rebuilt every frame from the camera.
    /// </summary>
    [SceneGraphNodeAttribute(Name = "RayMarcher", Category = "Materials", SubCategory = "Deffered", SystemName = "flt.dx11.sg.dmat.raymarcher")]
    public class RayMarchMaterialNode : AbstractMaterialNode
    {
        ISubShaderScriptObject subshader;
        DefferedMaterialPreset material;

        /// <summary>
        /// The node draws its own full-screen quad, so no external geometry is needed.
        /// </summary>
        protected override bool NeedGeometry
        {
            get
            {
                return false;
            }
        }

        protected override string EffectName
        {
            get
            {
                return "deffered.materials.RayMarcher";
            }
        }

        /// <summary>
        /// The four screen-corner ray starts, and the ray directions after PrepareRender. They are
        /// reused in place every frame.
        /// </summary>
        Vector3[] rfrom = new Vector3[4];
        Vector3[] to = new Vector3[4];

        /// <summary>
        /// Dynamic structured buffers of four Vector3 each, matching the arrays they receive in
        /// PrepareRender.
        /// </summary>
        DX11StructuredBuffer raysfrom;
        DX11StructuredBuffer raysdir;

        protected override void OnInitialize()
        {
            Container.AddHandler<ISubShaderScriptObject>(false);
            Container.Sink.SubObjectConnected += Sink_SubObjectConnected;
            Container.Sink.SubObjectDisconnected += Sink_SubObjectDisconnected;
            // The base shader source is loaded once. CompileShader combines it with the
            // subshader's include handler on every recompile.
            basecode = GetMaterialShader("deffered.materials.RayMarcher");
            quad = RenderDevice.Primitives.FullScreenQuad;

            // Sized to exactly four elements, one per screen corner.
            raysfrom = DX11StructuredBuffer.CreateDynamic<Vector3>(RenderContext.Device, 4);
            raysdir = DX11StructuredBuffer.CreateDynamic<Vector3>(RenderContext.Device, 4);
            material = new DefferedMaterialPreset(Container);
            state = new RenderState();
            state.DepthStencil = RenderDevice.DepthStencilStates.WriteOnly;
        }

        /// <summary>
        /// A change to the subshader triggers a recompile.
        /// </summary>
        private void subshader_Changed(object sender, EventArgs e)
        {
            CompileShader();
        }
        string basecode;

        DX11IndexedGeometry quad;
        InputLayout quadlayout;

        /// <summary>
        /// The old instance is disposed only after the new effect compiles, so a failed compile
        /// keeps the previous working effect. The semantic cache is rebuilt so that it matches the
        /// new effect. This must only run while subshader is set, which holds for both of its
        /// callers.
        /// </summary>
        void CompileShader()
        {
            DX11Effect effect = DX11Effect.CompileFromString(basecode,subshader.Handler);
            if (effect.IsCompiled)
            {
                if (instance != null)
                {
                    instance.Dispose();
                    instance = null;
                }
                instance = new EffectInstance(RenderContext.Device, effect);
                // The subshader's values are bound into the new instance under the name "field".
                subshader.Bind(instance, "field", false);

                cache = new RenderSemanticCache();
                cache.Initialize(effect);
            }
        }

        RenderState state;

        /// <summary>
        /// The template is set before the first compile. The Changed subscription then recompiles
        /// after every later edit.
        /// </summary>
        void Sink_SubObjectConnected(object instance)
        {
            if (instance is ISubShaderScriptObject)
            {
                subshader = (ISubShaderScriptObject)instance;
                subshader.Changed += subshader_Changed;
                subshader.SetTemplate("DistanceField_Template.fx");
                CompileShader();
            }
        }

        /// <summary>
        /// Unsubscribing stops a detached subshader from triggering compiles on this node.
        /// </summary>
        void Sink_SubObjectDisconnected(object instance)
        {
            if (instance is ISubShaderScriptObject)
            {
                if (subshader != null)
                {
                    subshader.Changed -= subshader_Changed;
                }
                subshader = null;
            }
        }

        protected override bool StaticShader
        {
            get
            {
                return false;
            }
        }

        protected override bool CanRender
        {
            get
            {
                return subshader != null;
            }
        }

        /// <summary>
        /// The render state is pushed before the pass and popped after the draw, so the
        /// depth-stencil setting applies only to this quad.
        /// </summary>
        public override void DrawGeometry(Matrix world)
        {
            RenderContext.RenderStateStack.Push(state);

            cache.ApplyGlobals(instance, settings);
            subshader.Apply(instance);
            instance.ApplyPass(RenderContext, 0);
            quad.Draw(RenderContext);

            RenderContext.RenderStateStack.Pop();
        }

        /// <summary>
        /// The corners of the clip-space rectangle at depth 0 and depth 1 are unprojected through
        /// the inverse view-projection. Subtracting gives, for each corner, a ray from the near
        /// plane to the far plane. For example, (-1,1,0) and (-1,1,1) become the top-left near and
        /// far points, and their difference is the unnormalized top-left ray direction.
        /// </summary>
        protected override void PrepareRender()
        {
            // Both arrays are reset every frame because the loop below overwrites them with
            // world-space values.
            rfrom[0] = new Vector3(-1, 1, 0);
            rfrom[1] = new Vector3(1, 1, 0);
            rfrom[2] = new Vector3(-1, -1, 0);
            rfrom[3] = new Vector3(1, -1, 0);

            to[0] = new Vector3(-1, 1, 1);
            to[1] = new Vector3(1, 1, 1);
            to[2] = new Vector3(-1, -1, 1);
            to[3] = new Vector3(1, -1, 1);

            Matrix invvp = Matrix.Invert(settings.Camera.ViewProjection);
            for (int i = 0; i < 4; i++)
            {
                rfrom[i] = Vector3.TransformCoordinate(rfrom[i], invvp);
                to[i] = Vector3.TransformCoordinate(to[i], invvp);
                // After this line, to holds a direction rather than a point, and its length spans
                // the near-to-far distance.
                to[i] = to[i] - rfrom[i];
            }
            raysfrom.WriteData(RenderContext, rfrom);
            raysdir.WriteData(RenderContext, to);

            // The quad's input layout is built lazily against pass 0's signature on the first
            // frame, then reused.
            if (quadlayout == null)
            {
                quad.ValidateLayout(instance.GetPass(0).Description.Signature, ref quadlayout);
            }
            quad.Bind(RenderContext, quadlayout);
            material.ApplySemantic(instance);

            instance.SetBySemantic("RAYPOSITIONBUFFER", raysfrom.ShaderView);
            instance.SetBySemantic("RAYDIRBUFFER", raysdir.ShaderView);
        }

        protected override bool AutoSelectTechnique
        {
            get { return true; }
        }
    }

    /// <summary>
    /// Draws geometry produced by a connected compute object, reading positions and normals from
    /// its buffers instead of from bound vertex geometry.
    /// </summary>
    [SceneGraphNodeAttribute(Name = "Constant", Category = "Materials", SubCategory = "Deffered", SystemName = "flt.dx11.sg.dmat.buffer")]
    public class BufferMaterialNode : AbstractMaterialNode
    {
        DefferedMaterialPreset material;
        INodeParameter<float> lerp;

        protected override string EffectName
        {
            get
            {
                return "deffered.materials.RenderBuffer";
            }
        }

        protected override void OnInitialize()
        {
            Container.AddHandler<IComputeGeometryObject>(false);
            Container.Sink.SubObjectConnected += Sink_SubObjectConnected;
            Container.Sink.SubObjectDisconnected += Sink_SubObjectDisconnected;
            material = new DefferedMaterialPreset(Container);
            // The Lerp value is passed to the effect's lerpFlat variable in every PrepareRender.
            lerp = Container.CreateParameter<float>("Lerp", 0);
        }

        protected override bool CanRender
        {
            get
            {
                return compute != null;
            }
        }

        private IComputeGeometryObject compute;

        protected override bool NeedGeometry
        {
            get
            {
                return false;
            }
        }

        void Sink_SubObjectConnected(object instance)
        {
            if (instance is IComputeGeometryObject)
            {
                compute = (IComputeGeometryObject)instance;
            }
        }

        void Sink_SubObjectDisconnected(object instance)
        {
            if (instance is IComputeGeometryObject)
            {
                compute = null;
            }
        }

        /// <summary>
        /// Binds the compute geometry's position and normal buffers, then the material values, then
        /// lerpFlat.
        /// </summary>
        protected override void PrepareRender()
        {
            instance.SetBySemantic("POSITIONBUFFER", compute.Geometry.Vertices.PositionBuffer.ShaderView);
            instance.SetBySemantic("NORMALBUFFER", compute.Geometry.Vertices.NormalsBuffer.ShaderView);
            material.Apply(instance);
            instance.SetByName("lerpFlat", lerp.Value);
        }

        protected override bool AutoSelectTechnique
        {
            get { return true; }
        }

        /// <summary>
        /// The order is fixed: generate the draw call, bind the geometry as a triangle strip, apply
        /// pass 0, then draw.
        /// </summary>
        public override void DrawGeometry(Matrix world)
        {
            if (compute != null)
            {
                settings.World = world;
                settings.UpdateWorldMatrices(instance, cache);
                compute.Geometry.GenerateDrawCall(settings.RenderContext, 1);
                compute.Geometry.Bind(settings.RenderContext, SharpDX.Direct3D.PrimitiveTopology.TriangleStrip);
                instance.ApplyPass(settings.RenderContext, 0);
                compute.Geometry.Draw(settings.RenderContext);
            }
        }

        /// <summary>
        /// The base update runs first, then the compute object refreshes its geometry for this
        /// frame.
        /// </summary>
        protected override void DoUpdate(IRenderObject parent, SceneGraphSettings settings)
        {
            base.DoUpdate(parent, settings);
            if (compute != null)
            {
                compute.Update(this, settings);
            }
        }
    }

    /// <summary>
    /// Draws rope geometry with a radius function from a connected subshader, and can color ropes
    /// from a connected palette. The palette's presence and the flat-normal option are compile-time
    /// switches.
    /// </summary>
    [SceneGraphNodeAttribute(Name = "RopeSub", Category = "Materials", SubCategory = "Deffered", SystemName = "flt.dx11.sg.dmat.ropesub")]
    public class RopeSubMaterialNode : AbstractMaterialNode
    {
        IRopeGeometryObject splines;
        ISubShaderScriptObject subshader;
        SeldaVik.Core.DX11.Rendering.IColorPaletteFactory palette;

        INodeParameter<float> tessfactor;
        DefferedMaterialPreset material;

        INodeParameter<bool> flatnorm;

        protected override bool NeedGeometry
        {
            get
            {
                return false;
            }
        }

        protected override bool CanRender
        {
            get
            {
                // ShaderInstance is also required, because the effect exists only after a compile
                // with a subshader connected has succeeded.
                return splines != null  && ShaderInstance != null;
            }
        }

        protected override bool StaticShader
        {
            get
            {
                return false;
            }
        }

        protected override string EffectName
        {
            get
            {
                return "deffered.materials.Splines.spline";
            }
        }

        protected override void OnInitialize()
        {
            Container.AddHandler<ISubShaderScriptObject>(false);
            Container.AddHandler<IRopeGeometryObject>(false);
            Container.AddHandler<SeldaVik.Core.DX11.Rendering.IColorPaletteFactory>(false);
            Container.Sink.SubObjectConnected += Sink_SubObjectConnected;
            Container.Sink.SubObjectDisconnected += Sink_SubObjectDisconnected;
            // The tessellation factor is limited to 0..1 and scaled by 64 in PrepareRender, so the
            // default 0.1 sends 6.4.
            tessfactor = Container.CreateParameter<float>("Tess Factor", 0.1f).SetLimit(0, 1);
            material = new DefferedMaterialPreset(Container);
            flatnorm = Container.CreateParameter("Flat Normals", false);
            // FLAT_NORM is a compile-time macro, so toggling this parameter recompiles the effect.
            flatnorm.ValueChanged += subshader_Changed;
            // Divider, Offset and Left Only reach the effect only while a palette is connected.
            divide = Container.CreateParameter("Divider", 1);
            offset = Container.CreateParameter("Offset", 0);
            leftOnly = Container.CreateParameter("Left Only", false);
            smoothnorm = Container.CreateParameter("Smooth Norm", 0.0f);
        }

        INodeParameter<float> smoothnorm;
        INodeParameter<bool> leftOnly;

        INodeParameter<int> divide;
        INodeParameter<int> offset;

        string basecode;

        private void subshader_Changed(object sender, EventArgs e)
        {
            CompileShader();
        }

        /// <summary>
        /// Connecting a palette recompiles to switch ENABLE_PALETTE on. Connecting a subshader sets
        /// its template and then compiles.
        /// </summary>
        void Sink_SubObjectConnected(object instance)
        {
            if (instance is IRopeGeometryObject)
            {
                splines = (IRopeGeometryObject)instance;
            }
            if (instance is SeldaVik.Core.DX11.Rendering.IColorPaletteFactory)
            {
                palette = (SeldaVik.Core.DX11.Rendering.IColorPaletteFactory)instance;
                CompileShader();
            }
            if (instance is ISubShaderScriptObject)
            {
                subshader = (ISubShaderScriptObject)instance;
                subshader.Changed += subshader_Changed;
                subshader.SetTemplate("roperadius.fxh");
                CompileShader();
            }
        }

        /// <summary>
        /// Removing a palette recompiles with ENABLE_PALETTE at 0. Removing the subshader does not
        /// recompile, and CompileShader does nothing without one, so the last compiled instance is
        /// left in place.
        /// </summary>
        void Sink_SubObjectDisconnected(object instance)
        {
            if (instance is IRopeGeometryObject)
            {
                splines = null;
            }
            if (instance is ISubShaderScriptObject)
            {
                if (subshader != null)
                {
                    subshader.Changed -= subshader_Changed;
                }
                subshader = null;
            }
            if (instance is SeldaVik.Core.DX11.Rendering.IColorPaletteFactory)
            {
                palette = null;
                CompileShader();
            }
        }

        /// <summary>
        /// The base source is reloaded on every call. Nothing is compiled without a subshader.
        /// SUBSHADER is always 1, and the other macros follow the current options. For example,
        /// flat normals on with no palette gives FLAT_NORM 1 and ENABLE_PALETTE 0.
        /// </summary>
        private void CompileShader()
        {
            basecode = GetMaterialShader("deffered.materials.Splines.RopeRadius");
            if (subshader != null)
            {
                // Points the subshader's include handler at the resolved host path of the
                // RopeRadius shader before compiling.
                subshader.Handler.hostpath = ShaderManager.Instance.ResolveHostPath("deffered.materials.Splines.RopeRadius");
                var match = new ShaderMacro[]
                {
                    new ShaderMacro("SUBSHADER", "1"),
                    new ShaderMacro("FLAT_NORM",flatnorm.Value ? "1" : "0"),
                     new ShaderMacro("ENABLE_PALETTE", palette != null ? "1" : "0"),
                };
                DX11Effect effect = DX11Effect.CompileFromString(basecode, subshader.Handler, match);
                if (effect.IsCompiled)
                {
                    // As with the ray marcher, the old instance is replaced only after a
                    // successful compile, and the cache is rebuilt to match the new effect.
                    if (instance != null)
                    {
                        instance.Dispose();
                        instance = null;
                    }
                    instance = new EffectInstance(RenderContext.Device, effect);
                    subshader.Bind(instance, "", false);

                    cache = new RenderSemanticCache();
                    cache.Initialize(effect);
                }
            }
        }

        /// <summary>
        /// Applies the cached global semantics and pass 0 before drawing the rope geometry that
        /// PrepareRender bound.
        /// </summary>
        public override void DrawGeometry(Matrix world)
        {
            cache.ApplyGlobals(instance, settings);
            instance.ApplyPass(RenderContext, 0);
            splines.Ropes.Geometry.Draw(RenderContext);
        }

        /// <summary>
        /// The ropes are updated before their geometry is bound, so that the buffers passed below
        /// reflect this frame. The geometry is bound with no input layout.
        /// </summary>
        protected override void PrepareRender()
        {
            if (splines != null)
            {
                splines.Update(this, settings);
            }
            splines.Ropes.Geometry.Bind(settings.RenderContext, null);
            material.ApplySemantic(instance);

            // Example: a factor of 0.25 sends 16 to the effect.
            ShaderInstance.SetBySemantic("TESSELATIONFACTOR", tessfactor.Value * 64);
            ShaderInstance.SetBySemantic("FROMBUFFER", splines.Ropes.FromBuffer.ShaderView);
            ShaderInstance.SetBySemantic("TOBUFFER", splines.Ropes.ToBuffer.ShaderView);
            ShaderInstance.SetBySemantic("VERTEXPERROPE", splines.Ropes.VertexCountPerRope);
            ShaderInstance.SetBySemantic("CONTROLPOINTSPERROPE", splines.Ropes.ControlPointPerRope);
            ShaderInstance.SetBySemantic("NORMALSMOOTH", smoothnorm.Value);
            // These values are meaningful only with ENABLE_PALETTE compiled in, so they are set
            // only while a palette is connected.
            if (palette != null)
            {
                ShaderInstance.SetBySemantic("COLORPALETTEBUFFER", palette.Palette.Buffer.ShaderView);
                ShaderInstance.SetBySemantic("COLORCOUNT", palette.Palette.Buffer.ElementCount);
                ShaderInstance.SetBySemantic("OFFSET", offset.Value);
                ShaderInstance.SetBySemantic("DIVIDER", divide.Value);
                ShaderInstance.SetBySemantic("LEFTCOLOR", leftOnly.Value);
            }

            // Subshader parameters are applied last, after all the rope semantics.
            if (subshader != null)
            {
                subshader.Apply(ShaderInstance);
            }
        }

        protected override bool AutoSelectTechnique
        {
            get { return true; }
        }
    }

    /// <summary>
    /// Draws tessellated splines from a connected spline source, with an optional per-spline radius
    /// buffer.
    /// </summary>
    [SceneGraphNodeAttribute(Name = "SplineAA", Category = "Materials", SubCategory = "Deffered", SystemName = "flt.dx11.sg.dmat.splineaa")]
    public class SplineAAMaterialNode : AbstractMaterialNode
    {
        ISplineGeometryObject splines;

        INodeParameter<float> tessfactor;

        INodeParameter<float> radius;

        DefferedMaterialPreset material;

        protected override bool NeedGeometry
        {
            get
            {
                return false;
            }
        }

        protected override bool CanRender
        {
            get
            {
                return splines != null;
            }
        }

        protected override string EffectName
        {
            get
            {
                return "deffered.materials.Splines.SplineAA";
            }
        }

        protected override void OnInitialize()
        {
            Container.AddHandler<ISplineGeometryObject>(false);
            Container.Sink.SubObjectConnected += Sink_SubObjectConnected;
            Container.Sink.SubObjectDisconnected += Sink_SubObjectDisconnected;
            // Same 0..1 limit and scaling by 64 as the rope node. Radius defaults to 0.05.
            tessfactor = Container.CreateParameter<float>("Tess Factor", 0.1f).SetLimit(0, 1);
            radius = Container.CreateParameter<float>("Radius", 0.05f);
            material = new DefferedMaterialPreset(Container);
        }

        void Sink_SubObjectConnected(object instance)
        {
            if (instance is ISplineGeometryObject)
            {
                splines = (ISplineGeometryObject)instance;
            }
        }
        void Sink_SubObjectDisconnected(object instance)
        {
            if (instance is ISplineGeometryObject)
            {
                splines = null;
            }
        }

        public override void DrawGeometry(Matrix world)
        {
            cache.ApplyGlobals(instance, settings);
            instance.ApplyPass(RenderContext, 0);
            splines.Splines.Geometry.Draw(RenderContext);
        }

        /// <summary>
        /// The splines are updated first, so that the control-point buffer and counts bound below
        /// belong to this frame.
        /// </summary>
        protected override void PrepareRender()
        {
            if (splines != null)
            {
                splines.Update(this, settings);
            }
            splines.Splines.Geometry.Bind(settings.RenderContext, null);
            material.ApplySemantic(instance);

            ShaderInstance.SetBySemantic("TESSELATIONFACTOR", tessfactor.Value * 64);
            ShaderInstance.SetBySemantic("CONTROLPOINTSBUFFER", splines.Splines.PositionBuffer.ShaderView);
            ShaderInstance.SetBySemantic("VERTEXPERSPLINE", splines.Splines.VertexCountPerSpline);
            ShaderInstance.SetBySemantic("CONTROLPOINTSPERSPLINE", splines.Splines.ControlPointPerSpline);
            // RADIUS is set in every case, while the per-spline radius buffer is bound only when
            // the spline data reports that it uses one.
            ShaderInstance.SetBySemantic("USERADIUS", splines.Splines.UseRadius);
            ShaderInstance.SetBySemantic("RADIUS", radius.Value);
            if (splines.Splines.UseRadius)
            {
                ShaderInstance.SetBySemantic("SPLINERADIUSBUFFER", splines.Splines.RadiusBuffer.ShaderView);
            }
        }

        protected override bool AutoSelectTechnique
        {
            get { return true; }
        }
    }

    #endregion
}
