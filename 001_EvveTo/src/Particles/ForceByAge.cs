/*
 * Writes a force for each particle from its age before integration, using AgeSpeed and Gamma from
 * Props. DoApply binds Age for reading and Force for writing, sets the two scalars, runs pass 0 of
 * the "ForceByAge" effect over all particles and calls CleanUpCS.
 */
using FeralTic.DX11;
using EvveTo.Particles;
namespace EvveTo.Particles
{
    public class ForceByAge: AbstractParticleBehaviour<ForceByAge.Props>
    {
        protected override string ShaderName
        {
            get { return "ForceByAge"; }
        }

        public override BehaviourMode Mode
        {
            get { return BehaviourMode.PreIntegrate; }
        }

        public override bool AllowRotate
        {
            get { return false; }
        }

        #region Public 

        public ForceByAge()
        {
            this.Properties = new Props();
        }

        protected override bool HasSelectionSupport
        {
            get { return true; }
        }

        protected override void DoApply(RenderContext context, ParticleBehaviourContext particles, EffectInstance shader, ParticleEffectBinderCache particleBindCache)
        {
            // Only the presence of Age is checked here, through HasAttribute rather than
            // CheckRequirements. Without Age the behaviour does nothing for this frame.
            if (!particles.HasAttribute(ParticleAttribute.Age)) return;

            // Scalars are set before the buffers are bound; the pass reads them all only at
            // ApplyPass.
            shader.SetBySemantic("AGESPEED", this.Properties.AgeSpeed);
            shader.SetBySemantic("GAMMA", this.Properties.Gamma);


            particles.BindForRead(particleBindCache, ParticleAttribute.Age);
            particles.BindForWrite(particleBindCache, ParticleAttribute.Force, false);
            particles.ApplyCountBuffer(particleBindCache, shader);

            shader.ApplyPass(context, 0);
            particles.DispatchAll(context, 64);
            context.CleanUpCS();
        }
        #endregion
        #region Props 
        public class Props : ParticleBehaviourProperties
        {
            public float AgeSpeed { get; set; }
            /// <summary>
            /// Gamma defaults to 1 in the constructor below.
            /// </summary>
            public float Gamma { get; set; }
            
            public Props()
            {
                this.AgeSpeed = 1.0f;
                this.Gamma = 1.0f;
            }
        }

        #endregion
    }
}
