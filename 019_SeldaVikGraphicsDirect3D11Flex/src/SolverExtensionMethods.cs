using System;
using System.Linq;
using SeldaVik.Graphics.Direct3D11.Flex.Interop;
using SharpDX;

namespace SeldaVik.Graphics.Direct3D11.Flex
{
    public static class SolverExtensionMethods
    {
        /// <summary>
        /// Assign the array of active particle indices
        /// </summary>
        /// <param name="solver"></param>
        /// <param name="activeBuffer">Array of active indices</param>
        public static void SetActiveIndices(this Solver solver, int[] activeBuffer)
        {
            // The host buffer only lives for the call. The solver is given its contents here, and
            // the buffer is disposed as the using block ends.
            using (var buffer = FlexHostBuffer.CreateWithInitialData(solver.Library, activeBuffer))
            {
                solver.SetActiveIndices(buffer, activeBuffer.Length);
            }

        }

        //---------------------------------------------------------
        // Set/Get Particle Data

        public static void SetParticles(
            this Solver solver,
            Vector4[] particles)
        {
            solver.SetParticles(particles, particles.Length);
        }

        public static void SetParticles(
            this Solver solver,
            Vector4[] particles,
            int particleCount)
        {
            // Only the first particleCount elements are copied, so the array may be larger than
            // the live particle count.
            using (var hostBuffer = FlexHostBuffer.CreateWithInitialData(solver.Library, particles, particleCount))
            {
                solver.SetParticles(hostBuffer, particleCount);
            }

        }

        public static void SetRestParticles(
            this Solver solver,
            Vector4[] particles,
            int particleCount)
        {
            using (var hostBuffer = FlexHostBuffer.CreateWithInitialData(solver.Library, particles, particleCount))
            {
                solver.SetRestState(hostBuffer, particleCount);
            }
        }

        public static void SetParticles(
            this Solver solver,
            Vector3[] particles,
            float mass)
        {
            // Each position gets the same w value. The solver receives it as the fourth component
            // alongside xyz.
            var array = particles.Select(p => new Vector4(p, mass)).ToArray();
            using (var hostBuffer = FlexHostBuffer.CreateWithInitialData(solver.Library, array))
            {
                solver.SetParticles(hostBuffer, particles.Length);
            }
        }

        public static void SetNormals(
            this Solver solver,
            Vector4[] particles)
        {
            using (var hostBuffer = FlexHostBuffer.CreateWithInitialData(solver.Library, particles))
            {
                solver.SetNormals(hostBuffer, particles.Length);
            }
        }

        public static void SetDynamicTriangles(
            this Solver solver,
            int[] indices,
            Vector3[] normals,
            int trianglesCount)
        {
            using (var indicesBuffer = FlexHostBuffer.CreateWithInitialData(solver.Library, indices))
            using (var normalsBuffer = FlexHostBuffer.CreateWithInitialData(solver.Library, normals))
            {
                solver.SetDynamicTriangles(indicesBuffer, normalsBuffer, trianglesCount);
            }
        }

        public static void SetDynamicTriangles(
            this Solver solver,
            int[] indices,
            int trianglesCount)
        {
            using (var indicesBuffer = FlexHostBuffer.CreateWithInitialData(solver.Library, indices))
            {
                // Normals are passed as null, so only the triangle indices are uploaded.
                solver.SetDynamicTriangles(indicesBuffer, null, trianglesCount);
            }
        }

        public static void GetNormals(
            this Solver solver,
            Vector4[] particles)
        {
            using (var hostBuffer = FlexHostBuffer.Create<Vector4>(solver.Library, particles.Length))
            {
                solver.GetNormals(hostBuffer, particles.Length);
                // The read back fills the whole array, since the buffer and fetch count both equal
                // particles.Length.
                hostBuffer.ReadData(particles);
            }
        }

        /// <summary>
        /// Set the particle rest positions
        /// </summary>
        /// <param name="solver"></param>
        /// <param name="restState"></param>
        public static void SetRestState(
            this Solver solver,
            Vector4[] restState)
        {
            using (var hostBuffer = FlexHostBuffer.CreateWithInitialData(solver.Library, restState))
            {
                solver.SetRestState(hostBuffer, restState.Length);
            }
        }

        /// <summary>
        /// Set particle rest state with seperate positions and mass
        /// </summary>
        /// <param name="solver"></param>
        /// <param name="restState"></param>
        /// <param name="mass"></param>
        public static void SetRestParticles(
            this Solver solver,
            Vector3[] restState,
            float mass)
        {
            var array = restState.Select(p => new Vector4(p, mass)).ToArray();
            using (var hostBuffer = FlexHostBuffer.CreateWithInitialData(solver.Library, array))
            {
                solver.SetRestState(hostBuffer, restState.Length);
            }
        }

