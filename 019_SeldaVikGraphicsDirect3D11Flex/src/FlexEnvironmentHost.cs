/*
 * Gathers all simulation input in one place. FlexEnvironmentHost owns separate hosts for
 * particles, springs, triangles, inflatables, display geometry and rigid bodies, forwards Append
 * calls to them, and uploads them all to a Solver in Apply. Springs receive the particle positions
 * when appended, and rigid bodies compute their centers from those positions during Apply. Reset
 * empties every host so the same object can be filled again.
 */
using SeldaVik.Core;
using SeldaVik.Core.Collections;
using SharpDX;

namespace SeldaVik.Graphics.Direct3D11.Flex
{
    public struct FlexEnvironmentInitOptions
    {
        public bool SelfCollide, SelfCollideFilter, InitAllAsActive;
        public bool EnableRestState;
        public bool EnableFluid;

        /// <summary>
        /// Fields not set here, such as EnableFluid, keep their default of false.
        /// </summary>
        public static FlexEnvironmentInitOptions Default => new FlexEnvironmentInitOptions()
                                                            {
                                                                InitAllAsActive = true, SelfCollide = true,
                                                                SelfCollideFilter = false, EnableRestState = false
                                                            };
    }

    public class FlexEnvironmentHost
    {
        public FlexBufferHost bufferHost;
        public FlexSpringListHost springHost;
        public FlexTriangleHost triangleHost;
        public FlexInflatableHost inflatableHost;
        public FlexGeometryDisplayHost geometryDisplayHost;
        public FlexRigidBodyHost rigidBodyHost;


        private int NvFlexMakePhaseWithChannels(int group, int particleFlags, int shapeChannels)
        {
            return (((group) & (int)Interop.FlexPhase.GroupMask) | ((particleFlags) & (int)Interop.FlexPhase.PhaseFlagsMask) | ((shapeChannels) & (int)Interop.FlexPhase.PhaseShapeChannelMask));
        }

        public FlexEnvironmentHost(int bufferCapacity, int springCapacity, int triangleCapacity)
        {
            bufferHost = new FlexBufferHost(bufferCapacity);
            springHost = new FlexSpringListHost(springCapacity);
            triangleHost = new FlexTriangleHost(triangleCapacity);
            // The inflatable and rigid hosts start with fixed capacities rather than the caller's
            // values, and the display host reuses triangleCapacity.
            inflatableHost = new FlexInflatableHost(16);
            geometryDisplayHost = new FlexGeometryDisplayHost(triangleCapacity);
            rigidBodyHost = new FlexRigidBodyHost(1024);
        }

        public void AppendParticle(Vector3 position, float invMass, Vector3 velocity)
        {
            bufferHost.Append(position, invMass, velocity);
        }

        public void AppendParticle(Vector3 position, float invMass, Vector3 velocity, Vector2 texCoord)
        {
            bufferHost.Append(position, invMass, velocity, texCoord);
        }

        /// <summary>
        /// The spring host receives the current particle positions together with the two particle
        /// indices.
        /// </summary>
        public void AppendString(int from, int to, float stiffness)
        {
            springHost.Append(bufferHost.positions, from, to, stiffness);
        }

        public void AppendTriangle(int i0, int i1, int i2, Vector3 normal)
        {
            triangleHost.Append(i0, i1, i2, normal);
        }

        public void AppendDisplayIndex(int index)
        {
            geometryDisplayHost.Append(index);
        }

        public void AppendGeometryDescription(GeometryDisplayDescription desc)
        {
            geometryDisplayHost.AddGeometry(desc);
        }

        public void Reset()
        {
            bufferHost.Reset();
            springHost.Reset();
            triangleHost.Reset();
            inflatableHost.Reset();
            geometryDisplayHost.Reset();
            rigidBodyHost.Reset();
        }

        public void Apply(Solver solver, FlexEnvironmentInitOptions options)
        {
            var particleCount = bufferHost.ParticleCount;

            // Without InitAllAsActive, only the active count is set, not the active list.
            if (options.InitAllAsActive)
            {
                solver.SetActive(particleCount);
            }

            solver.SetActiveCount(particleCount);

            // The particle host goes first and the rigid host last; the rigid host reads
            // bufferHost positions to compute centers and local offsets.
            bufferHost.Update(solver, options);
            springHost.Update(solver);
            triangleHost.Update(solver);
            inflatableHost.Update(solver);
            rigidBodyHost.Update(solver, bufferHost);
        }
    }
}
