/*
 * Keeps particles inside an axis-aligned box after integration, reading each particle's initial
 * position and writing its position in a single compute dispatch. The box mode picks the shader
 * technique by its enum index, so Warp selects technique 0 and Origin technique 1. The box corners
 * are set by semantic on every call rather than through cached handles.
 */
using SeldaVik.Core.Attributes;
using FeralTic.DX11;
using SharpDX;
using SharpDX.Direct3D11;

namespace EvveTo.Particles
{
    public class Bounds : AbstractParticleBehaviour<Bounds.BoundsProperties>
    {

        public enum eBoundsMode
        {
            Warp,
            Origin
        }

        protected override string ShaderName
        {
            get { return "Bounds"; }
        }


        public override BehaviourMode Mode
        {
            get
            {
                return BehaviourMode.PostIntegrate;
            }
        }
        
        public override bool AllowRotate
        {
            get { return false; }
        }


        public Bounds()
        {
            Properties = new BoundsProperties { };
        }

        public class BoundsProperties : ParticleBehaviourProperties
        {
            public Vector3 Minimum { get; set; }
            public Vector3 Maximum { get; set; }
            public eBoundsMode Mode { get; set; }
            public BoundsProperties()
            {
                Minimum = new Vector3(-1.0f);
                Maximum = new Vector3(1.0f);
                Mode = eBoundsMode.Warp;
            }
        }

        protected override bool HasSelectionSupport
        {
            get { return true; }
        }

        protected override void DoApply(RenderContext context, ParticleBehaviourContext particles, EffectInstance shader, ParticleEffectBinderCache particleBindCache)
        {
            // The cast depends on the enum order matching the technique order in the effect, so
            // reordering eBoundsMode or the techniques changes which one runs.
            shader.SelectTechnique((int)Properties.Mode);
            particles.ApplyCountBuffer(particleBindCache, shader);

            // InitialPosition is the only attribute read and Position the only one written, and no
            // velocity or force buffer is bound.
            particles.BindForRead(particleBindCache, ParticleAttribute.InitialPosition);
            particles.BindForWrite(particleBindCache, ParticleAttribute.Position);

            // Minimum and Maximum are uploaded as given, with no check that Minimum is below
            // Maximum on each axis.
            shader.SetBySemantic("BOUNDINGMIN", Properties.Minimum);
            shader.SetBySemantic("BOUNDINGMAX", Properties.Maximum);

            shader.ApplyPass(context,0);
            particles.DispatchAll(context);

            context.CleanUpCS();
        }
    }
}