        /// <summary>
        /// Helper to give each particle its own phase, equal to its index
        /// </summary>
        /// <param name="solver"></param>
        /// <param name="count"></param>
        public static void SetDifferentPhase(
            this Solver solver,
            int count)
        {
            // Phase i is given to particle i, so each of the first count particles ends up with a
            // distinct phase value.
            var indices = new int[count];
            for (int i = 0; i < indices.Length; i++)
                indices[i] = i;

            using (var indexBuffer = FlexHostBuffer.CreateWithInitialData(solver.Library, indices))
            {
                solver.SetPhases(indexBuffer, indices.Length);
            }
            
        }

        /// <summary>
        /// Set the phase of multiple particles at once
        /// </summary>
        /// <param name="solver"></param>
        /// <param name="phase">The phase to set on all the particles</param>
        /// <param name="count"></param>
        public static void SetPhase(
            this Solver solver,
            int phase,
            int count)
        {
            // Every one of the first count particles gets the same phase value.
            var indices = new int[count];
            for (int i = 0; i < indices.Length; i++)
                indices[i] = phase;

            using (var indexBuffer = FlexHostBuffer.CreateWithInitialData(solver.Library, indices))
            {
                solver.SetPhases(indexBuffer, indices.Length);
            }
        }

        public static void SetVelocity(
            this Solver solver,
            Vector3 velocity,
            int count)
        {
            // Fills count slots with one velocity so that the first count particles all share it.
            var indices = new Vector3[count];
            for (int i = 0; i < indices.Length; i++)
                indices[i] = velocity;

            using (var indexBuffer = FlexHostBuffer.CreateWithInitialData(solver.Library, indices))
            {
                solver.SetVelocities(indexBuffer, count);
            }
        }

        public static void SetPhases(
            this Solver solver,
            int[] phases,
            int elementCount)
        {
            // Only elementCount phases are copied and sent, so phases may be longer than needed.
            using (var buffer = FlexHostBuffer.CreateWithInitialData(solver.Library, phases, elementCount))
            {
                solver.SetPhases(buffer, elementCount);
            }
        }

        public static void GetParticles(
            this Solver solver,
            Vector4[] particles,
            int count)
        {
            // The host buffer is sized to the whole array, but only count elements are fetched and
            // read back. Count must not exceed particles.Length.
            using (var hostBuffer = FlexHostBuffer.Create<Vector4>(solver.Library, particles.Length))
            {
                solver.GetParticles(hostBuffer, count);
                hostBuffer.ReadData(particles, count);
            }
        }

        public static void GetSmoothParticles(
            this Solver solver,
            Vector4[] particles,
            int count)
        {
            using (var hostBuffer = FlexHostBuffer.Create<Vector4>(solver.Library, particles.Length))
            {
                solver.GetSmoothParticles(hostBuffer, count);
                hostBuffer.ReadData(particles, count);
            }
        }

        public static void SetVelocities(
            this Solver solver,
            Vector3[] velocities)
        {
            solver.SetVelocities(velocities, velocities.Length);
        }

        public static void SetVelocities(
            this Solver solver,
            Vector3[] velocities,
            int count)
        {
            // The whole array is copied into the host buffer, but only count velocities are sent
            // to the solver. Count must not exceed velocities.Length.
            using (var hostBuffer = FlexHostBuffer.CreateWithInitialData(solver.Library, velocities))
            {
                solver.SetVelocities(hostBuffer, count);
            }
        }

        public static void GetVelocities(
            this Solver solver,
            Vector3[] velocities,
            int count)
        {
            using (var hostBuffer = FlexHostBuffer.Create<Vector3>(solver.Library, velocities.Length))
            {
                solver.GetVelocities(hostBuffer, count);
                hostBuffer.ReadData(velocities, count);
            }
        }

        public static void InitializeParticlesUniformMass(
            this Solver solver,
            Vector3[] positions,
            float invMass)
        {
            var particles = new Vector4[positions.Length];
            for (int i = 0; i < particles.Length; i++)
            {
                // Each particle is stored as xyz plus the shared invMass in w. For example,
                // (1,2,3) with invMass 0.5 becomes (1,2,3,0.5).
                particles[i] = new Vector4(positions[i], invMass);
            }
            solver.SetParticles(particles);
        }

        public static void InitializeParticlesUniformMassWithRestState(
            this Solver solver,
            Vector3[] positions,
            float invMass)
        {
            var particles = new Vector4[positions.Length];
            for (int i = 0; i < particles.Length; i++)
            {
                particles[i] = new Vector4(positions[i], invMass);
            }
            solver.SetParticles(particles);
            // The same array goes in as both current and rest state, so the rest pose starts out
            // equal to the initial positions.
            solver.SetRestState(particles);
        }

