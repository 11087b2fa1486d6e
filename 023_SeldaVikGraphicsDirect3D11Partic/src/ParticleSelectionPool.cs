using System;
using System.Collections.Generic;

namespace SeldaVik.Graphics.Direct3D11.Particles
{
    /// <summary>
    /// Describes a pool of instances of <see cref="ParticleSelection"/> based 
    /// on a given call constructing them. The pool has methods which handles the rent
    /// and return of instances.
    /// </summary>
    public class ParticleSelectionPool : IDisposable
    {
        private Func<ParticleSelection> particleSelectionBuilder;

        private Stack<ParticleSelection> available = new Stack<ParticleSelection>();
        private Stack<ParticleSelection> inuse = new Stack<ParticleSelection>();

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="particleSelectionBuilder">Builder used to construct new instances
        /// of <see cref="ParticleSelection"/> in case there are none.</param>
        public ParticleSelectionPool(Func<ParticleSelection> particleSelectionBuilder)
        {
            this.particleSelectionBuilder = particleSelectionBuilder;
        }

        /// <summary>
        /// Rent an instance of <see cref="ParticleSelection"/>. The instance is 
        /// ready for use just after acquisiton. A new instance is built in case
        /// there are none. In any case, the pool takes over the internal
        /// instance handling.
        /// <para>
        /// Subsequent calls to <see cref="Reset"/> will make the rent instance to
        /// return to the pool and make it available again.
        /// </para>
        /// </summary>
        public ParticleSelection AcquireSelection()
        {
            // Reuses a previously returned selection before building a new one, so the number
            // built equals the peak number rented at once.
            if (available.Count > 0)
            {
                var selection = available.Pop();
                inuse.Push(selection);
                return selection;
            }
            else
            {
                // The builder's result is pushed unchecked; a null from it would later fail in
                // Dispose.
                var selection = particleSelectionBuilder();
                inuse.Push(selection);
                return selection;
            }
        }

        /// <summary>
        /// Returns all rent instances of <see cref="ParticleSelection"/> to the
        /// pool and make it available again without disposing any instance.
        /// </summary>
        public void Reset()
        {
            // Callers must stop using rented selections after Reset, since the next
            // AcquireSelection may hand the same instance out again.
            while (inuse.Count > 0)
                available.Push(inuse.Pop());
        }

        /// <summary>
        /// Dispose all instances internally handled by the pool releasing
        /// all its resources.
        /// </summary>
        public void Dispose()
        {
            // Disposes rented and available instances alike, so rented selections become unusable.
            while (inuse.Count > 0)
                inuse.Pop().Dispose();

            while (available.Count > 0)
                available.Pop().Dispose();
        }
    }
}
