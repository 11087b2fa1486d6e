/*
 * Collects particle data on the CPU in parallel lists, with one entry per particle in positions,
 * velocities, texture coordinates and group index, and uploads it to a Solver in Update. Append
 * tags each particle with the current group counter and NewGroupIndex advances it. Reset clears
 * everything and restarts the counter at zero. Phases are built only in Update, from each
 * particle's group and the flags chosen in the options.
 */
using System;
using SeldaVik.Core.Collections;
using SharpDX;

namespace SeldaVik.Graphics.Direct3D11.Flex
{
    public class FlexBufferHost
    {
        public StructList<Vector4> positions;
        StructList<Vector3> velocities;
        public StructList<int> groupIndex;
        StructList<int> phase;

        public StructList<Vector2> textureCoordinates;
        public int ParticleCount => positions.Count;

        public FlexBufferHost(int capacity)
        {
            positions = new StructList<Vector4>(capacity);
            velocities = new StructList<Vector3>(capacity);
            textureCoordinates = new StructList<Vector2>(capacity);
            groupIndex = new StructList<int>(capacity);
            phase = new StructList<int>(capacity);
        }


        public void SetCapacity(int newCapacity)
        {
            positions.SetCapacity(newCapacity);
            velocities.SetCapacity(newCapacity);
            textureCoordinates.SetCapacity(newCapacity);
            groupIndex.SetCapacity(newCapacity);
            phase.SetCapacity(newCapacity);
        }

        /// <summary>
        /// Particles added through this overload get a zero texture coordinate, which keeps
        /// textureCoordinates the same length as positions.
        /// </summary>
        public void Append(Vector3 position, float invMass, Vector3 velocity)
        {
            Append(position, invMass, velocity, Vector2.Zero);
        }

        public void Append(Vector3 position, float invMass, Vector3 velocity, Vector2 texCoord)
        {
            // The inverse mass is stored in the w component, so one Vector4 per particle carries
            // both position and mass.
            positions.Add(new Vector4(position, invMass));
            velocities.Add(velocity);
            textureCoordinates.Add(texCoord);
            groupIndex.Add(currentGroupIndex);
        }

        private int currentGroupIndex = 0;

        /// <summary>
        /// Particles appended after this call fall into a new group, which goes into the group bits
        /// of their phase.
        /// </summary>
        public void NewGroupIndex()
        {
            currentGroupIndex++;
        }

        public void Update(Solver solver, FlexEnvironmentInitOptions options)
        {
            solver.SetParticles(positions.InternalArray, positions.Count);
            solver.SetVelocities(velocities.InternalArray, velocities.Count);

            // flags holds only the phase bits taken from the options; the group is added per
            // particle below.
            int flags = 0;
            if (options.SelfCollide) flags = flags | (int)Interop.FlexPhase.SelfCollide;
            if (options.SelfCollideFilter) flags = flags | (int)Interop.FlexPhase.SelfCollideFilter;
            if (options.EnableFluid) flags = flags | (int)Interop.FlexPhase.Fluid;

            phase.SetCapacity(ParticleCount);
            for (int i = 0; i < ParticleCount; i++)
            {
                phase[i] = NvFlexMakePhaseWithChannels(groupIndex[i], flags, (int)Interop.FlexPhase.PhaseShapeChannelMask);
            }
                
            solver.SetPhases(phase.InternalArray, ParticleCount);

            if (options.EnableRestState)
            {
                solver.SetRestParticles(positions.InternalArray, positions.Count);
            }
        }

        /// <summary>
        /// Packs a phase value by masking each argument into its own field with the
        /// Interop.FlexPhase masks and OR-ing the three results.
        /// </summary>
        private int NvFlexMakePhaseWithChannels(int group, int particleFlags, int shapeChannels)
        {
            return (((group) & (int)Interop.FlexPhase.GroupMask) | ((particleFlags) & (int)Interop.FlexPhase.PhaseFlagsMask) | ((shapeChannels) & (int)Interop.FlexPhase.PhaseShapeChannelMask));
        }

        public void Reset()
        {
            positions.Clear();
            velocities.Clear();
            textureCoordinates.Clear();
            groupIndex.Clear();
            phase.Clear();

            currentGroupIndex = 0;
        }
    }
}
