/*
 * Writes particle positions from a buffer of random points in the post-integrate stage. The buffer
 * is split into two halves, and each half is filled from its own seed, centre (Input) and extent
 * (Width). DoApply rebuilds the buffer lazily whenever a property has changed or no buffer exists
 * yet. FreezeProperties raises PropertyChanged only when a value actually changes, and the handler
 * here only sets the rebuild flag, so edits cost nothing until the next apply. The shader receives
 * the buffer and its element count through one of two variable caches, chosen by whether a
 * selector is active.
 */
using SharpDX;
using SharpDX.Direct3D11;
using System;
using FeralTic.DX11;
using FeralTic.DX11.Resources;

namespace EvveTo.Particles
{
    public class FreezeBufferDual : AbstractParticleBehaviour<FreezeBufferDual.FreezeProperties>
    {
        /// <summary>
        /// Immutable GPU copy of the generated points, which is replaced rather than updated on a
        /// rebuild.
        /// </summary>
        DX11StructuredBuffer randomBuffer;

        private ShaderVariableCache shaderCache;
        private ShaderVariableCache selectionShaderCache;


        protected override string ShaderName
        {
            get { return "FreezeBuffer"; }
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
        /// Starts as true so the first DoApply builds the buffer, and is cleared after each
        /// rebuild.
        /// </summary>
        bool rebuild = true;
        public FreezeBufferDual() {
            this.Properties = new FreezeProperties();
            // The handler is subscribed after the properties object is constructed, so values
            // assigned in that constructor raise no event here.
            this.Properties.PropertyChanged += Properties_PropertyChanged;
        }

        private void Properties_PropertyChanged(object sender, EventArgs e)
        {
            rebuild = true;
        }


        protected override void OnInitialize()
        {
            this.shaderCache = this.GetCache<ShaderVariableCache>(e => new ShaderVariableCache(e));
            this.selectionShaderCache = this.GetSelectionCache<ShaderVariableCache>(e => new ShaderVariableCache(e));
        }

        protected override bool HasSelectionSupport
        {
            get { return true; }
        }

        private class ShaderVariableCache
        {
            public EffectScalarVariable Count;
            public EffectShaderResourceVariable Buffer;
            public ShaderVariableCache(EffectInstance e)
            {
                this.Count = e.GetVariableBySemantic("FREEZEPOSITIONBUFFERCOUNT").AsScalar();
                this.Buffer = e.GetVariableBySemantic("FREEZEPOSITIONBUFFER").AsShaderResource();
            }
        }

        /// <summary>
        /// Fills data from index offset through offset+count-1. Each coordinate is initial plus
        /// width times a value in [-0.5, 0.5), which gives a box centred on initial. With initial 0
        /// and width 1, every component lies in [-0.5, 0.5), and the same seed reproduces the same
        /// points.
        /// </summary>
        public static void GenerateVector3(Vector3[] data, int seed, Vector3 width, Vector3 initial, int offset, int count)
        {
            Random r = new Random(seed);
            for (int i = 0; i < count; i++)
            {
                float val = Convert.ToSingle(r.NextDouble()) - 0.5f;
                data[i + offset].X = initial.X + val * width.X;
                float val2 = Convert.ToSingle(r.NextDouble()) - 0.5f;
                data[i + offset].Y = initial.Y + val2 * width.Y;
                float val3 = Convert.ToSingle(r.NextDouble()) - 0.5f;
                data[i + offset].Z = initial.Z + val3 * width.Z;
            }
        }
        protected override void DoApply(RenderContext context,
                ParticleBehaviourContext particles,
                EffectInstance shader, ParticleEffectBinderCache particleBindCache)
        {
            // The old immutable buffer is disposed first because its contents cannot be rewritten.
            if (rebuild || randomBuffer == null)
            {
                if (randomBuffer != null)
                {
                    randomBuffer.Dispose();
                    randomBuffer = null;
                }
                // The buffer is sized to the particle system's maximum count, so there is one
                // point for each possible particle slot.
                int maxcount = particles.MaxElementCount;
                Vector3[] ranData = new Vector3[maxcount];


                // This is integer division. For a maximum of 1001, half is 500, the two halves
                // fill indices 0-499 and 500-999, and index 1000 keeps its zero value.
                int half = maxcount / 2;
                GenerateVector3(ranData, Properties.Seed, Properties.Width, Properties.Input, 0, half);
                GenerateVector3(ranData, Properties.Seed2, Properties.Width2, Properties.Input2, half, half);

                randomBuffer = DX11StructuredBuffer.CreateImmutable<Vector3>(this.device, ranData);
                rebuild = false;

            }
            particles.ApplyCountBuffer(particleBindCache, shader);
            particles.BindForWrite(particleBindCache, ParticleAttribute.Position);

            var cache = particles.HasSelector ? this.selectionShaderCache : this.shaderCache;
            cache.Buffer.SetResource(randomBuffer.ShaderView);
            // The element count equals the maximum particle count used when the buffer was built.
            cache.Count.Set(randomBuffer.ElementCount);

            this.DefaultPass.Apply(context.Context);
            particles.DispatchAll(context, 64);

            context.CleanUpCS();
        }
        /// <summary>
        /// Each setter compares before assigning, so assigning an equal value raises no event and
        /// triggers no rebuild.
        /// </summary>
        public class FreezeProperties : ParticleBehaviourProperties
        {
            private int seed;
            private Vector3 width;
            private Vector3 input;
            private int seed2;
            private Vector3 width2;
            private Vector3 input2;


            public event EventHandler PropertyChanged;

            public int Seed
            {
                get { return this.seed; }
                set
                {
                    if (this.seed != value)
                    {
                        this.seed = value;
                        this.RaisePropertyChanged();
                    }
                }
            }
            public Vector3 Width
            {
                get { return this.width; }
                set
                {
                    if (this.width != value)
                    {
                        this.width = value;
                        this.RaisePropertyChanged();
                    }
                }
            }

            public Vector3 Input
            {
                get { return this.input; }
                set
                {
                    if (this.input != value)
                    {
                        this.input = value;
                        this.RaisePropertyChanged();
                    }
                }
            }

            public int Seed2
            {
                get { return this.seed2; }
                set
                {
                    if (this.seed2 != value)
                    {
                        this.seed2 = value;
                        this.RaisePropertyChanged();
                    }
                }
            }
            public Vector3 Width2
            {
                get { return this.width2; }
                set
                {
                    if (this.width2 != value)
                    {
                        this.width2 = value;
                        this.RaisePropertyChanged();
                    }
                }
            }

            public Vector3 Input2
            {
                get { return this.input2; }
                set
                {
                    if (this.input2 != value)
                    {
                        this.input2 = value;
                        this.RaisePropertyChanged();
                    }
                }
            }

            /// <summary>
            /// The defaults are two unit-sized boxes centred at the origin, both with seed 0. The
            /// setters run here, but no handler is attached yet.
            /// </summary>
            public FreezeProperties()
            {
                this.Seed = 0;
                this.Width = Vector3.One;
                this.Input = Vector3.Zero;

                this.Seed2 = 0;
                this.Width2 = Vector3.One;
                this.Input2 = Vector3.Zero;
            }

            /// <summary>
            /// The null check covers the case where there are no subscribers.
            /// </summary>
            private void RaisePropertyChanged()
            {
                if (this.PropertyChanged != null)
                {
                    this.PropertyChanged(this, new EventArgs());
                }

            }
        }

    }
}
