/*
 * Draws the geometry of a connected compute-geometry object as a deferred material. The geometry
 * is instanced over positions from one of four sources: a particle system, a position buffer, a
 * spline set, or a one-entry zero buffer. OnInitialize registers the accepted sub-object
 * interfaces and builds a shader whose displacement include lines are swapped for generated
 * functions. Every compile replaces the effect instance and the settings binder. The sink events
 * fill or clear one field per interface. PrepareRender, DrawGeometry and DoUpdate test those
 * fields in the same order, so the position buffer handed to the shader matches the instance count
 * of the draw call.
 */
using System;
using SeldaVik.API.DX11;
using SeldaVik.DX11.SceneGraph;
using SeldaVik.Core.DX11;
using SeldaVik.Core.DX11.Interfaces;
using FeralTic.DX11;
using FeralTic.DX11.Resources;
using SharpDX;
using SharpDX.Direct3D11;
using SharpDX.Direct3D;

namespace EvveTo.Nodes.Materials
{
    [SceneGraphNode(Name="LinkShader", Category="Materials", SubCategory="Deffered", SystemName= "flt.dx11.sg.dmat.linkshader")]
    public class LinkShaderMaterialNode : AbstractMaterialNode
    {
        /// <summary>
        /// Deferred material preset whose semantics are applied to the instance in PrepareRender.
        /// </summary>
        private SeldaVik.Nodes.DX11.SceneGraph.DefferedMaterialPreset material;
        private SeldaVik.API.INodeParameter<bool> flatnorm;
        /// <summary>
        /// Builds and recompiles the effect; its Compiled event is what sets instance and
        /// settingsBinder.
        /// </summary>
        private MultiFunctionHandler<IHandlerElement> shaderCode;
        private IComputeGeometryObject compute;
        private IInstancedPositionBuffer positionbuffer;
        private IParticleSystemObject particlesystem;
        private ISplineGeometryObject spline;
        private IPixelMaterialObject pixelMaterial;
        /// <summary>
        /// Holds a single zero vector and is the fallback instance position buffer when no position
        /// source is connected.
        /// </summary>
        private DX11StructuredBuffer identityBuffer;

        protected override string EffectName
        {
            get { return "deffered.materials.BufferInstanced"; }
        }

        protected override void OnInitialize()
        {
            // Registers the five sub-object interfaces this node accepts; the connect and
            // disconnect handlers below store or clear the matching objects.
            Container.AddHandler<IComputeGeometryObject>(false);
            Container.AddHandler<IParticleSystemObject>(false);
            Container.AddHandler<IInstancedPositionBuffer>(false);
            Container.AddHandler<ISplineGeometryObject>(false);
            Container.AddHandler<IPixelMaterialObject>(false);

            Container.Sink.SubObjectConnected += new SubObjectConnectionDelegate(Sink_SubObjectConnected);
            Container.Sink.SubObjectDisconnected += new SubObjectConnectionDelegate(Sink_SubObjectDisconnected);

            material = new SeldaVik.Nodes.DX11.SceneGraph.DefferedMaterialPreset(Container);
            flatnorm = Container.CreateParameter("Flat Normals", false);
            flatnorm.ValueChanged += new EventHandler(flatnorm_ValueChanged);
            shaderCode = new MultiFunctionHandler<IHandlerElement>();
            shaderCode.Compiled += new EventHandler(shaderCode_Compiled);
            // Each element replaces an include line in the effect code with the name of the
            // function its builder generates, so the text #include <displaceVertex.fxh> becomes
            // that function's name.
            shaderCode.Initialize(Container, EffectName, new IHandlerElement[]{
                new MultiHandlerElement<DisplaceVertexBuilder>(Container, 
                    "DISPLACE_VERTEX",
                    (code, func) => code.Replace("#include <" + "displaceVertex.fxh" + ">", func.FunctionName)),

                new MultiHandlerElement<DisplaceInstanceBuilder>(Container, 
                    "DISPLACE_INSTANCE",
                    (code, func) => code.Replace("#include <" + "displaceInstance.fxh" + ">", func.FunctionName)),
            });
            // The macro is set before ForceRebuild, so the first build already has
            // CUSTOM_PIXELSHADER defined as 1.
            shaderCode.SetMacros(new ShaderMacro("CUSTOM_PIXELSHADER", 1));

            // One zero position, paired with an instance count of 1 in DrawGeometry, so the
            // geometry is drawn once when nothing supplies positions.
            Vector3[] Ident = new Vector3[] { Vector3.Zero };
            identityBuffer = DX11StructuredBuffer.CreateImmutable<Vector3>(base.RenderDevice, Ident);

            // Runs last so the first compile sees both handler elements and the macro; its
            // Compiled event provides the instance the render methods use.
            shaderCode.ForceRebuild();
        }

