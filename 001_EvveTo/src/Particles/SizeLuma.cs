/*
 * Sets particle size from colour after integration. The shader receives a minimum size, a size
 * range and a gamma. DoApply requires Size and Color, binds Color for reading and Size for
 * writing, and dispatches pass 0 of "SizeLuma" over all particles.
 */
using FeralTic.DX11;
using EvveTo.Particles;

namespace EvveTo.Particles
{
    public class SizeLuma : AbstractParticleBehaviour<SizeLuma.Props>
    {
        protected override string ShaderName
        {
            get { return "SizeLuma"; }
        }

        public override BehaviourMode Mode
        {
            get { return  BehaviourMode.PostIntegrate; }
        }

        public override bool AllowRotate
        {
            get { return false; }
        }

        #region Public 

        public SizeLuma()
        {
            this.Properties = new Props();
        }

        protected override bool HasSelectionSupport
        {
            get { return true; }
        }

        protected override void DoApply(RenderContext context, ParticleBehaviourContext particles, EffectInstance shader, ParticleEffectBinderCache particleBindCache)
        {
            // Colour is read and size is written, so both are part of the check.
            if (!particles.CheckRequirements(ParticleAttribute.Size, ParticleAttribute.Color)) return;

            particles.ApplyCountBuffer(particleBindCache, shader);

            //use color as "height"
            particles.BindForRead(particleBindCache, ParticleAttribute.Color);
            particles.BindForWrite(particleBindCache, ParticleAttribute.Size, false);

            shader.SetBySemantic("MINSIZE", this.Properties.MinSize);
            // The range is sent rather than MaxSize. With the defaults of 0.1 and 1.0, SIZERANGE
            // is 0.9. If MaxSize is below MinSize the range is negative.
            shader.SetBySemantic("SIZERANGE", this.Properties.MaxSize - this.Properties.MinSize);
            // Gamma defaults to 1.
            shader.SetBySemantic("GAMMA", this.Properties.Gamma);


            shader.ApplyPass(context, 0);
            particles.DispatchAll(context, 64);
            context.CleanUpCS();
        }
        #endregion
        #region Props 
        public class Props : ParticleBehaviourProperties
        {
            public float MinSize { get; set; }
            public float MaxSize { get; set; }
            public float Gamma { get; set; }

            public Props()
            {
                this.MinSize = 0.1f;
                this.MaxSize = 1.0f;
                // Gamma is set from an integer literal converted to float.
                this.Gamma = 1;
            }
        }
        #endregion
    }
}
