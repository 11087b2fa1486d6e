/*
 * Holds the settings for a particle system: the particle count, which optional per-particle
 * attributes are enabled, whether a GPU counter is used and whether emission happens only on
 * reset. Every setter compares against the stored value first and raises PropertyChanged only on a
 * real change, so assigning the same value again is silent. The event carries plain EventArgs, so
 * a listener learns that something changed but not which property.
 */
using SeldaVik.Core.Attributes;
using System;

namespace EvveTo.Particles
{
    public class ParticleSystemProperties
    {
        /// <summary>
        /// Defaults to 65536 particles with every flag off. GpuCounter, EnableEmitterID and
        /// EnableCollisionData are not assigned here and start false as field defaults.
        /// </summary>
        public ParticleSystemProperties()
        {
            this.particleCount = 65536;
            this.enableAge = false;
            this.enableColor = false;
            this.enableNormals = false;
            this.enableRotation = false;
            this.enableSize = false;
            this.enableMiscID = false;
            this.enableMass = false;
            this.emitOnResetOnly = false;            
        }
        
        /// <summary>
        /// ParticleSystemRegion.Reset sizes the particle data, the collision buffer and the
        /// aggregate selection from this count. It also converts the count to uint with a checked
        /// cast, which cannot overflow because values below 1 are rejected here.
        /// </summary>
        [Name("Count")]
        public int ParticleCount
        {
            get
            {
                return this.particleCount;
            }
            set
            {
                // An equal value returns early, before validation, so the range check and the
                // event run only for a real change. For example, setting 65536 on a fresh instance
                // does nothing.
                if (!(this.particleCount == value))
                {
                    // This checks the new value, so a value below 1 is
                    // never stored.
                    if (value < 1)
                    {
                        throw new ArgumentOutOfRangeException("ParticleCount", "Particle Count must be at least 1");
                    }

                    this.particleCount = value;
                    this.RaisePropertyChanged();
                }
            }
        }

        /// <summary>
        /// ParticleSystemRegion.Reset passes this flag to the counter handler and to every region
        /// context, and Update passes it again when a region context needs a reset.
        /// </summary>
        [Name("Gpu Counter")]
        public bool GpuCounter
        {
            get
            {
                return this.useGPUCounter;
            }
            set
            {
                if (!(this.useGPUCounter == value))
                {
                    this.useGPUCounter = value;
                    this.RaisePropertyChanged();
                }
            }
        }

        /// <summary>
        /// Each Enable flag selects an optional per-particle attribute. ParticleSystemRegion.Reset
        /// hands the whole object to ParticleDataStore and to the shader factory, which decide what
        /// the flags change.
        /// </summary>
        [Name("Enable Colors")]
        public bool EnableColor
        {
            get
            {
                return this.enableColor;
            }
            set
            {
                if (!(this.enableColor == value))
                {
                    this.enableColor = value;
                    this.RaisePropertyChanged();
                }
            }
        }

        [Name("Enable Age")]
        public bool EnableAge
        {
            get
            {
                return this.enableAge;
            }
            set
            {
                if (!(this.enableAge == value))
                {
                    this.enableAge = value;
                    this.RaisePropertyChanged();
                }
            }
        }

        [Name("Enable Size")]
        public bool EnableSize
        {
            get
            {
                return this.enableSize;
            }
            set
            {
                if (!(this.enableSize == value))
                {
                    this.enableSize = value;
                    this.RaisePropertyChanged();
                }
            }
        }

        [Name("Enable Rotation")]
        public bool EnableRotation
        {
            get
            {
                return this.enableRotation;
            }
            set
            {
                if (!(this.enableRotation == value))
                {
                    this.enableRotation = value;
                    this.RaisePropertyChanged();
                }
            }
        }

        [Name("Enable Normals")]
        public bool EnableNormals
        {
            get
            {
                return this.enableNormals;
            }
            set
            {
                if (!(this.enableNormals == value))
                {
                    this.enableNormals = value;
                    this.RaisePropertyChanged();
                }
            }
        }

        [Name("Enable EmitterID")]
        public bool EnableEmitterID
        {
            get
            {
                return this.enableEmitterID;
            }
            set
            {
                if (!(this.enableEmitterID == value))
                {
                    this.enableEmitterID = value;
                    this.RaisePropertyChanged();
                }
            }
        }

        [Name("Enable Colission Data")]
        public bool EnableCollisionData
        {
            get
            {
                return this.enableCollisionData;
            }
            set
            {
                if (!(this.enableCollisionData == value))
                {
                    this.enableCollisionData = value;
                    this.RaisePropertyChanged();
                }
            }
        }

        [Name("Enable Misc ID")]
        public bool EnableMiscID
        {
            get
            {
                return this.enableMiscID;
            }
            set
            {
                if (!(this.enableMiscID == value))
                {
                    this.enableMiscID = value;
                    this.RaisePropertyChanged();
                }
            }
        }

        [Name("Enable Mass")]
        public bool EnableMass
        {
            get
            {
                return this.enableMass;
            }
            set
            {
                if (!(this.enableMass == value))
                {
                    this.enableMass = value;
                    this.RaisePropertyChanged();
                }
            }
        }

        [Name("Emit on reset only")]
        public bool EmitOnReset
        {
            get
            {
                return this.emitOnResetOnly;
            }
            set
            {
                if (!(this.emitOnResetOnly == value))
                {
                    this.emitOnResetOnly = value;
                    this.RaisePropertyChanged();
                }
            }
        }

        /// <summary>
        /// Checks for subscribers before raising, since invoking a null event field throws. The
        /// sender is this instance and the arguments are empty.
        /// </summary>
        private void RaisePropertyChanged()
        {
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new EventArgs());
            }
        }
        /// <summary>
        /// Shared by every setter and raised synchronously inside it, after the new value has been
        /// stored.
        /// </summary>
        public event EventHandler PropertyChanged;


        /// <summary>
        /// Always at least 1: the setter rejects smaller values and the constructor stores 65536.
        /// </summary>
        private int particleCount;
        private bool useGPUCounter;
        private bool enableColor;
        private bool enableAge;
        private bool enableSize;
        private bool enableNormals;
        private bool enableRotation;
        private bool enableEmitterID;
        private bool enableCollisionData;
        private bool enableMiscID;
        private bool enableMass;
        private bool emitOnResetOnly;
    }
}
