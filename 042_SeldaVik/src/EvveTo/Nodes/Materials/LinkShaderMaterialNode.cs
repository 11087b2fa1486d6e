/*
 * Deferred material node that draws a compute-generated mesh as points. The mesh is instanced over
 * positions from a particle system, an instanced position buffer, a spline, or a single zero
 * position. Its effect is not static: OnInitialize builds a MultiFunctionHandler that splices
 * connected displacement functions into the effect source, and each compile hands the new instance
 * and semantic cache to the base class. Connection events fill one field per input type, and
 * CanRender keeps the base OnRender from running until a compute geometry is connected.
 * PrepareRender binds the instance and vertex buffers, and DrawGeometry issues a draw whose
 * instance count matches the buffer bound there.
 */
using EvveTo.Particles;
using EvveTo.Nodes.Materials;
using FeralTic.DX11;
using FeralTic.DX11.Resources;
using SeldaVik.API;
using SeldaVik.API.DX11;
using SeldaVik.Core.DX11;
using SeldaVik.Core.DX11.Interfaces;
using SeldaVik.Nodes.DX11.SceneGraph;
using SeldaVik.DX11;
using SeldaVik.DX11.Interfaces;
using SeldaVik.DX11.SceneGraph;
using SharpDX;
using SharpDX.D3DCompiler;
using SharpDX.Direct3D;
using SharpDX.Direct3D11;
using System;

namespace EvveTo.Nodes.Materials
{
    [SceneGraphNode(Name = "LinkShader", Category = "Materials", SubCategory = "Deffered", SystemName = "flt.dx11.sg.dmat.linkshader")]
    public class LinkShaderMaterialNode : AbstractMaterialNode
    {
        DefferedMaterialPreset material;

        INodeParameter<bool> flatnorm;

        MultiFunctionHandler<IHandlerElement> shaderCode;

        IComputeGeometryObject compute;

        IInstancedPositionBuffer positionbuffer;
        IParticleSystemObject particlesystem;
        ISplineGeometryObject spline;

        IPixelMaterialObject pixelMaterial;

        protected override string EffectName
        {
            get { return "deffered.materials.BufferInstanced"; }
        }

        protected override void OnInitialize()
        {
            // These registrations add to the geometry and controller inputs that the base class
            // registered in Initialized.
            Container.AddHandler<IComputeGeometryObject>(false);
            Container.AddHandler<IParticleSystemObject>(false);
            Container.AddHandler<IInstancedPositionBuffer>(false);
            Container.AddHandler<ISplineGeometryObject>(false);
            Container.AddHandler<IPixelMaterialObject>(false);

            // The base class's own connection handlers stay subscribed as well, so each connection
            // runs both sets of handlers.
            Container.Sink.SubObjectConnected += Sink_SubObjectConnected;
            Container.Sink.SubObjectDisconnected += Sink_SubObjectDisconnected;

            material = new DefferedMaterialPreset(this.Container);

            flatnorm = Container.CreateParameter<bool>("Flat Normals", false);
            flatnorm.ValueChanged += new EventHandler(flatnorm_ValueChanged);

            shaderCode = new MultiFunctionHandler<IHandlerElement>();
            shaderCode.Compiled += new EventHandler(shaderCode_Compiled);
            // Each element ties a macro name to a builder. On rebuild, the placeholder include
            // line in the effect code is replaced by the builder's function name; for example,
            // "#include <displaceVertex.fxh>" becomes the name of the connected vertex
            // displacement function.
            shaderCode.Initialize(this.Container, this.EffectName, new IHandlerElement[] { 
                    new MultiHandlerElement<DisplaceVertexBuilder>(this.Container, "DISPLACE_VERTEX", 
                        (code,func) => code.Replace("#include <displaceVertex.fxh>", func.FunctionName) ),

                    new MultiHandlerElement<DisplaceInstanceBuilder>(this.Container, "DISPLACE_INSTANCE", 
                        (code,func) => code.Replace("#include <displaceInstance.fxh>", func.FunctionName) ), });


            // CUSTOM_PIXELSHADER is defined as "1" for the builds of this node.
            shaderCode.SetMacros(new ShaderMacro("CUSTOM_PIXELSHADER", "1"));



            // One-element buffer holding (0,0,0). It is bound as the instance positions when no
            // other source is connected, and DrawGeometry pairs it with an instance count of 1.
            var vectors = new Vector3[] { Vector3.Zero };
            identityBuffer = DX11StructuredBuffer.CreateImmutable<Vector3>(this.RenderDevice, vectors);

            // Requests a first build. Only the Compiled handler assigns instance, and until it
            // does, the base OnRender returns early.
            shaderCode.ForceRebuild();
        }

