/*
 * Adds an age-driven random force to every particle through the BrownianAge compute effect. The
 * effect receives the Curve texture, Speed, Strength, delta time and an immutable buffer of random
 * vectors. It writes Force and Velocity, or RotationForce and RotationVelocity when Rotate is on.
 * The random buffer is built once in OnInitialize and released in OnDispose, and each Apply picks
 * a fresh start offset into it. Nothing is dispatched until a Curve is set and the particles carry
 * Age.
 */
using FeralTic.DX11;
using FeralTic.DX11.Resources;
using SharpDX;
using SharpDX.Direct3D;
using SharpDX.Direct3D11;
using System;
using System.ComponentModel.Composition;
using SeldaVik.Core.Maths.Generators;
namespace EvveTo.Particles
{
    public class AgeBrownian : AbstractParticleBehaviour<AgeBrownian.BrownianProperties>
    {

        protected override string ShaderName
        {
            get { return "BrownianAge"; }
        }

        protected override void OnDispose()
        {
            if (this.randombuffer != null)
                this.randombuffer.Dispose();

        }

        /// <summary>
        /// Exists only after Initialize; DoApply reads its element count and view every frame.
        /// </summary>
        DX11StructuredBuffer randombuffer;
        protected override void OnInitialize()
        {
            // 1 << 16 is 65536; the buffer's element count follows whatever array the generator
            // returns.
            var InitialMap = RandomGenerator.GenerateVector3(1 << 16, 50, 1.0f);
            this.randombuffer = DX11StructuredBuffer.CreateImmutable<Vector3>(device, InitialMap);

        }


        public override BehaviourMode Mode
        {
            get { return BehaviourMode.ForceAccumulator; }
        }

        protected override bool HasSelectionSupport
        {
            get
            {
                return true;
            }
        }

        public override bool AllowRotate
        {
            get { return true; }
        }

        public AgeBrownian()
            : base()
        {
            this.Properties = new BrownianProperties();
        }
        /// <summary>
        /// Kept per instance so successive Apply calls draw different offsets from one sequence.
        /// </summary>
        Random r = new Random();

        protected override void DoApply(FeralTic.DX11.RenderContext context, ParticleBehaviourContext particles, FeralTic.DX11.EffectInstance shader, ParticleEffectBinderCache bindCache)
        {
            if (this.Properties.Curve == null || !particles.HasAttribute(ParticleAttribute.Age))
                return;

            shader.SelectTechnique("ApplyAccumulate");
            particles.ApplyCountBuffer(bindCache, shader);
            particles.BindForRead(bindCache, ParticleAttribute.Age);
            // The two flags are combined so the force and the velocity buffers are bound for
            // writing in one call.
            particles.BindForWrite(bindCache, Rotate ? ParticleAttribute.RotationForce | ParticleAttribute.RotationVelocity : ParticleAttribute.Force | ParticleAttribute.Velocity, false);

            shader.SetBySemantic("COLORTEXTURE", this.Properties.Curve.ShaderView);
            shader.SetBySemantic("AGESPEED", this.Properties.Speed);
            shader.SetBySemantic("STRENGTH", this.Properties.Strength);
            shader.SetBySemantic("DELTATIME", particles.DeltaTime);
            shader.SetBySemantic("RANDOMBUFFERCOUNT", this.randombuffer.ElementCount);
            // Next excludes its upper bound, so for a 65536-element buffer the offset lies between
            // 0 and 65535.
            shader.SetBySemantic("RANDOMBUFFEROFFSET", r.Next(0, this.randombuffer.ElementCount));
            shader.SetBySemantic("RANDOMBUFFER", this.randombuffer.ShaderView);

            // Pass 0 of the technique selected above; DispatchAll then covers all particles, with
            // 64 passed as its group argument.
            shader.ApplyPass(context, 0);
            particles.DispatchAll(
               context,
               64);
            // Compute bindings are cleared so that later stages can use these buffers.
            context.CleanUpCS();
        }
        public class BrownianProperties : ParticleBehaviourProperties
        {
            public Vector3 Strength
            {
                get;
                set;
            }
            public float Speed
            {
                get;
                set;
            }
            [SeldaVik.Core.Attributes.Ignore]
            public DX11Texture1D Curve
            {
                get;
                set;
            }
            public BrownianProperties()
                : base()
            {
                // Curve has no default, so a new instance does nothing until one is assigned.
                this.Strength = new Vector3(0.001f);
                this.Speed = 1.0f;
            }
        }
    }
}
