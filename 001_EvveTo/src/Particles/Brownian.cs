/*
 * Adds random jitter as a force to each particle, or as a rotation force when Rotate is set. The
 * offsets come from a fixed table of 65536 random vectors, built once at initialization with seed
 * 50 and uploaded as an immutable structured buffer. Each DoApply passes the table, its length and
 * a fresh random start offset to the shader, so successive frames read from different places in
 * the same table. The buffer is created in OnInitialize and released in OnDispose, and the
 * variable handles come from two caches chosen by whether a selector is present.
 */
using SeldaVik.Core.Attributes;
using FeralTic.DX11;
using FeralTic.DX11.Resources;
using SharpDX;
using SharpDX.Direct3D11;
using System;

namespace EvveTo.Particles
{

    // computes brownian motion translation

    public class Brownian : AbstractParticleBehaviour<Brownian.BrownianProperties>
    {
        /// <summary>
        /// GPU copy of the random vector table, owned by this behaviour and disposed in OnDispose.
        /// </summary>
        DX11StructuredBuffer randombuffer;

        public enum eBoundsMode
        {
            Warp,
            Origin
        }

        #region variable cache

        ShaderVariableCache shaderCache;
        ShaderVariableCache selectionShaderCache;
        private class ShaderVariableCache
        {
            public EffectVectorVariable Strength;
            public EffectScalarVariable DeltaTime;
            public EffectScalarVariable RandomBufferCount;
            public EffectScalarVariable RandomBufferOffset;
            public EffectShaderResourceVariable RandomBuffer;

            public ShaderVariableCache(EffectInstance e)
            {
                Strength = e.GetVariableBySemantic("STRENGTH").AsVector();
                DeltaTime = e.GetVariableBySemantic("DELTATIME").AsScalar();
                RandomBufferCount = e.GetVariableBySemantic("RANDOMBUFFERCOUNT").AsScalar();
                RandomBufferOffset = e.GetVariableBySemantic("RANDOMBUFFEROFFSET").AsScalar();
                RandomBuffer = e.GetVariableBySemantic("RANDOMBUFFER").AsShaderResource();
            }
        }

        #endregion

        protected override string ShaderName
        {
            get { return "Brownian"; }
        }

        public override BehaviourMode Mode
        {
            get
            {
                return BehaviourMode.ForceAccumulator;
            }
        }

         public override bool AllowRotate
         {
             get { return true; }
         }

       

        public Brownian()
        {
            Properties = new BrownianProperties{};
        }

        /// <summary>
        /// Each component is NextDouble() in [0, 1), shifted to [-0.5, 0.5) and scaled by width, so
        /// with width 1.0 a draw of 0.8 gives 0.3 and a draw of 0.1 gives -0.4. Because the seed is
        /// fixed, the table is identical on every run.
        /// </summary>
        private static Vector3[] GenerateVector3(int count, int seed, float width)
        {
            Vector3[] buffer = new Vector3[count];
            Random r = new Random(seed);
            for (int i = 0; i < count; i++)
            {
                float randomX = Convert.ToSingle(r.NextDouble()) - 0.5f;
                randomX *= width;

                float randomY = Convert.ToSingle(r.NextDouble()) - 0.5f;
                randomY *= width;

                float randomZ = Convert.ToSingle(r.NextDouble()) - 0.5f;
                randomZ *= width;

                buffer[i] = new Vector3(randomX, randomY, randomZ);

            }
            return buffer;
        }

        protected override void OnInitialize()
        {
            // Width 1.0 keeps every component in [-0.5, 0.5).
            Vector3[] r = GenerateVector3(65536, 50, 1.0f);
            randombuffer = DX11StructuredBuffer.CreateImmutable<Vector3>(device, r);

            shaderCache = GetCache<ShaderVariableCache>(e => new ShaderVariableCache(e));
            selectionShaderCache = GetSelectionCache<ShaderVariableCache>(e => new ShaderVariableCache(e));
            
            
        }

        protected override void OnDispose()
        {
            // The null check allows disposal even when OnInitialize never created the buffer.
            if (randombuffer != null)
                randombuffer.Dispose();
        }


        public class BrownianProperties : ParticleBehaviourProperties
        {
            public Vector3 Strength { get; set; }
            public BrownianProperties()
            {
                Strength = new Vector3(0.001f);
            }
        }

        protected override bool HasSelectionSupport
        {
            get { return true; }
        }

        /// <summary>
        /// Unseeded generator used only to pick the per-frame offset, so the offset varies between
        /// runs while the table stays the same.
        /// </summary>
        Random r = new Random();

        protected override void DoApply(RenderContext context, ParticleBehaviourContext particles, EffectInstance shader, ParticleEffectBinderCache particleBindCache)
        {
            particles.ApplyCountBuffer(particleBindCache, shader);


            // With Rotate set, the jitter goes to RotationForce instead of Force. No attribute is
            // bound for reading, since the only input is the random table.
            if (Rotate)
                particles.BindForWrite(particleBindCache, ParticleAttribute.RotationForce);
            else
                particles.BindForWrite(particleBindCache, ParticleAttribute.Force);

            ShaderVariableCache cache = particles.HasSelector ? selectionShaderCache : shaderCache;
            

            cache.Strength.Set(Properties.Strength);
            cache.DeltaTime.Set(particles.DeltaTime);

            cache.RandomBufferCount.Set(randombuffer.ElementCount);
            // Next(0, n) returns 0 through n - 1, so the offset is always a valid index into the
            // 65536-element buffer.
            cache.RandomBufferOffset.Set(r.Next(0, randombuffer.ElementCount));
            cache.RandomBuffer.SetResource(randombuffer.ShaderView);

            DefaultPass.Apply(context);
            particles.DispatchAll(context);

            context.CleanUpCS();


        }



       
    }
}
