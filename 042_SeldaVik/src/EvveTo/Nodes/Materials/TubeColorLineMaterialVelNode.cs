/*
 * A deferred tube material that draws particles as tube segments coloured per particle and driven
 * by their velocity data. It needs a connected particle system that has a Color attribute. The
 * particle system is tracked through the container sink's connect and disconnect events.
 * PrepareRender binds the position, velocity and colour buffers and the edge, radius and
 * velocity-scale parameters, plus an optional size buffer and then the surface preset.
 * DrawGeometry applies the world matrix and pass 0 and draws through the particles' NullDrawer.
 * The technique is chosen automatically rather than by an override.
 */
using SharpDX;
using SeldaVik;
using SeldaVik.API;
using SeldaVik.API.DX11;
using SeldaVik.DX11.SceneGraph;
using FeralTic;
using EvveTo.Particles;
using SeldaVik.Nodes.DX11.SceneGraph;

namespace EvveTo.Nodes.Materials
{
    [SceneGraphNode(Name = "TubeColorVel", Category = "Materials", SubCategory = "Deffered", SystemName = "flt.dx11.sg.dmat.tubecolorvelocity")]
    public class TubeColorLineMaterialVelNode : AbstractMaterialNode
    {
        private DefferedMaterialPreset material;

        private INodeParameter<float> lerp; 
        private INodeParameter<float> minedge; 
        private INodeParameter<float> maxedge; 
        private INodeParameter<float> radius;
        private INodeParameter<float> vscale; 
        private INodeParameter<float> radiusFactor;

        /// <summary>
        /// Set and cleared only by the sink event handlers; null means that no particle system is
        /// connected.
        /// </summary>
        private IParticleSystemObject paticles;

        protected override string EffectName
        {
            get { return "deffered.materials.TubeLineVelocityColor"; }
        }

        /// <summary>
        /// Requires the Color attribute because PrepareRender binds the colour view without
        /// checking for it.
        /// </summary>
        protected override bool CanRender
        {
            get { return paticles != null && paticles.Particles.ReaderContext.HasAttribute(ParticleAttribute.Color); }
        }

        protected override bool NeedGeometry
        {
            get { return false; }
        }

        protected override void OnInitialize()
        {
            this.Container.AddHandler<IParticleSystemObject>(false);
            this.Container.Sink.SubObjectConnected += new SubObjectConnectionDelegate(Sink_SubObjectConnected);
            this.Container.Sink.SubObjectDisconnected += new SubObjectConnectionDelegate(Sink_SubObjectDisconnected);

            material = new DefferedMaterialPreset(this.Container);


            // Defaults: Lerp 0, edge range 0 to 1, radius 0.05, velocity scale 0.05 and radius
            // factor 1.
            lerp = this.Container.CreateParameter<float>("Lerp", 0f);
            minedge = this.Container.CreateParameter<float>("Min Edge", 0f);
            maxedge = this.Container.CreateParameter<float>("Max Edge", 1f);
            radius = this.Container.CreateParameter<float>("Radius", 0.05f);
            vscale = this.Container.CreateParameter<float>("VelocityScale", 0.05f);
            radiusFactor = this.Container.CreateParameter<float>("Radius Factor", 1f);
        }

        private void Sink_SubObjectConnected(object instance)
        {
            if (instance is IParticleSystemObject)
            {
                paticles = (IParticleSystemObject)instance;
            }
        }

        private void Sink_SubObjectDisconnected(object instance)
        {
            if (instance is IParticleSystemObject)
            {
                paticles = null;
            }
        }

        protected override void PrepareRender()
        {
            ParticleReaderContext pcontext = paticles.Particles.ReaderContext;
            instance.SetBySemantic("POSITIONBUFFER", pcontext.GetShaderView(ParticleAttribute.Position));

            instance.SetBySemantic("VELOCITYBUFFER", pcontext.GetShaderView(ParticleAttribute.Velocity));
            instance.SetBySemantic("COLORBUFFER", pcontext.GetShaderView(ParticleAttribute.Color));   
            
            // Unlike the other values, lerp is set by variable name (lerpFlat) rather than by
            // semantic.
            instance.SetByName("lerpFlat", lerp.Value);
            instance.SetBySemantic("MINEDGELENGTH", minedge.Value);
            instance.SetBySemantic("MAXEDGELENGTH", maxedge.Value);
            instance.SetBySemantic("RADIUS", radius.Value);
            instance.SetBySemantic("VELOCITYSCALE", vscale.Value);

            // RADIUSFACTOR is sent as 0 when there is no size buffer, so the Radius Factor
            // parameter takes effect only when particles carry Size; for example, with Size
            // present and the default factor, 1.0 is sent.
            if (pcontext.HasAttribute(ParticleAttribute.Size))
            {
                instance.SetBySemantic("SIZEBUFFER", pcontext.GetShaderView(ParticleAttribute.Size));
                instance.SetBySemantic("RADIUSFACTOR", radiusFactor.Value);
            }
            else
            {
                instance.SetBySemantic("RADIUSFACTOR", 0.0f);
            }

            // The surface preset is applied last, after all the particle buffers and tube
            // parameters are set.
            material.Apply(instance); // Set surface properties
        }

        protected override bool AutoSelectTechnique
        {
            get { return true; }
        }

        /// <summary>
        /// Returns early without a particle system, even though CanRender also checks this.
        /// </summary>
        public override void DrawGeometry(Matrix world)
        {
            if (paticles == null)
            {
                return;
            }
            
            settings.ApplyWorldMatrix(world);
            settings.UpdateWorldMatrices(instance, cache);

            // The NullDrawer is bound to settings.RenderContext, while the pass is applied to the
            // node's RenderContext.
            paticles.Particles.ReaderContext.NullDrawer.Bind(settings.RenderContext);
            
            instance.ApplyPass(RenderContext, 0);
            paticles.Particles.ReaderContext.NullDrawer.Draw(settings.RenderContext);
        }

        /// <summary>
        /// The base update runs first, then the connected particle system, if any, is updated.
        /// </summary>
        protected override void DoUpdate(SeldaVik.DX11.Interfaces.IRenderObject parent, SceneGraphSettings settings)
        {
            base.DoUpdate(parent, settings);
            if (paticles != null)
            {
                paticles.Update(this, settings);
            }
        }
    }
}
