/*
 * Keeps the offset buffer in step with its settings. Each setter on FreezeProperties raises
 * PropertyChanged only when the value really changes. The behaviour subscribes to that event and
 * sets a rebuild flag. On the next DoApply the old buffer is disposed and a new one is filled from
 * Seed, Width and Input, with one entry per possible particle. Each frame the buffer and its
 * element count go to whichever variable cache matches the selector state. The default pass is
 * then dispatched over all particles, with Position bound for writing.
 */
using FeralTic.DX11;
using FeralTic.DX11.Resources;
using EvveTo.Particles;
using System;
using SharpDX;
using SharpDX.Direct3D11;

namespace EvveTo.Particles
{
    /// <summary>
    /// Writes a fixed per-particle random offset into position after integration; the offsets are
    /// generated on the CPU once and kept in an immutable buffer until a property changes.
    /// </summary>
    public class FreezeBuffer : AbstractParticleBehaviour<FreezeBuffer.FreezeProperties>
    {
        #region Properties 
        public class FreezeProperties : ParticleBehaviourProperties
        {
            /// <summary>
            /// FreezeBuffer's constructor subscribes to this event. It is the only signal that
            /// marks the GPU buffer as stale.
            /// </summary>
            public event System.EventHandler PropertyChanged;

            private int seed = 0;
            public int Seed
            {
                get
                {
                    return seed;
                }
                set
                {
                    // The equality guard means that assigning the same seed again does not force a
                    // rebuild.
                    if (seed != value)
                    {
                        seed = value;
                        RaisePropertyChanged();
                    }
                }
            }

            private SharpDX.Vector3 width = SharpDX.Vector3.One;
            public SharpDX.Vector3 Width
            {
                get
                {
                    return width;
                }
                set
                {
                    if (width != value)
                    { 
                        width = value;
                        RaisePropertyChanged();
                    }
                }
            }

            private SharpDX.Vector3 input = SharpDX.Vector3.Zero;
            public SharpDX.Vector3 Input
            {
                get
                {
                    return input;
                }
                set
                {
                    if (input != value)
                    { 
                        input = value;
                        RaisePropertyChanged();
                    }
                }
            }

            public FreezeProperties() :base()
            {
                // These assignments equal the field initializers, so the guarded setters raise
                // nothing. No handler is attached yet in any case.
                this.Seed = 0;
                this.Width = Vector3.One;
                this.Input = Vector3.Zero;
            }

            private void RaisePropertyChanged() 
            {
                // With no subscriber, a change is only stored, and nothing is rebuilt.
                if (PropertyChanged != null) 
                {
                    PropertyChanged(this, new System.EventArgs());
                }
            }
        }
        #endregion
        #region Internal 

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
        /// Starts true so that the first DoApply builds the buffer. It goes back to true on every
        /// real property change.
        /// </summary>
        private bool rebuild = true;
        public FreezeBuffer():base()
        {
            this.Properties = new FreezeProperties();
            this.Properties.PropertyChanged += this.Properties_PropertyChanged;
        }
        private void Properties_PropertyChanged(object sender, System.EventArgs e)
        {
            this.rebuild = true;
        }

        private FreezeBuffer.ShaderVariableCache shaderCache;
        private FreezeBuffer.ShaderVariableCache selectionShaderCache;

        /// <summary>
        /// Looks up the shader variables once for the plain effect and once for the selection
        /// variant. DoApply chooses between the two by particles.HasSelector.
        /// </summary>
        protected override void OnInitialize()
        {
            this.shaderCache = this.GetCache<ShaderVariableCache>((e) => new ShaderVariableCache(e));
            this.selectionShaderCache = this.GetSelectionCache<ShaderVariableCache>((e) => new ShaderVariableCache(e));
        }

        protected override bool HasSelectionSupport
        {
            get { return true; }
        }

        /// <summary>
        /// Fills every element with initial + (r - 0.5) * width for each axis, where r comes from
        /// Random.NextDouble in [0, 1). Each axis therefore spans [initial - width/2, initial +
        /// width/2). With Input 0 and Width 1, X lies in [-0.5, 0.5). X, Y and Z are drawn in that
        /// order for each element, so the same seed reproduces the same sequence. A longer array
        /// leaves the earlier elements unchanged.
        /// </summary>
        public static void GenerateVector3( SharpDX.Vector3[] data, int seed, SharpDX.Vector3 width, SharpDX.Vector3 initial )
        {
            Random random = new Random(seed);
            for (int i = 0; i < data.Length; i++)
            {
                float rx = System.Convert.ToSingle(random.NextDouble()) - 0.5f;
                data[i].X = initial.X + rx * width.X;
                float ry = System.Convert.ToSingle(random.NextDouble()) - 0.5f;
                data[i].Y = initial.Y + ry * width.Y;
                float rz = System.Convert.ToSingle(random.NextDouble()) - 0.5f;
                data[i].Z = initial.Z + rz * width.Z;
            }
        }

        protected override void DoApply(RenderContext context, ParticleBehaviourContext particles, EffectInstance shader, ParticleEffectBinderCache particleBindCache)
        {
            // Rebuilds when a property changed or when no buffer exists yet.
            if(rebuild || this.randomBuffer == null)
            {
                  if(this.randomBuffer != null)
                  {
                      this.randomBuffer.Dispose();
                      this.randomBuffer = null;
                  }
                  // The buffer is sized to MaxElementCount rather than the live count, so every
                  // slot that could hold a particle has an offset.
                  int maxCapacity = particles.MaxElementCount;
                  SharpDX.Vector3[] data = new Vector3[maxCapacity];
                  FreezeBuffer.GenerateVector3(data, this.Properties.Seed, this.Properties.Width, this.Properties.Input);
                  // An immutable buffer cannot be updated in place, which is why a change disposes
                  // it and creates a new one.
                  this.randomBuffer = DX11StructuredBuffer.CreateImmutable<Vector3>( this.device, data );
                  // The flag is cleared only after the new buffer exists.
                  this.rebuild = false;
            }

            particles.ApplyCountBuffer(particleBindCache, shader);
            particles.BindForWrite(particleBindCache, ParticleAttribute.Position, false);

            // The variables must come from the cache that belongs to the effect variant in use.
            // Setting them on the other variant would leave the running shader unbound.
            var cache = particles.HasSelector ? this.selectionShaderCache : this.shaderCache;
            cache.Buffer.SetResource(this.randomBuffer.ShaderView);
            cache.Count.Set(this.randomBuffer.ElementCount);

            // DefaultPass is applied directly because the buffer was set through cached variables
            // rather than SetBySemantic.
            this.DefaultPass.Apply(context.Context);
            particles.DispatchAll(context, 64);
            context.CleanUpCS();
        }

        private DX11StructuredBuffer randomBuffer;

        /// <summary>
        /// Holds the count and buffer variables found by semantic in one effect instance.
        /// </summary>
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


        #endregion

    }
}