        public static void InitializeActiveParticles(
            this Solver solver,
            Vector4[] particles)
        {
            solver.SetParticles(particles);
            // Activates indices 0 to Length-1, so every uploaded particle is simulated.
            solver.SetActive(particles.Length);
        }

        public static void SetActive(
            this Solver solver,
            int count)
        {
            // The active set is the identity range 0..count-1. A count of zero gives an empty
            // active set.
            var active = new int[count];
            for (int i = 0; i < active.Length; i++)
                active[i] = i;
            solver.SetActiveIndices(active);
        }
        /// <summary>
        /// Queries the number of active particles, allocates an array of
        /// that size and fills it with the active particle indices.
        /// </summary>
        /// <param name="solver"></param>
        /// <returns></returns>
        public static int[] GetActiveIndices(
            this Solver solver)
        {
            // The array is sized from the solver's current active count, so an empty active set
            // returns an empty array.
            var active = new int[solver.GetActiveCount()];
            using (var hostBuffer = FlexHostBuffer.Create<int>(solver.Library, active.Length))
            {
                solver.GetActiveIndices(hostBuffer);
                hostBuffer.ReadData(active);
            }

            return active;
        }

        //---------------------------------------------------------
        // Cloth, Ropes, Constraints and Inflatables

        public static void SetSprings(
            this Solver solver,
            int[] springs,
            float[] restLengths,
            float[] stiffness)
        {
            using (var hostBufferSprings = FlexHostBuffer.CreateWithInitialData(solver.Library, springs))
            using (var hostBufferRestLength = FlexHostBuffer.CreateWithInitialData(solver.Library, restLengths))
            using (var hostBufferStiffness = FlexHostBuffer.CreateWithInitialData(solver.Library, stiffness))
            {
                // The spring count is taken from restLengths.Length, so springs must hold twice
                // that many indices and stiffness must match it in length.
                solver.SetSprings(hostBufferSprings, hostBufferRestLength, hostBufferStiffness, restLengths.Length);
            }
        }

        public static void SetSprings(
            this Solver solver,
            int[] springs,
            float[] restLengths,
            float[] stiffness,
            int count)
        {
            using (var hostBufferSprings = FlexHostBuffer.CreateWithInitialData(solver.Library, springs))
            using (var hostBufferRestLength = FlexHostBuffer.CreateWithInitialData(solver.Library, restLengths))
            using (var hostBufferStiffness = FlexHostBuffer.CreateWithInitialData(solver.Library, stiffness))
            {
                // Only the first count springs are used, but each whole array is still copied into
                // its host buffer.
                solver.SetSprings(hostBufferSprings, hostBufferRestLength, hostBufferStiffness, count);
            }
        }

        /// <summary>
        /// Set the data for a group of rigid bodies, and wait until the next call to update for the results to use
        /// </summary>
        /// <param name="solver"></param>
        /// <param name="offsets">The particle offsets of rigid body i in the indices array</param>
        /// <param name="indices">The mapping of indices to particle positions</param>
        /// <param name="restPositions">The rest-space location of the i'th rigid in the indices array</param>
        /// <param name="restNormals">The (unit) normal of the i'th particle in the indices array</param>
        /// <param name="stiffness">The stiffness of the link between the particle and the current rigid body position</param>
        /// <param name="thresholds">The motion threshold at which creep starts to occur</param>
        /// <param name="creeps">The rate at which the rest pose deforms interpolating from rigid to deformed shape</param>
        /// <param name="translations"></param>
        /// <param name="rotations">The orientation of the i'th rigid body</param>
        /// <param name="rigidCount">The number of rigid bodies</param>
        /// <param name="indicesCount">The total number of entries in the indices array</param>
        public static void SetRigids(
            this Solver solver,
            int[] offsets,
            int[] indices,
            Vector3[] restPositions,
            Vector4[] restNormals,
            float[] stiffness,
            float[] thresholds,
            float[] creeps,
            Vector3[] translations,
            Quaternion[] rotations,
            int rigidCount,
            int indicesCount)
        {
            // Offsets is a prefix table of rigidCount + 1 entries: body i owns indices[offsets[i]]
            // up to indices[offsets[i+1]] exclusive, so two bodies of 3 and 5 particles use
            // offsets {0, 3, 8} and indicesCount 8. Dropping the extra entry would leave the last
            // body without an end.
            using (var hostBufferOffsets = FlexHostBuffer.CreateWithInitialData(solver.Library, offsets, rigidCount + 1))
            using( var hostBufferIndices = FlexHostBuffer.CreateWithInitialData(solver.Library, indices, indicesCount))
            using( var hostBufferRestPositions = FlexHostBuffer.CreateWithInitialData(solver.Library, restPositions, indicesCount))
            using( var hostBufferRestNormals = FlexHostBuffer.CreateWithInitialData(solver.Library, restNormals, indicesCount))
            using( var hostBufferStiffness = FlexHostBuffer.CreateWithInitialData(solver.Library, stiffness, rigidCount))
            using( var hostBufferThresholds = FlexHostBuffer.CreateWithInitialData(solver.Library, thresholds, rigidCount))
            using( var hostBufferCreeps = FlexHostBuffer.CreateWithInitialData(solver.Library, creeps, rigidCount))
            using (var hostBufferTranslations = FlexHostBuffer.CreateWithInitialData(solver.Library, translations, rigidCount))
            using ( var hostBufferRotations = FlexHostBuffer.CreateWithInitialData(solver.Library, rotations, rigidCount))
            {
                // The native call takes rotations before translations, the reverse of this
                // method's parameter order. Keep the buffer order as written when editing either
                // signature.
                solver.SetRigidBodies(
                    hostBufferOffsets,
                    hostBufferIndices,
                    hostBufferRestPositions,
                    hostBufferRestNormals,
                    hostBufferStiffness,
                    hostBufferThresholds,
                    hostBufferCreeps,
                    hostBufferRotations,
                    hostBufferTranslations,
                    rigidCount,
                    indicesCount);
            }
        }

