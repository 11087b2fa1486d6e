/*
 * Instanced material node that draws a compute-built mesh as point-list instances placed by a
 * particle system, position buffer or spline. It renders only when compute geometry and at least
 * one such source are connected. It keeps two variants of the effect, one plain and one compiled
 * with USE_COLOR, and DoUpdate picks between them each frame according to whether the connected
 * particle system has color enabled. PrepareRender binds the instance and vertex buffers, the
 * material values by name and the Lerp parameter. DrawGeometry then sets world matrices and issues
 * the draws, with techniques selected automatically.
 */
using EvveTo.Particles;
using System;
using SeldaVik.API.DX11;
using SeldaVik.DX11.SceneGraph;
using SeldaVik.API;
using FeralTic.DX11;
using SharpDX.Direct3D;

namespace EvveTo.Nodes.Materials
{
    [SceneGraphNode(Name = "InstancerOld", Category = "Materials", SubCategory = "Deffered Buffer", SystemName = "flt.dx11.sg.dmat.ibuffer")]
    public class InstancedBufferMaterialNode : AbstractMaterialNode
    {
        private SeldaVik.Nodes.DX11.SceneGraph.DefferedMaterialPreset material;
        
        /// <summary>
        /// Both variants come from the same effect; instance points at one of them and is swapped
        /// in DoUpdate.
        /// </summary>
        private EffectInstance standardInstance;
        private EffectInstance coloredInstance;

        /// <summary>
        /// True only while the colored variant is current, so the particle color buffer is bound
        /// only on the USE_COLOR shader.
        /// </summary>
        bool useColor = false;
        INodeParameter<float> lerp;
        private IComputeGeometryObject compute;
        private IInstancedPositionBuffer positionbuffer;
        private IParticleSystemObject particlesystem;
        private ISplineGeometryObject spline;

        protected override string EffectName
        {
            get { return "deffered.materials.RenderBufferInstanced"; }
        }

        protected override void OnInitialize()
        {
            Container.AddHandler<IComputeGeometryObject>(false);
            Container.AddHandler<IParticleSystemObject>(false);
            Container.AddHandler<IInstancedPositionBuffer>(false);
            Container.AddHandler<ISplineGeometryObject>(false);
            Container.Sink.SubObjectConnected+=new SubObjectConnectionDelegate(Sink_SubObjectConnected);
            Container.Sink.SubObjectDisconnected += new SubObjectConnectionDelegate(Sink_SubObjectDisconnected);
            material=new SeldaVik.Nodes.DX11.SceneGraph.DefferedMaterialPreset(Container);

            // Written each render into the shader variable lerpFlat; the default is 0.
            lerp = Container.CreateParameter<float>("Lerp", 0.0f);

            var colorDefine = new ShaderMacro[] { new ShaderMacro("USE_COLOR", "1") };

            // Captures the instance the base class set up, so DoUpdate can switch back to it after
            // using the colored variant.
            standardInstance = instance;
            // Variant compiled with USE_COLOR=1.
            coloredInstance = this.GetShaderWithDefine(colorDefine);
        }

        protected override bool CanRender
        {
            // Needs compute geometry plus at least one instance source; there is no fallback
            // position buffer here.
            get { return compute != null && (particlesystem != null || positionbuffer!=null || spline!=null); }
        }

        protected override bool NeedGeometry
        {
            get { return false; }
        }


        /// <summary>
        /// The checks are independent, so an object implementing several interfaces fills each
        /// matching slot.
        /// </summary>
        void Sink_SubObjectConnected(object instance)
        {
            if (instance is IComputeGeometryObject)
            {
                compute = instance as IComputeGeometryObject;
            }
            if (instance is IParticleSystemObject)
            {
                particlesystem = instance as IParticleSystemObject;
            }
            if (instance is IInstancedPositionBuffer)
            {
                positionbuffer = instance as IInstancedPositionBuffer;
            }
            if (instance is ISplineGeometryObject)
            {
                spline = instance as ISplineGeometryObject;
            }
        }
        /// <summary>
        /// Clears every slot whose interface the departing object implements.
        /// </summary>
        void Sink_SubObjectDisconnected(object instance)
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
        }

