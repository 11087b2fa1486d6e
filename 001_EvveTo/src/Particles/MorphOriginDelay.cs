/*
 * Writes particle positions in the post-integrate stage from their initial positions. It passes a
 * lerp amount, a delay amount and a fixed buffer of random delays, one per element, to the
 * MorphOriginDelay shader. The random buffer is built once in OnInitialize and released in
 * OnDispose. DoApply sets shader values by semantic directly instead of through a cached variable
 * set.
 */
using FeralTic.DX11;
using FeralTic.DX11.Resources;
using SharpDX;
using System;
namespace EvveTo.Particles
{
    public class MorphOriginDelay : AbstractParticleBehaviour<MorphOriginDelay.MorphOriginProperties>
    {

        DX11StructuredBuffer randomBuffer;
        protected override string ShaderName
        {
            get { return "MorphOriginDelay"; }
        }

        public override BehaviourMode Mode
        {
            get { return BehaviourMode.PostIntegrate; }
        }

        public override bool AllowRotate
        {
            get { return false; }
        }

        /// <summary>
        /// Fills the whole array, with each component set to width times a value in [0, 1). With
        /// width 1, every component lies in [0, 1), because there is no -0.5 shift here.
        /// </summary>
        public static void GenerateVector3(Vector3[] data, int seed, float width)
        {
            Random r = new Random(seed);
            for (int i = 0; i < data.Length; i++)
            {
                float val = Convert.ToSingle(r.NextDouble());
                data[i].X = val * width;
                float val2 = Convert.ToSingle(r.NextDouble());
                data[i].Y = val2 * width;
                float val3 = Convert.ToSingle(r.NextDouble());
                data[i].Z = val3 * width;
            }
        }

        protected override void OnInitialize()
        {
            base.OnInitialize();

            // Generates 10000 values from seed 5, so the buffer is the same on every run. The
            // shader receives this buffer whatever the particle count is.
            Vector3[] ranData = new Vector3[10000];
            GenerateVector3(ranData, 5, 1);
            randomBuffer = DX11StructuredBuffer.CreateImmutable<Vector3>(this.device, ranData);
        }


        public MorphOriginDelay()
        {
            this.Properties = new MorphOriginProperties();
        }

        protected override bool HasSelectionSupport
        {
            get { return true; }
        }


        protected override void DoApply(RenderContext context,
                ParticleBehaviourContext particles,
                EffectInstance shader, ParticleEffectBinderCache particleBindCache)
        {
            particles.BindForRead(particleBindCache, ParticleAttribute.InitialPosition);

            particles.ApplyCountBuffer(particleBindCache, shader);
            particles.BindForWrite(particleBindCache, ParticleAttribute.Position);
            shader.SetBySemantic("LERPVALUE", this.Properties.LerpAmount);
            shader.SetBySemantic("DELAYBUFFER", this.randomBuffer.ShaderView);
            shader.SetBySemantic("DELAYAMOUNT", this.Properties.DelayAmount);

            // The pass is applied after all values are set, so they reach the compute stage before
            // the dispatch.
            shader.ApplyPass(context,0);

            particles.DispatchAll(context, 64);

            context.CleanUpCS();
        }

        protected override void OnDispose()
        {
            base.OnDispose();
            // The buffer is set to null after disposal so that a second OnDispose skips it.
            if (this.randomBuffer != null) { this.randomBuffer.Dispose(); this.randomBuffer = null; }
        }

        public class MorphOriginProperties : ParticleBehaviourProperties
        {
            public float LerpAmount { get; set; }
            public float DelayAmount { get; set; }

            public MorphOriginProperties()
            {
                this.LerpAmount = 0;
                this.DelayAmount = 1;
            }
        }
    }
}