        /// <summary>
        /// The cache is re-initialized only when the effect compiled, but instance is taken from
        /// the handler either way.
        /// </summary>
        void shaderCode_Compiled(object sender, EventArgs e)
        {
            if (shaderCode.Effect.IsCompiled)
            {
                cache.Initialize(shaderCode.Effect);
            }

            instance = shaderCode.ShaderInstance;
        }

        /// <summary>
        /// Because the base OnRender returns when this is false, PrepareRender and DrawGeometry can
        /// dereference compute without checking it.
        /// </summary>
        protected override bool CanRender
        {
            get { return this.compute != null; }
        }

        /// <summary>
        /// Since no base geometry is needed, the base OnRender binds nothing and leaves layout
        /// unused; all input assembly happens in DrawGeometry.
        /// </summary>
        protected override bool NeedGeometry { get { return false; } }

        protected override bool StaticShader
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// Independent checks let one object fill several slots. Connecting or disconnecting a
        /// pixel material also calls PushMacros.
        /// </summary>
        private void Sink_SubObjectConnected(object instance)
        {
            if (instance is IComputeGeometryObject)
            {
                compute = (IComputeGeometryObject)instance;
            }

            if (instance is IParticleSystemObject)
            {
                particlesystem = (IParticleSystemObject)instance;
            }

            if (instance is IInstancedPositionBuffer)
            {
                positionbuffer = (IInstancedPositionBuffer)instance;
            }

            if (instance is ISplineGeometryObject)
            {
                spline = (ISplineGeometryObject)instance;
            }

            if (instance is IPixelMaterialObject)
            {
                pixelMaterial = (IPixelMaterialObject)instance;

                PushMacros();
            }
        }

        /// <summary>
        /// Each slot is cleared by the type of the disconnected object, mirroring the connect
        /// handler.
        /// </summary>
        private void Sink_SubObjectDisconnected(object instance)
        {
            if (instance is IComputeGeometryObject)
            {
                compute = null;
            }

            if (instance is IParticleSystemObject)
            {
                particlesystem = null;
            }

            if (instance is IInstancedPositionBuffer)
            {
                positionbuffer = null;
            }

            if (instance is ISplineGeometryObject)
            {
                spline = null;
            }

            if (instance is IPixelMaterialObject)
            {
                pixelMaterial = null;

                PushMacros();

            }
        }

        DX11StructuredBuffer identityBuffer;

        /// <summary>
        /// The order here (particle system, then position buffer, then spline, then identity) is
        /// the same as in DrawGeometry, so the bound instance buffer and the instance count always
        /// come from the same source.
        /// </summary>
        protected override void PrepareRender()
        {

            if (particlesystem != null)
            {
                instance.SetBySemantic("INSTANCEPOSITIONBUFFER", particlesystem.Particles.ReaderContext.GetShaderView(ParticleAttribute.Position));
            }
            else if (positionbuffer != null)
            {
                instance.SetBySemantic("INSTANCEPOSITIONBUFFER", positionbuffer.PositionBuffer.ShaderView);
            }
            else if (spline != null)
            {
                instance.SetBySemantic("INSTANCEPOSITIONBUFFER", spline.Splines.PositionBuffer.ShaderView);
            }
            else
            {
                instance.SetBySemantic("INSTANCEPOSITIONBUFFER", identityBuffer.ShaderView);
            }

            // Mesh positions and normals come from the vertex buffers of the compute geometry,
            // bound by semantic as shader views.
            instance.SetBySemantic("POSITIONBUFFER", compute.Geometry.Vertices.PositionBuffer.ShaderView);
            instance.SetBySemantic("NORMALBUFFER", compute.Geometry.Vertices.NormalsBuffer.ShaderView);

            material.ApplySemantic(instance);

            shaderCode.Apply();
        }