        /// <summary>
        /// Set the data for a group of rigid bodies, and wait until the next call to update for the results to use
        /// </summary>
        /// <param name="solver"></param>
        /// <param name="offsets">The particle offsets of rigid body i in the indices array</param>
        /// <param name="indices">The mapping of indices to particle positions</param>
        /// <param name="restPositions">The rest-space location of the i'th rigid in the indices array</param>
        /// <param name="restNormals">The (unit) normal of the i'th particle in the indices array</param>
        /// <param name="stiffness">The stiffness of the link between the particle and the current rigid body position</param>
        /// <param name="translations"></param>
        /// <param name="rotations">The orientation of the i'th rigid body</param>
        /// <param name="rigidCount">The number of rigid bodies</param>
        /// <param name="indicesCount">The total number of entries in the indices array</param>
        public static void SetRigids(
            this Solver solver,
            int[] offsets,
            int[] indices,
            Vector3[] restPositions,
            Vector4[] restNormals,
            float[] stiffness,
            Vector3[] translations,
            Quaternion[] rotations,
            int rigidCount,
            int indicesCount)
        {
            using (var hostBufferOffsets = FlexHostBuffer.CreateWithInitialData(solver.Library, offsets, rigidCount + 1))
            using( var hostBufferIndices = FlexHostBuffer.CreateWithInitialData(solver.Library, indices, indicesCount))
            using( var hostBufferRestPositions = FlexHostBuffer.CreateWithInitialData(solver.Library, restPositions, indicesCount))
            using( var hostBufferRestNormals = FlexHostBuffer.CreateWithInitialData(solver.Library, restNormals, indicesCount))
            using( var hostBufferStiffness = FlexHostBuffer.CreateWithInitialData(solver.Library, stiffness, rigidCount))
            using( var hostBufferTranslations = FlexHostBuffer.CreateWithInitialData(solver.Library, translations, rigidCount))
            using ( var hostBufferRotations = FlexHostBuffer.CreateWithInitialData(solver.Library, rotations, rigidCount))
            {
                // Thresholds and creeps are passed as null, which the lower-level wrapper turns
                // into a zero native pointer, so this overload sets rigids without creep data.
                solver.SetRigidBodies(
                    hostBufferOffsets,
                    hostBufferIndices,
                    hostBufferRestPositions,
                    hostBufferRestNormals,
                    hostBufferStiffness,
                    null,
                    null,
                    hostBufferRotations,
                    hostBufferTranslations,
                    rigidCount,
                    indicesCount);
            }
        }

