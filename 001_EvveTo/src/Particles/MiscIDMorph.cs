/*
 * Post-integrate behaviour that reads each particle's MiscID and rewrites Position in a compute
 * pass, which also receives MorphBuffer and LerpValue. It supports selections and disallows
 * rotation. DoApply does nothing unless the particles carry MiscID and a morph buffer is set.
 */
using FeralTic.DX11;
using SharpDX;
using SharpDX.Direct3D11;
using SQ = System.Linq.Enumerable;
using System.Xml.Serialization;

namespace EvveTo.Particles
{
    public class MiscIDMorph : AbstractParticleBehaviour<MiscIDMorph.Props>
    {
        protected override string ShaderName => "MiscIDMorph";

        public override BehaviourMode Mode => BehaviourMode.PostIntegrate;

        public override bool AllowRotate => false;

        public class Props : ParticleBehaviourProperties
        {
            [SeldaVik.Core.Attributes.Ignore]
            public IDxShaderResource MorphBuffer { get; set; }

            public float LerpValue { get; set; }

            public Props()
            {
                // The default LerpValue of 1 is sent unchanged to the LERPVALUE semantic.
                this.LerpValue = 1.0f;
            }
        }

        public MiscIDMorph()
        {
            this.Properties = new Props();
        }

        protected override bool HasSelectionSupport => true;

        protected override void DoApply(RenderContext context, ParticleBehaviourContext particles, EffectInstance shader, ParticleEffectBinderCache particleBindCache)
        {
            // If either of these checks fails, the pass is skipped and positions stay as
            // integrated.
            if (!particles.CheckRequirements(ParticleAttribute.MiscID))
                return; 
            
            if (this.Properties.MorphBuffer == null)
                return; 

            particles.BindForRead(particleBindCache, ParticleAttribute.MiscID);
            particles.BindForWrite(particleBindCache, ParticleAttribute.Position, false);
            // All particle bindings and the count buffer are set before ApplyPass, so the pass
            // picks them up.
            particles.ApplyCountBuffer(particleBindCache, shader);
            
            shader.SetBySemantic("LERPVALUE", this.Properties.LerpValue);
            shader.SetBySemantic("MORPHPOSITIONBUFFER", this.Properties.MorphBuffer.ShaderView);

            shader.ApplyPass(context);

            particles.DispatchAll(context);
            context.CleanUpCS();
        }
    }
}