        private void PushMacros()
        {
        }

        private void flatnorm_ValueChanged(object sender, EventArgs e)
        {
            PushMacros();
        }

        private void shaderCode_Compiled(object sender, EventArgs e)
        {
            // Each compile yields a new shader instance, so the binder is recreated to point at
            // it.
            instance = shaderCode.ShaderInstance;
            settingsBinder = new SceneGraphSettingsBinder(instance);
        }

        protected override bool CanRender
        {
            // Only the compute object is required; PrepareRender and DrawGeometry read its
            // geometry buffers without a null check.
            get { return compute != null; }
        }

        protected override bool NeedGeometry
        {
            get { return false; }
        }

        protected override bool StaticShader
        {
            get { return false; }
        }

        /// <summary>
        /// The checks are independent rather than else-if, so one object implementing several of
        /// these interfaces fills every matching field.
        /// </summary>
        private void Sink_SubObjectConnected(object instance)
        {
            if (instance is IComputeGeometryObject)
            {
                this.compute = (IComputeGeometryObject)instance;
            }
            if (instance is IParticleSystemObject)
            {
                this.particlesystem = (IParticleSystemObject)instance;
            }
            if (instance is IInstancedPositionBuffer)
            {
                this.positionbuffer = (IInstancedPositionBuffer)instance;
            }
            if (instance is ISplineGeometryObject)
            {
                spline = (ISplineGeometryObject)instance;
            }
            if (instance is IPixelMaterialObject)
            {
                this.pixelMaterial = (IPixelMaterialObject)instance;
                this.PushMacros();
            }
        }

        /// <summary>
        /// Clears each field whose interface the disconnected object implements.
        /// </summary>
        private void Sink_SubObjectDisconnected(object instance)
        {
            if (instance is IComputeGeometryObject)
            {
                this.compute = null;
            }
            if (instance is IParticleSystemObject)
            {
                this.particlesystem = null;
            }
            if (instance is IInstancedPositionBuffer)
            {
                this.positionbuffer = null;
            }
            if (instance is ISplineGeometryObject)
            {
                spline =null;
            }
            if (instance is IPixelMaterialObject)
            {
                this.pixelMaterial = null;
                this.PushMacros();
            }
        }


        protected override void PrepareRender(SceneGraphSettings settings)
        {
            // Precedence is particles, then position buffer, then spline, then the identity
            // buffer; DrawGeometry picks its instance count in the same order, so both must change
            // together.
            if (this.particlesystem != null)
            {
                this.instance.SetBySemantic("INSTANCEPOSITIONBUFFER", this.particlesystem.Particles.GetShaderView(EvveTo.Particles.ParticleAttribute.Position));
            }
            else if (this.positionbuffer != null)
            {
                this.instance.SetBySemantic("INSTANCEPOSITIONBUFFER", this.positionbuffer.PositionBuffer.ShaderView);
            }
            else if (spline != null)
            {
                this.instance.SetBySemantic("INSTANCEPOSITIONBUFFER", spline.Splines.Position);
            }
            else
            {
                this.instance.SetBySemantic("INSTANCEPOSITIONBUFFER", this.identityBuffer.ShaderView);
            }


            // Vertex positions and normals always come from the compute object's geometry,
            // whatever the instance source.
            this.instance.SetBySemantic("POSITIONBUFFER", this.compute.Geometry.Vertices.PositionBuffer.ShaderView);

            this.instance.SetBySemantic("NORMALBUFFER", this.compute.Geometry.Vertices.NormalsBuffer.ShaderView);

            this.material.ApplySemantic(this.instance);

            shaderCode.Apply(this.compute.Geometry);
        }

        /// <summary>
        /// Techniques are chosen by hand in Apply, per render hint.
        /// </summary>
        protected override bool AutoSelectTechnique
        {
            get { return false; }
        }