        /// <summary>
        /// Set the data for a group of rigid bodies, and wait until the next call to update for the results to use
        /// </summary>
        /// <param name="solver"></param>
        /// <param name="offsets">The particle offsets of rigid body i in the indices array</param>
        /// <param name="indices">The mapping of indices to particle positions</param>
        /// <param name="restPositions">The rest-space location of the i'th rigid in the indices array</param>
        /// <param name="stiffness">The stiffness of the link between the particle and the current rigid body position</param>
        /// <param name="translations"></param>
        /// <param name="rotations">The orientation of the i'th rigid body</param>
        /// <param name="rigidCount">The number of rigid bodies</param>
        /// <param name="indicesCount">The total number of entries in the indices array</param>
        public static void SetRigids(
            this Solver solver,
            int[] offsets,
            int[] indices,
            Vector3[] restPositions,
            float[] stiffness,
            Vector3[] translations,
            Quaternion[] rotations,
            int rigidCount,
            int indicesCount)
        {
            using (var hostBufferOffsets = FlexHostBuffer.CreateWithInitialData(solver.Library, offsets, rigidCount + 1))
            using( var hostBufferIndices = FlexHostBuffer.CreateWithInitialData(solver.Library, indices, indicesCount))
            using( var hostBufferRestPositions = FlexHostBuffer.CreateWithInitialData(solver.Library, restPositions, indicesCount))
            using( var hostBufferStiffness = FlexHostBuffer.CreateWithInitialData(solver.Library, stiffness, rigidCount))
            using( var hostBufferTranslations = FlexHostBuffer.CreateWithInitialData(solver.Library, translations, rigidCount))
            using ( var hostBufferRotations = FlexHostBuffer.CreateWithInitialData(solver.Library, rotations, rigidCount))
            {
                // Rest normals, thresholds and creeps all go down as zero pointers. Only offsets,
                // indices, rest positions, stiffness, rotations and translations are uploaded.
                solver.SetRigidBodies(
                    hostBufferOffsets,
                    hostBufferIndices,
                    hostBufferRestPositions,
                    null,
                    hostBufferStiffness,
                    null,
                    null,
                    hostBufferRotations,
                    hostBufferTranslations,
                    rigidCount,
                    indicesCount);
            }
        }

        /// <summary>
        /// Initialise spring lengths to match the rest distance between two particles, uses the CPU
        /// so should be used infrequently
        /// </summary>
        /// <param name="solver"></param>
        /// <param name="particles">The particles to use</param>
        /// <param name="springsFrom">The index of the first particle to connect</param>
        /// <param name="springsTo">The index of the second particle to connect to</param>
        /// <param name="stiffness">The stiffness to initialise the connection with</param>
        public static void InitializeSprings(
            this Solver solver,
            Vector4[] particles,
            int[] springsFrom,
            int[] springsTo,
            float stiffness)
        {
            // The two index arrays pair up by position, so a length mismatch is rejected before
            // anything is allocated or uploaded.
            if (springsFrom.Length != springsTo.Length)
                throw new InvalidOperationException("Spings array must match");

            var springLengths = new float[springsFrom.Length];
            // Springs go down as flat pairs: spring i is stored at 2*i and 2*i+1, so from {0,1}
            // and to {1,2} become {0,1,1,2}.
            var springs = new int[springsTo.Length * 2];
            var springStiffness = new float[springsFrom.Length];
            
            for (int i = 0; i < springsTo.Length; i++)
            {
                Vector3 from = (Vector3)particles[springsFrom[i]];
                Vector3 to = (Vector3)particles[springsTo[i]];
                
                // The rest length is the current distance between the two particles, using xyz
                // only; the w component is left out by the Vector3 cast. Particles at (0,0,0) and
                // (3,4,0) give 5.
                springLengths[i] = Vector3.Distance(from, to);
                springs[(i*2)] = springsFrom[i];
                springs[(i*2)+1] = springsTo[i];
                springStiffness[i] = stiffness;
            }
            
            // The particles are uploaded as well, so the solver's positions match the ones the
            // rest lengths were measured from.
            solver.SetParticles(particles);
            solver.SetSprings(springs,springLengths, springStiffness);
        }

        /// <summary>
        /// Initialise spring lengths to match the rest distance between two particles, uses the CPU
        /// so should be used infrequently
        /// </summary>
        /// <param name="solver"></param>
        /// <param name="particles">The particles to use</param>
        /// <param name="springs">The spring indices, stored as sequential pairs</param>
        /// <param name="stiffness">The stiffness to use for each spring</param>
        public static void InitializeSprings(
            this Solver solver,
            Vector4[] particles,
            int[] springs,
            float stiffness)
        {
            // Springs hold pairs, so an odd length leaves the last index out of the count and it
            // is never read.
            var count = springs.Length/2;
            var restLengths = new float[count];
            var stiffnessArray = new float[count];
            
            for (int i = 0; i < springs.Length/2; i++)
            {
                // The pair for spring i sits at 2*i and 2*i+1. Both must be valid indices into
                // particles, or the lookup throws.
                Vector3 from = (Vector3)particles[springs[i*2]];
                Vector3 to = (Vector3)particles[springs[(i*2)+1]];
                
                restLengths[i] = Vector3.Distance(from, to);
                stiffnessArray[i] = stiffness;
            }
            
            solver.SetParticles(particles);
            // The full springs array is uploaded while the count comes from restLengths, so a
            // trailing odd index goes into the buffer but is not counted.
            solver.SetSprings(springs, restLengths, stiffnessArray);
        }
        
