/*
 * Holds the settings a particle system is built from: attribute flags, capacity, counter kind,
 * emission rules, spatial structure and neighbour limit. Each setter stores the value and raises
 * PropertyChanged only when it actually changes, so assigning the current value is silent. Clone
 * copies the fields directly.
 */
using System;

namespace SeldaVik.Graphics.Direct3D11.Particles
{
    public sealed class ParticleSystemProperties
    {

        private ParticleAttribute attributeFlags;
        private int particleCount;
        private bool useGPUCounter;
        private bool emitOnResetOnly;
        private bool stopEmitWhenFull;
        private SpatialStructureKind spatialStructure;
        private bool emitLast;
        private int maxNeighbours;

        public SpatialStructureKind SpatialStructure
        {
            get => spatialStructure;
            set
            {
                if (spatialStructure != value)
                {
                    spatialStructure = value;
                    RaisePropertyChanged();
                }
            }
        }
        
           
        public ParticleAttribute Attributes
        {
            get => attributeFlags;
            set
            {
                if (attributeFlags != value)
                {
                    attributeFlags = value;
                    RaisePropertyChanged();
                }
            }
        }

        public int Count
        {
            get => particleCount;
            set
            {
                if (particleCount != value)
                {
                    // The range check only runs for a new value. Values below 1 throw before
                    // anything is stored, so the count stays at least 1 (65536 by default).
                    if (value < 1)
                        throw new ArgumentOutOfRangeException("ParticleCount", "Particle Count must be at least 1");
                    particleCount = value;
                    RaisePropertyChanged();
                }
            }
        }

        public int MaxNeighbours
        {
            get => maxNeighbours;
            set
            {
                if (maxNeighbours != value)
                {
                    if (maxNeighbours < 0)
                        throw new ArgumentOutOfRangeException("ParticleCount", "Particle Count must be zero or greater");
                    maxNeighbours = value;
                    RaisePropertyChanged();
                }
            }
        }

        /// <summary>
        /// Read by ParticleSystem.Apply: when true, emission happens only on the first step after
        /// construction or Reset.
        /// </summary>
        public bool EmitOnResetOnly
        {
            get => emitOnResetOnly;
            set
            {
                if (emitOnResetOnly != value)
                {
                    emitOnResetOnly = value;
                    RaisePropertyChanged();
                }
            }
        }

        /// <summary>
        /// ParticleSystem's constructor reads this once to pick a GPU or CPU count manager;
        /// changing it afterwards does not swap the manager of an existing system.
        /// </summary>
        public bool GpuCounter
        {
            get => useGPUCounter;
            set
            {
                if (useGPUCounter != value)
                {
                    useGPUCounter = value;
                    RaisePropertyChanged();
                }
            }
        }

        /// <summary>
        /// When true, each emitter is skipped while the count handler reports the system full; when
        /// false, emitters keep running regardless.
        /// </summary>
        public bool StopEmitWhenFull
        {
            get => stopEmitWhenFull;
            set
            {
                if (stopEmitWhenFull != value)
                {
                    stopEmitWhenFull = value;
                    RaisePropertyChanged();
                }
            }
        }

        /// <summary>
        /// True by default, so emitters run after integration; false moves emission to the start of
        /// the step, before selections and behaviours.
        /// </summary>
        public bool EmitLast
        {
            get => emitLast;
            set
            {
                if (emitLast != value)
                {
                    emitLast = value;
                    RaisePropertyChanged();
                }
            }
        }

        /// <summary>
        /// Fields are assigned directly, so no PropertyChanged fires during construction and the
        /// Count check is not applied to the default.
        /// </summary>
        public ParticleSystemProperties()
        {
            attributeFlags = ParticleAttribute.Position | ParticleAttribute.Velocity | ParticleAttribute.Force;
            emitOnResetOnly = false;
            useGPUCounter = false;
            stopEmitWhenFull = false;
            particleCount = 65536;
            spatialStructure = SpatialStructureKind.None;
            emitLast = true;
            maxNeighbours = 96;
        }

        /// <summary>
        /// The object initializer writes private fields rather than properties, so no validation or
        /// PropertyChanged runs, and the copy starts with no subscribers.
        /// </summary>
        public ParticleSystemProperties Clone()
        {
            return new ParticleSystemProperties
            {
                attributeFlags = attributeFlags,
                emitOnResetOnly = emitOnResetOnly,
                particleCount = particleCount,
                stopEmitWhenFull = stopEmitWhenFull,
                useGPUCounter = useGPUCounter,
                spatialStructure = spatialStructure,
                emitLast = emitLast,
                maxNeighbours = maxNeighbours
            };
        }

        /// <summary>
        /// Raised with EventArgs.Empty, so handlers learn that something changed but not which
        /// property.
        /// </summary>
        public event EventHandler PropertyChanged;

        void RaisePropertyChanged()
        {
            PropertyChanged?.Invoke(this, EventArgs.Empty);
        }


    }
}
