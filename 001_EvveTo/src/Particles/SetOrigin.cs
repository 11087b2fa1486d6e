/*
 * Writes the InitialPosition attribute in the post-integrate stage from a position buffer supplied
 * by the caller, using the MarkOriginBuffer shader. DoApply gives the shader that buffer, a count
 * buffer, a transform matrix, a random scale, and a fixed buffer of 10000 random vectors. The
 * random buffer is built once in OnInitialize and disposed in OnDispose. Nothing runs while
 * NewPositionBuffer is null.
 */
using FeralTic.DX11;
using FeralTic.DX11.Resources;
using SharpDX;
using System;

namespace EvveTo.Particles
{
    public class SetOrigin : AbstractParticleBehaviour<SetOrigin.SetOriginProperties>
    {
        /// <summary>
        /// The caller fills these public fields before each apply: the source positions, the raw
        /// buffer bound as OriginCountBuffer, and the matrix bound as NewOriginTransform.
        /// </summary>
        public DX11StructuredBuffer NewPositionBuffer;
        public DX11RawBuffer CountBuffer;

        public Matrix Transform;

        DX11StructuredBuffer randomBuffer;

        protected override string ShaderName
        {
            get { return "MarkOriginBuffer"; }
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
        /// Each component is width times a value in [-0.5, 0.5). With width 1, as used here, the
        /// vectors fall in the unit cube centred on the origin.
        /// </summary>
        public static void GenerateVector3(Vector3[] data, int seed, float width)
        {
            Random r = new Random(seed);
            for (int i = 0; i < data.Length; i++)
            {
                float val = Convert.ToSingle(r.NextDouble()) - 0.5f;
                data[i].X = val * width;
                float val2 = Convert.ToSingle(r.NextDouble()) - 0.5f;
                data[i].Y = val2 * width;
                float val3 = Convert.ToSingle(r.NextDouble()) - 0.5f;
                data[i].Z = val3 * width;
            }
        }

        public SetOrigin()
        {
            this.Properties = new SetOriginProperties();
        }

        protected override void OnInitialize()
        {
            base.OnInitialize();

            // Seed 5 draws the same sequence as MorphOriginDelay's buffer, so each value here
            // equals that buffer's value minus 0.5.
            Vector3[] ranData = new Vector3[10000];
            GenerateVector3(ranData, 5, 1);
            randomBuffer = DX11StructuredBuffer.CreateImmutable<Vector3>(this.device, ranData);
        }

        protected override bool HasSelectionSupport
        {
            get { return true; }
        }

        protected override void DoApply(RenderContext context,
                ParticleBehaviourContext particles,
                EffectInstance shader, ParticleEffectBinderCache particleBindCache)
        {

            if (this.NewPositionBuffer == null)
            {
                return;
            }
            particles.ApplyCountBuffer(particleBindCache, shader);
            particles.BindForWrite(particleBindCache, ParticleAttribute.InitialPosition);

            // RandomAmount goes to the shader's RandomScale, and these name strings must match the
            // shader exactly.
            shader.SetByName("RandomScale", this.Properties.RandomAmount);
            shader.SetByName("NewOriginTransform", this.Transform);

            shader.SetByName("NewOriginBuffer", this.NewPositionBuffer.ShaderView);
            shader.SetByName("RandomBuffer", this.randomBuffer.ShaderView);
            shader.SetByName("OriginCountBuffer", this.CountBuffer.ShaderView);
            shader.ApplyPass(context, 0);

            particles.DispatchAll(context, 64);

            context.CleanUpCS();

        }
        protected override void OnDispose()
        {
            base.OnDispose();
            if (this.randomBuffer != null)
            {
                this.randomBuffer.Dispose();
                this.randomBuffer = null;
            }
        }
        public class SetOriginProperties : ParticleBehaviourProperties
        {
            public float RandomAmount { get; set; }

            public SetOriginProperties()
            {
                this.RandomAmount = 1;
            }
        }
    }
}