        public static void GetSprings(
            this Solver solver,
            int[] springs,
            float[] restLengths,
            float[] stiffness)
        {
            using (var hostBufferSprings = FlexHostBuffer.Create<int>(solver.Library, springs.Length))
            using (var hostBufferRestLength = FlexHostBuffer.Create<float>(solver.Library, restLengths.Length))
            using(var hostBufferStiffness = FlexHostBuffer.Create<float>(solver.Library, stiffness.Length))
            {
                // The element count comes from restLengths.Length. The springs array is expected
                // to hold two indices per spring, so for 4 springs it is 8 ints long while
                // restLengths and stiffness are 4.
                solver.GetSprings(hostBufferSprings, hostBufferRestLength, hostBufferStiffness, restLengths.Length);
                hostBufferSprings.ReadData(springs);
                hostBufferRestLength.ReadData(restLengths);
                hostBufferStiffness.ReadData(stiffness);
            }
        }
        
        public static void SetInflatables(
            this Solver solver,
            int[] trioffsets,
            int[] triCount,
            float[] restVolumes,
            float[] pressure,
            float[] scale,
            int count)
        {
            using (var hostBufferTrioffsets = FlexHostBuffer.CreateWithInitialData(solver.Library, trioffsets))
            using (var hostBufferTriCount = FlexHostBuffer.CreateWithInitialData(solver.Library, triCount))
            using (var hostBufferRestVolumes = FlexHostBuffer.CreateWithInitialData(solver.Library, restVolumes))
            using (var hostBufferPressure = FlexHostBuffer.CreateWithInitialData(solver.Library, pressure))
            using (var hostBufferScale = FlexHostBuffer.CreateWithInitialData(solver.Library, scale))
            {
                // The inflatable count is taken from trioffsets.Length; the count parameter is not
                // passed on. The other four arrays are expected to be at least that long.
                solver.SetInflatables(
                    hostBufferTrioffsets,
                    hostBufferTriCount,
                    hostBufferRestVolumes,
                    hostBufferPressure,
                    hostBufferScale,
                    trioffsets.Length);
            }
        }
        
        //---------------------------------------------------------
        // Setters
        
        /// <summary>
        /// Assign a host buffer of active particle indices to the solver
        /// </summary>
        /// <param name="solver"></param>
        /// <param name="activeBuffer">Host buffer generated from <see cref="FlexHostBuffer"/></param>
        /// <param name="count">The number of active indices to copy from the buffer</param>
        public static unsafe void SetActiveIndices(this Solver solver, IFlexBuffer activeBuffer, int count)
        {
            // The copy description is built on the stack and passed by address. It only has to
            // stay valid for the length of the native call, which is the scope of this method.
            var description = new CopyDescription(count);
            FlexImports.NvFlexSetActive(solver.NativePointer, activeBuffer.NativePointer, new IntPtr(&description));
        }
        
        public static void SetInflatables(this Solver solver, IFlexBuffer startTri, IFlexBuffer numTris, IFlexBuffer restVolume, IFlexBuffer overPressure, IFlexBuffer scale, int count)
        {
            FlexImports.NvFlexSetInflatables(solver.NativePointer,startTri.NativePointer, numTris.NativePointer,restVolume.NativePointer, overPressure.NativePointer, scale.NativePointer, count);
        }
        
        //---------------------------------------------------------
        // Getters

        /// <summary>
        /// Return the solver defined array of active particle indices.
        /// This is the per-solver mapping between all particles submitted
        /// via SetParticles() and the set of particles to be simulated.
        /// You can use this as a way to set sparser array of particles to
        /// simulate on the GPU without copying all particle properties
        /// </summary>
        /// <param name="solver"></param>
        /// <param name="activeBuffer"> the buffer to store mapping , need to already been allocated with needed size </param>
        public static void GetActiveIndices(this Solver solver, IFlexBuffer activeBuffer)
        {
            // No copy description is passed, so no element count is given here. The buffer must
            // already hold at least GetActiveCount() ints.
            FlexImports.NvFlexGetActive(solver.NativePointer, activeBuffer.NativePointer, IntPtr.Zero);
        }

        //---------------------------------------------------------
        // Set/Get Particle Data

        public static void SetActiveCount(this Solver solver, int activeCount)
        {
            FlexImports.NvFlexSetActiveCount(solver.NativePointer, activeCount);
        }

        public static int GetActiveCount(this Solver solver)
        {
            return FlexImports.NvFlexGetActiveCount(solver.NativePointer);
        }

