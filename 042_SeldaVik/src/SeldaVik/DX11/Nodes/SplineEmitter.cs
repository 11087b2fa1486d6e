/*
 * Emits particles along splines supplied by an ISplineGenerator in one compute pass. OnInitialize
 * calls UpdateBuffers, which fills a large float array with random values and uploads it as an
 * immutable buffer. DoEmit selects Emit or EmitColor and binds the spline counts, the current and
 * previous control-point buffers, the velocity and tangent settings, a uv range, the random buffer
 * with a per-call offset and the particle system's output buffers. It then dispatches enough
 * groups for Count particles and returns Count.
 */
namespace SeldaVik.DX11.Nodes
{
    using System;
    using System.Linq;

    using SharpDX;
    using SharpDX.Direct3D11;    

    using EvveTo;
    using EvveTo.Particles;

    using FeralTic.DX11;
    using FeralTic.DX11.Resources;

    using SeldaVik.Core.Maths;

    using SeldaVik.Rendering.Splines;

    public class SplineEmitter : AbstractParticleEmitter<SplineEmitter.SplineEmitterProperties>
    {
        DX11StructuredBuffer uvs;
        /// <summary>
        /// Holds the values uploaded by the latest UpdateBuffers call, alongside the GPU buffer
        /// made from them.
        /// </summary>
        float[] uvarray;

        public ISplineGenerator Splines { get; set; }
        protected override string ShaderName
        {
            get { return "SplineEmitter"; }
        }
        public override bool IsIndirect
        {
            get { return false; }
        }

        Random r = new Random();

        public SplineEmitter()
        {
            this.Properties = new SplineEmitterProperties();
        }

        private void UpdateBuffers()
        {
            // Any earlier buffer is disposed before it is replaced, so repeated calls do not keep
            // the old GPU buffer alive.
            if (this.uvs != null)
            {
                this.uvs.Dispose();
                this.uvs = null;
            }

            // 1024000 floats are filled by RandomGenerator and uploaded once; DoEmit samples them
            // from RANDOMOFFSET.
            this.uvarray = new float[1024000];
            RandomGenerator.GenerateFloat(this.uvarray, 8, 1.0f, 0.5f);

            this.uvs = DX11StructuredBuffer.CreateImmutable<float>(this.device, this.uvarray);
        }

        protected override void OnInitialize()
        {
            this.UpdateBuffers();
        }

        protected override int DoEmit(RenderContext context, ParticleSystem particles)
        {
            // Without a spline generator nothing is emitted and 0 is returned.
            if (this.Splines == null)
                return 0;

            if (particles.Properties.EnableColor)
            {
                this.ShaderInstance.SelectTechnique("EmitColor");
                // The colour passes through Vector4 into a new Color4 before it is bound.
                this.ShaderInstance.SetBySemantic("EMITCOLOR", new Color4((Vector4)this.Properties.Color));
                this.ShaderInstance.SetBySemantic("RWCOLORBUFFER", particles.ColorBuffer.UnorderedView);
            }
            else
            {
                this.ShaderInstance.SelectTechnique("Emit");
            }

            this.ShaderInstance.SetBySemantic("SPLINECOUNT", this.Splines.SplineCount);
            this.ShaderInstance.SetBySemantic("CONTROLPOINTSPERSPLINE", this.Splines.ControlPointPerSpline);
            this.ShaderInstance.SetBySemantic("VELOCITYSCALE", this.Properties.VelocityScale);

            this.ShaderInstance.SetBySemantic("TANGENTSCALE", this.Properties.TangentScale);
            this.ShaderInstance.SetBySemantic("LERPTANGENTVELOCITY", this.Properties.LerpTangentVelocity);

            this.ShaderInstance.SetBySemantic("UVMIN", this.Properties.UvMin);
            // The shader gets the reciprocal of the uv span: UvMin 0.25 and UvMax 0.75 give 2.0,
            // and equal bounds give an infinite value.
            this.ShaderInstance.SetBySemantic("UVINVRANGE", 1.0f / (this.Properties.UvMax - this.Properties.UvMin));

            this.ShaderInstance.SetBySemantic("CONTROLPOINTSBUFFER", this.Splines.PositionBuffer.ShaderView);
            // The current and previous control-point buffers are bound together, so the shader can
            // read positions from both.
            this.ShaderInstance.SetBySemantic("PREVIOUSCONTROLPOINTSBUFFER", this.Splines.PreviousPositionBuffer.ShaderView);
            
            this.ShaderInstance.SetBySemantic("RANDOMBUFFER", this.uvs.ShaderView);
            this.ShaderInstance.SetBySemantic("RANDOMCOUNT", this.uvs.ElementCount);
            // A new random start index per call makes consecutive emits read different random
            // values.
            this.ShaderInstance.SetBySemantic("RANDOMOFFSET", this.r.Next(50000));
            
            this.ShaderInstance.SetBySemantic("PARTICLEOFFSET", particles.CurrentEmitOffset);
            this.ShaderInstance.SetBySemantic("PARTICLECOUNT", particles.ParticleCount);
            this.ShaderInstance.SetBySemantic("EMITTERCOUNT", this.Properties.Count);

            this.ShaderInstance.SetBySemantic("RWINITIALPOSITIONBUFFER", particles.InitialPositionBuffer.UnorderedView);
            this.ShaderInstance.SetBySemantic("RWPOSITIONBUFFER", particles.PositionBuffer.UnorderedView);
            this.ShaderInstance.SetBySemantic("RWVELOCITYBUFFER", particles.VelocityBuffer.UnorderedView);

            // One group per 32 particles, rounded up: Count 100 gives (100+31)/32 = 4 groups, and
            // Count 0 dispatches none.
            int dispatch = (this.Properties.Count + 31) / 32;
            this.ShaderInstance.ApplyPass(context, 0);
            context.Context.Dispatch(dispatch, 1, 1);
            context.CleanUpCS();
            return this.Properties.Count;
        }

        public class SplineEmitterProperties : ParticleEmitterProperties
        {
            public int Count { get; set; }
            public float VelocityScale { get; set; }
            public Color4 Color { get; set; }
            public float UvMin { get; set; }
            public float UvMax { get; set; }

            public Vector3 TangentScale { get; set; }

            public float LerpTangentVelocity { get; set; }

            /// <summary>
            /// Count is not set here and starts at 0, so nothing is emitted until it is changed.
            /// </summary>
            public SplineEmitterProperties()
            {
                this.VelocityScale = 1.0f;
                this.Color = Color4.White;
                this.UvMax = 1.0f;
                this.UvMin = 0.0f;
                this.TangentScale = Vector3.Zero;
                this.LerpTangentVelocity = 0.0f;
            }
        }
    }
}