        void flatnorm_ValueChanged(object sender, EventArgs e)
        {
            PushMacros();
        }

        void PushMacros()
        {
        }


        protected override bool AutoSelectTechnique
        {
            get { return false; }
        }

        /// <summary>
        /// Pass 0 of ApplyVertex is applied first, then the pass for the render hint. If the hint
        /// is not Shadow, Forward or MRT and no pixel material is connected, only the vertex pass
        /// is applied.
        /// </summary>
        private void Apply(SceneGraphSettings settings,RenderContext context)
        {
            instance.SelectTechnique("ApplyVertex");
            instance.ApplyPass(context, 0);

            if (settings.RenderHint==eRenderHint.Shadow)
            {
                instance.SelectTechnique("RenderShadow");
                instance.ApplyPass(context, 0);
            }
            // A connected pixel material binds in place of the forward and deferred passes; shadow
            // passes use the shadow technique only.
            else if (pixelMaterial != null)
            {
                pixelMaterial.Bind(context);
            }
            else
            {
                if (settings.RenderHint == eRenderHint.Forward)
                {
                    instance.SelectTechnique("RenderForward");
                    instance.ApplyPass(context, 0);
                }

                if (settings.RenderHint == eRenderHint.MRT)
                {
                    instance.SelectTechnique("RenderMRT");
                    instance.ApplyPass(context, 0);
                }
            }
        }

        /// <summary>
        /// Each branch generates the draw call, binds as a point list, applies the passes and
        /// draws, in that order. For example, a particle system with 500 particles gives
        /// GenerateDrawCall a count of 500; with no instance source, the count is 1, matching the
        /// one-element identity buffer.
        /// </summary>
        public override void DrawGeometry(Matrix world)
        {
            if (compute != null)
            {

                settings.World = world;
                settings.UpdateWorldMatrices(instance, cache);


                if (particlesystem != null)
                {
                    compute.Geometry.GenerateDrawCall(settings.RenderContext, particlesystem.Particles.ReaderContext.ParticleCount);
                    compute.Geometry.Bind(settings.RenderContext, PrimitiveTopology.PointList);
                    Apply(settings, settings.RenderContext);
                    compute.Geometry.Draw(settings.RenderContext);
                }
                else if (positionbuffer != null)
                {
                    compute.Geometry.GenerateDrawCall(settings.RenderContext, positionbuffer.PositionBuffer.ElementCount);
                    compute.Geometry.Bind(settings.RenderContext, PrimitiveTopology.PointList);
                    Apply(settings, settings.RenderContext);
                    compute.Geometry.Draw(settings.RenderContext);
                }
                else if (spline != null)
                {
                    // The local copy keeps the spline used for the count fixed within this branch.
                    var spl = spline;
                    compute.Geometry.GenerateDrawCall(settings.RenderContext, spl.Splines.PositionBuffer.ElementCount);
                    compute.Geometry.Bind(settings.RenderContext, PrimitiveTopology.PointList);
                    Apply(settings, settings.RenderContext);
                    compute.Geometry.Draw(settings.RenderContext);
                }
                else
                {
                    compute.Geometry.GenerateDrawCall(settings.RenderContext, 1);
                    compute.Geometry.Bind(settings.RenderContext, PrimitiveTopology.PointList);
                    Apply(settings, settings.RenderContext);
                    compute.Geometry.Draw(settings.RenderContext);
                }

            }
        }

        /// <summary>
        /// Every connected input, including the compute geometry and the pixel material, is updated
        /// after the base hook.
        /// </summary>
        protected override void DoUpdate(IRenderObject parent, SceneGraphSettings settings)
        {
            base.DoUpdate(parent, settings);

            if (compute != null)
            {
                compute.Update(this, settings);
            }

            if (particlesystem != null)
            {
                particlesystem.Update(this, settings);
            }

            if (positionbuffer != null)
            {
                positionbuffer.Update(this, settings);
            }

            if (spline != null)
            {
                spline.Update(this, settings);
            }

            if (pixelMaterial != null)
            {
                pixelMaterial.Update();
            }
        }


    }
}