        public static unsafe void SetParticles(this Solver solver, IFlexBuffer flexBuffer, int count)
        {
            var description = new CopyDescription(count);
            FlexImports.NvFlexSetParticles(solver.NativePointer, flexBuffer.NativePointer, new IntPtr(&description));
        }

        public static unsafe void GetParticles(this Solver solver, IFlexBuffer flexBuffer, int count)
        {
            var description = new CopyDescription(count);
            FlexImports.NvFlexGetParticles(solver.NativePointer, flexBuffer.NativePointer, new IntPtr(&description));
        }

        public static unsafe void SetNormals(this Solver solver, IFlexBuffer flexBuffer, int count)
        {
            var description = new CopyDescription(count);
            FlexImports.NvFlexSetNormals(solver.NativePointer, flexBuffer.NativePointer, new IntPtr(&description));
        }

        public static unsafe void GetNormals(this Solver solver, IFlexBuffer flexBuffer, int count)
        {
            var description = new CopyDescription(count);
            FlexImports.NvFlexGetNormals(solver.NativePointer, flexBuffer.NativePointer, new IntPtr(&description));
        }


        public static unsafe void GetSmoothParticles(this Solver solver, IFlexBuffer flexBuffer, int count)
        {
            var description = new CopyDescription(count);
            FlexImports.NvFlexGetSmoothParticles(solver.NativePointer, flexBuffer.NativePointer, new IntPtr(&description));
        }

        public static unsafe void SetRestState(this Solver solver, IFlexBuffer flexBuffer, int count)
        {
            var description = new CopyDescription(count);
            FlexImports.NvFlexSetRestParticles(solver.NativePointer, flexBuffer.NativePointer, new IntPtr(&description));
        }

        public static unsafe void GetRestState(this Solver solver, IFlexBuffer flexBuffer, int count)
        {
            var description = new CopyDescription(count);
            FlexImports.NvFlexGetRestParticles(solver.NativePointer, flexBuffer.NativePointer, new IntPtr(&description));
        }

        public static unsafe void SetVelocities(this Solver solver, IFlexBuffer flexBuffer, int count)
        {
            var description = new CopyDescription(count);
            FlexImports.NvFlexSetVelocities(solver.NativePointer, flexBuffer.NativePointer, new IntPtr(&description));
        }

        public static unsafe void GetVelocities(this Solver solver, IFlexBuffer flexBuffer, int count)
        {
            var description = new CopyDescription(count);
            FlexImports.NvFlexGetVelocities(solver.NativePointer, flexBuffer.NativePointer, new IntPtr(&description));
        }

        public static unsafe void SetPhases(this Solver solver, IFlexBuffer flexBuffer, int count)
        {
            var description = new CopyDescription(count);
            FlexImports.NvFlexSetPhases(solver.NativePointer, flexBuffer.NativePointer, new IntPtr(&description));
        }

        public static unsafe void GetPhases(this Solver solver, IFlexBuffer flexBuffer, int count)
        {
            var description = new CopyDescription(count);
            FlexImports.NvFlexGetPhases(solver.NativePointer, flexBuffer.NativePointer, new IntPtr(&description));
        }
        
        public static void GetPhases(this Solver solver, int[] phases, int count)
        {
            // The host buffer is sized to the whole array, while count limits both the fetch and
            // the read back.
            using (var hostBuffer = FlexHostBuffer.Create<int>(solver.Library, phases.Length))
            {
                solver.GetPhases(hostBuffer, count);
                hostBuffer.ReadData(phases, count);
            }
        }

        public static void SetDynamicTriangles(this Solver solver, IFlexBuffer indicesBuffer, IFlexBuffer normalsBuffer, int numTris)
        {
            // A null normals buffer becomes a zero pointer, so triangles can be set without
            // per-triangle normals.
            FlexImports.NvFlexSetDynamicTriangles(solver.NativePointer, indicesBuffer.NativePointer, normalsBuffer?.NativePointer ?? IntPtr.Zero, numTris);
        }

        public static void GetDynamicTriangles(this Solver solver, IFlexBuffer indicesBuffer, IFlexBuffer normalsBuffer, int numTris)
        {
            FlexImports.NvFlexGetDynamicTriangles(solver.NativePointer, indicesBuffer.NativePointer, normalsBuffer?.NativePointer ?? IntPtr.Zero, numTris);
        }

        public static void SetSprings(this Solver solver, IFlexBuffer indicesBuffer, IFlexBuffer restLengthBuffer,IFlexBuffer stiffnessBuffer, int count)
        {
            FlexImports.NvFlexSetSprings(solver.NativePointer, indicesBuffer.NativePointer, restLengthBuffer.NativePointer, stiffnessBuffer.NativePointer, count);
        }

