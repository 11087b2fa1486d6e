/*
 * Sets particle Size after integration in one of three modes, each mapped to its own technique in
 * the ParticlesSizer effect. Camera reads Position and sizes particles from base size, distance
 * strength, DOF depths and the view matrix. Age reads Age and samples CurveTexture. AgeCamera
 * binds and sets both groups. Size must always exist, and the modes other than Camera also need
 * Age and a CurveTexture.
 */
using FeralTic.DX11;
using FeralTic.DX11.Resources;
using SharpDX;
using SharpDX.Direct3D11;

using System.ComponentModel.Composition;
namespace EvveTo.Particles
{
    public class ParticleSizer : AbstractParticleBehaviour<ParticleSizer.ParticleSizerProperties>
    {

        protected override string ShaderName
        {
            get { return "ParticlesSizer"; }
        }

        public override BehaviourMode Mode
        {
            get { return BehaviourMode.PostIntegrate; }
        }

        public override bool AllowRotate
        {
            get { return false; }
        }


        public ParticleSizer()
            : base()
        {
            this.Properties = new ParticleSizerProperties();
        }

        protected override bool HasSelectionSupport
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Selects the technique and which inputs DoApply binds.
        /// </summary>
        public enum eSizeMode
        {
            Age,
            Camera,
            AgeCamera
        }

        protected override void DoApply(FeralTic.DX11.RenderContext context, ParticleBehaviourContext particles, FeralTic.DX11.EffectInstance shader, ParticleEffectBinderCache particleBindCache)
        {
            if (!particles.CheckRequirements(ParticleAttribute.Size))
                return;
            // Only Camera can run without a curve; e.g. Mode Age with CurveTexture null returns
            // here before any binding.
            if ((this.Properties.Mode != eSizeMode.Camera) && (!particles.HasAttribute(ParticleAttribute.Age) || this.Properties.CurveTexture == null))
                return;

            // Camera is the fallback, so any mode not matched below uses CameraSize.
            string techname = "CameraSize";
            if (this.Properties.Mode == eSizeMode.Age)
                techname = "AgeCurve";
            if (this.Properties.Mode == eSizeMode.AgeCamera)
                techname = "CameraSizeAge";

            // The technique must be chosen before ApplyPass, since pass 0 is taken from it.
            shader.SelectTechnique(techname);
            
            particles.ApplyCountBuffer(particleBindCache, shader);
            particles.BindForWrite(particleBindCache, ParticleAttribute.Size, false);

            // Runs for Camera and AgeCamera, so AgeCamera gets both this block and the Age block
            // below.
            if (this.Properties.Mode == eSizeMode.Camera || this.Properties.Mode == eSizeMode.AgeCamera)
            {
                particles.BindForRead(particleBindCache, ParticleAttribute.Position);

                shader.SetBySemantic("BASESIZE", this.Properties.BaseSize);
                shader.SetBySemantic("DISTSTRENGTH", this.Properties.DistStrength);
                // DOFDepths is set by variable name, unlike the other values, which are set by
                // semantic.
                shader.SetByName("DOFDepths", this.Properties.DOFDepths);
                shader.SetBySemantic("VIEW", this.Properties.ViewTransform);
            }

            if (this.Properties.Mode == eSizeMode.Age || this.Properties.Mode == eSizeMode.AgeCamera)
            {
                particles.BindForRead(particleBindCache, ParticleAttribute.Age);
                shader.SetBySemantic("AGESPEED", this.Properties.AgeSpeed);
                // Reached only when CurveTexture was checked above, because this block runs only
                // in modes that the early exit tested.
                shader.SetBySemantic("SIZECURVETEXTURE", this.Properties.CurveTexture.ShaderView);
            }

            shader.ApplyPass(context, 0);
            particles.DispatchAll(
               context,
               64);
            // Compute bindings are cleared so that later stages can use the Size buffer.
            context.CleanUpCS();
            
        }
        public class ParticleSizerProperties : ParticleBehaviourProperties
        {

            public eSizeMode Mode { get; set; }
            public float BaseSize
            {
                get;
                set;
            }
            public float AgeSpeed
            {
                get;
                set;
            }

            public float DistStrength
            {
                get;
                set;
            }

            public Vector4 DOFDepths { get; set; }
            /// <summary>
            /// ViewTransform is used only in the Camera and AgeCamera modes.
            /// </summary>
            [SeldaVik.Core.Attributes.Ignore]
            public Matrix ViewTransform
            {
                get;
                set;
            }
            [SeldaVik.Core.Attributes.Ignore]
            public IDxTexture1D CurveTexture
            {
                get;
                set;
            }

            public ParticleSizerProperties()
                : base()
            {
                this.BaseSize = 1;
                this.AgeSpeed = 1.0f;
                this.ViewTransform = Matrix.Identity;
                this.DistStrength = 1.0f;
                this.DOFDepths = new Vector4(0, 0, 7, 9);
                // The default is Camera, so a new sizer works without a curve texture.
                this.Mode = eSizeMode.Camera;
            }
        }
    }
}