        protected override void PrepareRender()
        {

          
            // Instance positions come first from particles, then the position buffer, then the
            // spline. Particle colors are bound only when useColor is set.
            if (particlesystem != null)
            {
                instance.SetBySemantic("INSTANCEPOSITIONBUFFER", particlesystem.Particles.ReaderContext.GetShaderView(ParticleAttribute.Position));
                if (useColor)
                {
                    instance.SetBySemantic("INSTANCECOLORBUFFER", particlesystem.Particles.ReaderContext.GetShaderView(ParticleAttribute.Color));
                }
            }
            else if (positionbuffer != null)
            {
                instance.SetBySemantic("INSTANCEPOSITIONBUFFER", positionbuffer.PositionBuffer.ShaderView);
            }
            else if (spline != null)
            {
                instance.SetBySemantic("INSTANCEPOSITIONBUFFER", spline.Splines.PositionBuffer.ShaderView);
            }

            // Vertex positions and normals always come from the compute geometry.
            instance.SetBySemantic("POSITIONBUFFER", compute.Geometry.Vertices.PositionBuffer.ShaderView);
            instance.SetBySemantic("NORMALBUFFER", compute.Geometry.Vertices.NormalsBuffer.ShaderView);

            // Material values are set by variable name (cAmb, roughness, reflectivity, invnorm),
            // not by semantic.
            material.Apply(instance);
            instance.SetByName("lerpFlat", lerp.Value);
        }

        protected override bool AutoSelectTechnique
        {
            get { return true; }
        }

        /// <summary>
        /// Each connected source gets its own GenerateDrawCall with that source's count, a
        /// point-list bind, pass 0 and a draw.
        /// </summary>
        public override void DrawGeometry(SharpDX.Matrix world)
        {
            if (compute != null)
            {
                settings.World = world;
                settings.UpdateWorldMatrices(instance, cache);

                if (particlesystem != null)
                {
                    compute.Geometry.GenerateDrawCall(settings.RenderContext, particlesystem.Particles.ReaderContext.ParticleCount);
                    compute.Geometry.Bind(settings.RenderContext, PrimitiveTopology.PointList);
                    instance.ApplyPass(settings.RenderContext, 0);
                    compute.Geometry.Draw(settings.RenderContext);
                }
                if (positionbuffer != null)
                {
                    compute.Geometry.GenerateDrawCall(settings.RenderContext, positionbuffer.PositionBuffer.ElementCount);
                    compute.Geometry.Bind(settings.RenderContext, PrimitiveTopology.PointList);
                    instance.ApplyPass(settings.RenderContext, 0);
                    compute.Geometry.Draw(settings.RenderContext);
                }
                if (spline != null)
                {
                   var sp=spline;
                    compute.Geometry.GenerateDrawCall(settings.RenderContext, sp.Splines.PositionBuffer.ElementCount);
                    compute.Geometry.Bind(settings.RenderContext, PrimitiveTopology.PointList);
                    instance.ApplyPass(settings.RenderContext, 0);
                    compute.Geometry.Draw(settings.RenderContext);
                }
            }
        }


        protected override void DoUpdate(SeldaVik.DX11.Interfaces.IRenderObject parent, SeldaVik.DX11.SceneGraph.SceneGraphSettings settings)
        {
            base.DoUpdate(parent, settings);
            if(compute!=null)
                compute.Update(this, settings);
            if (particlesystem != null)
                particlesystem.Update(this, settings);
            if(positionbuffer!=null)
                positionbuffer.Update(this, settings);
         
            if (spline != null)
                spline.Update(this, settings);

            // Resets to the plain variant every frame and switches to the colored one only when a
            // particle system is connected with EnableColor. Disconnecting the particle system
            // therefore falls back to plain on the next update.
            instance = standardInstance;
            useColor = false;
            if (particlesystem != null)
            {
                if (particlesystem.Particles.Properties.EnableColor)
                {
                    instance = coloredInstance;
                    useColor = true;
                }
            }
        }
    }
}