        public static void SetRigidBodies(this Solver solver, IFlexBuffer offsetBuffer, IFlexBuffer indicesBuffer,
            IFlexBuffer restPositionBuffer, IFlexBuffer restNormalBuffer, IFlexBuffer stiffnessBuffer, IFlexBuffer thresholdBuffer,
            IFlexBuffer creepsBuffer, IFlexBuffer rotationBuffer, IFlexBuffer translationBuffer, int count, int indicesCount)
        {
            // Any buffer given as null becomes IntPtr.Zero, so callers can leave optional rigid
            // arrays out instead of building empty buffers.
            FlexImports.NvFlexSetRigids(solver.NativePointer, offsetBuffer?.NativePointer ?? IntPtr.Zero,
                indicesBuffer?.NativePointer ?? IntPtr.Zero, restPositionBuffer?.NativePointer ?? IntPtr.Zero, 
                restNormalBuffer?.NativePointer ?? IntPtr.Zero, stiffnessBuffer?.NativePointer ?? IntPtr.Zero,
                thresholdBuffer?.NativePointer ?? IntPtr.Zero, creepsBuffer?.NativePointer ?? IntPtr.Zero,
                rotationBuffer?.NativePointer ?? IntPtr.Zero, translationBuffer?.NativePointer ?? IntPtr.Zero, count,indicesCount);
        }
        
        public static void GetRigidBodies(this Solver solver, IFlexBuffer offsetBuffer, IFlexBuffer indicesBuffer,
            IFlexBuffer restPositionBuffer, IFlexBuffer restNormalBuffer, IFlexBuffer stiffnessBuffer, IFlexBuffer thresholdBuffer,
            IFlexBuffer creepsBuffer, IFlexBuffer rotationBuffer, IFlexBuffer translationBuffer)
        {
            FlexImports.NvFlexGetRigids(solver.NativePointer, offsetBuffer?.NativePointer ?? IntPtr.Zero,
                indicesBuffer?.NativePointer ?? IntPtr.Zero, restPositionBuffer?.NativePointer ?? IntPtr.Zero, 
                restNormalBuffer?.NativePointer ?? IntPtr.Zero, stiffnessBuffer?.NativePointer ?? IntPtr.Zero,
                thresholdBuffer?.NativePointer ?? IntPtr.Zero, creepsBuffer?.NativePointer ?? IntPtr.Zero,
                rotationBuffer?.NativePointer ?? IntPtr.Zero, translationBuffer?.NativePointer ?? IntPtr.Zero);
        }
        
        public static void GetSprings(this Solver solver, IFlexBuffer indicesBuffer, IFlexBuffer restLengthBuffer,IFlexBuffer stiffnessBuffer, int count)
        {
            FlexImports.NvFlexGetSprings(solver.NativePointer, indicesBuffer.NativePointer, restLengthBuffer.NativePointer, stiffnessBuffer.NativePointer, count);
        }

        public static unsafe void GetDensities(this Solver solver, IFlexBuffer flexBuffer, int count)
        {
            var description = new CopyDescription(count);
            FlexImports.NvFlexGetDensities(solver.NativePointer, flexBuffer.NativePointer, new IntPtr(&description));
        }
        
        public static void GetDiffuseParticles(this Solver solver, IFlexBuffer positionBuffer, IFlexBuffer velocityBuffer, IFlexBuffer indicesBuffer)
        {
            FlexImports.NvFlexGetDiffuseParticles(solver.NativePointer, positionBuffer.NativePointer,
                velocityBuffer.NativePointer, indicesBuffer.NativePointer);
        }

        public static void GetAnisotropy(this Solver solver, IFlexBuffer q1Buffer, IFlexBuffer q2Buffer, IFlexBuffer q3Buffer)
        {
            FlexImports.NvFlexGetAnisotropy(solver.NativePointer, q1Buffer.NativePointer, q2Buffer.NativePointer,
                q3Buffer.NativePointer, IntPtr.Zero);
        }

        public static void GetContacts(this Solver solver, IFlexBuffer planesBuffer, IFlexBuffer velocityBuffer, IFlexBuffer indicesBuffer, IFlexBuffer contactCountBuffer)
        {
            FlexImports.NvFlexGetContacts(solver.NativePointer, planesBuffer.NativePointer, velocityBuffer.NativePointer, indicesBuffer.NativePointer, contactCountBuffer.NativePointer);
        }
        
        public static void GetNeighbors(this Solver solver, IFlexBuffer neigborBuffer, IFlexBuffer countBuffer, IFlexBuffer apiToInternal, IFlexBuffer internalToApi)
        {
            FlexImports.NvFlexGetNeighbors(solver.NativePointer, neigborBuffer.NativePointer, countBuffer.NativePointer, 
                apiToInternal.NativePointer, internalToApi.NativePointer);
        }
    }
}
