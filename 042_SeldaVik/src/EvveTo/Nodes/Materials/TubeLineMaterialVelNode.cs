/*
 * Material node that draws a connected particle system as tubes shaded by velocity, using a
 * deferred effect. A particle system attached through the container's sink is kept in a field, and
 * CanRender stays false until one is present. Each frame DoUpdate advances that particle system.
 * PrepareRender binds its position and velocity buffers, the five float parameters and the
 * deferred material preset to the effect instance. DrawGeometry then draws through the particle
 * reader's NullDrawer with pass 0.
 */
using EvveTo.Particles;
using FeralTic;
using FeralTic.DX11;
using FeralTic.DX11.Resources;
using SeldaVik.API.DX11;
using SeldaVik.DX11.SceneGraph;
using SeldaVik.Nodes.DX11.SceneGraph;

namespace EvveTo.Nodes.Materials
{
    [SceneGraphNode(Name = "TubeVelocity", Category = "Materials", SubCategory="Deffered", SystemName = "flt.dx11.sg.dmat.tubevelocity")]
    public class TubeLineMaterialVelNode : AbstractMaterialNode
    {
        /// <summary>
        /// Deferred material preset built on the same container; its values are written to the
        /// effect instance at the end of PrepareRender.
        /// </summary>
        private DefferedMaterialPreset material;

        private SeldaVik.API.INodeParameter<float> lerp;
        private SeldaVik.API.INodeParameter<float> minedge;
        private SeldaVik.API.INodeParameter<float> maxedge;
        private SeldaVik.API.INodeParameter<float> radius;
        private SeldaVik.API.INodeParameter<float> vscale;

        /// <summary>
        /// Connected particle system, or null when none is attached; the render and update paths
        /// all read it.
        /// </summary>
        private IParticleSystemObject paticles;

        protected override string EffectName
        {
            get { return "deffered.materials.TubeLineVelocity"; }
        }

        protected override bool CanRender
        {
            get { return this.paticles != null; }
        }
        /// <summary>
        /// No input geometry is needed, because DrawGeometry draws through the particle reader's
        /// NullDrawer.
        /// </summary>
        protected override bool NeedGeometry
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// Registers the particle handler and hooks the sink events before creating parameters;
        /// defaults are Lerp 0, Min Edge 0, Max Edge 1, Radius 0.05 and VelocityScale 0.05.
        /// </summary>
        protected override void OnInitialize()
        {
            this.Container.AddHandler<IParticleSystemObject>(false);
            this.Container.Sink.SubObjectConnected += Sink_SubObjectConnected;
            this.Container.Sink.SubObjectDisconnected += Sink_SubObjectDisconnected;
            this.material = new DefferedMaterialPreset(this.Container);
            this.lerp = Container.CreateParameter<float>("Lerp", 0);
            this.minedge = this.Container.CreateParameter<float>("Min Edge", 0);
            this.maxedge = this.Container.CreateParameter<float>("Max Edge", 1);
            this.radius = this.Container.CreateParameter<float>("Radius", 0.05f);
            this.vscale = this.Container.CreateParameter<float>("VelocityScale", 0.05f);
        }

        void Sink_SubObjectConnected(object instance)
        {
            if (instance is IParticleSystemObject)
            {
                this.paticles = (IParticleSystemObject)instance;
            }
        }
        /// <summary>
        /// Any particle system object that disconnects clears the field, even if it is not the one
        /// stored.
        /// </summary>
        void Sink_SubObjectDisconnected(object instance)
        {
            if (instance is IParticleSystemObject)
            {
                this.paticles = null;
            }
        }


        protected override void PrepareRender()
        {
            instance.SetBySemantic("POSITIONBUFFER", this.paticles.Particles.ReaderContext.GetShaderView(ParticleAttribute.Position));
            instance.SetBySemantic("VELOCITYBUFFER", this.paticles.Particles.ReaderContext.GetShaderView(ParticleAttribute.Velocity));
            // lerpFlat is set by variable name, while the other values go through shader
            // semantics.
            instance.SetByName("lerpFlat", this.lerp.Value);

            instance.SetBySemantic("MINEDGELENGTH", this.minedge.Value);
            instance.SetBySemantic("MAXEDGELENGTH", this.maxedge.Value);
            instance.SetBySemantic("RADIUS", this.radius.Value);
            instance.SetBySemantic("VELOCITYSCALE", this.vscale.Value);
            this.material.Apply(this.instance);
        }

        protected override bool AutoSelectTechnique
        {
            get { return true; }
        }
        public override void DrawGeometry(global::SharpDX.Matrix world)
        {
            if (this.paticles != null)
            {
                settings.ApplyWorldMatrix(world, false);
                // World matrices are written into the effect instance before pass 0 is applied, so
                // the pass uses the current world transform.
                settings.UpdateWorldMatrices(instance, cache);
                this.paticles.Particles.ReaderContext.NullDrawer.Bind(settings.RenderContext, null);
                instance.ApplyPass(this.RenderContext, 0);
                this.paticles.Particles.ReaderContext.NullDrawer.Draw(settings.RenderContext);
            }

        }

        protected  override void DoUpdate(SeldaVik.DX11.Interfaces.IRenderObject parent, SceneGraphSettings settings)
        {
            base.DoUpdate(parent, settings);
            if (this.paticles != null)
            {
                // Advances the connected particle system after the base update of this node.
                this.paticles.Update(this, settings);
            }
        }
    }
}