        /// <summary>
        /// Applies the ApplyVertex pass first, then exactly one of shadow, pixel material, forward
        /// or deferred; with any other render hint only the vertex pass is applied.
        /// </summary>
        private void Apply(SceneGraphSettings settings, RenderContext context)
        {
            this.instance.SelectTechnique("ApplyVertex");
            this.instance.ApplyPass(context, 0);


            // Shadow passes use the shadow technique only and skip the pixel material or forward
            // and deferred choice below.
            if (settings.RenderHint == eRenderHint.Shadow || settings.RenderHint == eRenderHint.ShadowOutput)
            {
                this.instance.SelectTechnique("RenderShadow");
                this.instance.ApplyPass(context, 0);

            }
            else if (pixelMaterial != null)
            {
                // A connected pixel material is bound in place of the RenderForward or RenderMRT
                // technique, for either hint.
                pixelMaterial.Bind(context);
            }
            else {
                if (settings.RenderHint == eRenderHint.Forward)
                {
                    this.instance.SelectTechnique("RenderForward");
                    this.instance.ApplyPass(context, 0);
                }
                if (settings.RenderHint == eRenderHint.Deffered)
                {
                    this.instance.SelectTechnique("RenderMRT");
                    this.instance.ApplyPass(context, 0);

                }
            }
        }

        /// <summary>
        /// Does nothing without a compute object. Each branch sets the instance count, binds the
        /// geometry as a triangle list, applies the passes and draws, in that order.
        /// </summary>
        public override void DrawGeometry(SceneGraphSettings settings, Matrix world, int index)
        {
            if (this.compute != null)
            {

                settings.ApplyWorldMatrix(world, false);
                this.settingsBinder.ApplyWorld(settings);

                if (this.particlesystem != null)
                {
                    // With particles, the draw call is built from the particle system's emit data
                    // buffer with the argument 4 rather than a fixed count.
                    this.compute.Geometry.GenerateDrawCall(settings.RenderContext, this.particlesystem.Particles.EmitDataBuffer, 4);
                    this.compute.Geometry.Bind(settings.RenderContext, PrimitiveTopology.TriangleList);
                    this.Apply(settings, settings.RenderContext);
                    this.compute.Geometry.Draw(settings.RenderContext);
                }
                else if (this.positionbuffer != null)
                {
                    this.compute.Geometry.GenerateDrawCall(settings.RenderContext, this.positionbuffer.PositionBuffer.ElementCount);
                    this.compute.Geometry.Bind(settings.RenderContext, PrimitiveTopology.TriangleList);
                    this.Apply(settings, settings.RenderContext);
                    this.compute.Geometry.Draw(settings.RenderContext);
                }
                else if (spline != null)
                {
                    ISplineGeometryObject sp = spline;

                    // One instance per control point; for example 8 control points on 10 splines
                    // gives 80 instances.
                    this.compute.Geometry.GenerateDrawCall(settings.RenderContext, sp.Splines.ControlPointPerSpline * sp.Splines.SplineCount);
                    this.compute.Geometry.Bind(settings.RenderContext, PrimitiveTopology.TriangleList);
                    this.Apply(settings, settings.RenderContext);
                    this.compute.Geometry.Draw(settings.RenderContext);
                }
                else
                {
                    // One instance, matching the single entry of the identity buffer.
                    this.compute.Geometry.GenerateDrawCall(settings.RenderContext, 1);
                    this.compute.Geometry.Bind(settings.RenderContext, PrimitiveTopology.TriangleList);
                    this.Apply(settings, settings.RenderContext);
                    this.compute.Geometry.Draw(settings.RenderContext);
                }
            }

        }

        /// <summary>
        /// Updates the base first, then every connected sub-object with this node as parent, so
        /// their buffers are current before drawing.
        /// </summary>
        protected override void DoUpdate(SeldaVik.DX11.Interfaces.IRenderObject parent, SceneGraphSettings settings)
        {
            base.DoUpdate(parent, settings);
            if (this.compute != null)
            {
                this.compute.Update(this, settings);
            }
            if (this.particlesystem != null)
            {
                this.particlesystem.Update(this, settings);
            }
            if (this.positionbuffer != null)
            {
                this.positionbuffer.Update(this, settings);
            }
            if (this.spline != null)
            {
                this.spline.Update(this, settings);
            }
            if (this.pixelMaterial != null)
            {
                this.pixelMaterial.Update();
            }
        }
    }
}
