/*
 * Creates GPU buffers that a Solver writes into and the renderer reads, sized from a
 * FlexEnvironmentHost whose particle, rigid and triangle data are already appended. Each frame,
 * ReadData copies positions and velocities from the solver, plus whichever optional outputs the
 * options enabled, such as smoothed positions, anisotropy, density, normals, rigid poses and
 * neighbours. WritePositions and WriteVelocities push buffer contents back. It also builds one
 * index-only Geometry for the simulated triangles and one Geometry per display description, all
 * drawing from a shared display index buffer.
 */
using System;
using System.Collections.Generic;
using SeldaVik.Core;
using SeldaVik.Core.Collections;
using SharpDX;
using SharpDX.Direct3D11;
using Utilities = SeldaVik.Core.Utilities;

namespace SeldaVik.Graphics.Direct3D11.Flex
{
    public class FlexEnvironmentD3D : IDisposable
    {
        readonly Direct3D11GraphicsDevice graphicsDevice;

        /// <summary>
        /// Sizes are fixed at construction from the host's particle count. The last argument
        /// matches the element size in bytes: 16 for four floats such as position plus inverse
        /// mass, 12 for three, and 4 for one.
        /// </summary>
        public FlexD3DWriteableBuffer PositionBuffer;
        public FlexD3DWriteableBuffer VelocityBuffer;
        public FlexD3DWriteableBuffer SmoothedPositionBuffer;
        public FlexD3DWriteableBuffer DensityBuffer;
        /// <summary>
        /// These are created only when the matching option is set, otherwise they stay null.
        /// ReadData checks the same options before touching them.
        /// </summary>
        public FlexD3DWriteableBuffer Aniso1, Aniso2, Aniso3;
        public FlexD3DWriteableBuffer RigidPositionBuffer, RigidOrientationBuffer;
        public FlexD3DWriteableBuffer NeighbourCountBuffer, NeighbourBuffer, NeighbourIdToIntBuffer, NeighbourIntToIdBuffer;

        /// <summary>
        /// normalBuffer holds one Vector4 per particle; flexNormalBuffer is made from it for the
        /// solver, and normalView exposes it for reading.
        /// </summary>
        WriteableStructuredBuffer normalBuffer;
        public StructuredBufferReadView normalView;
        FlexDirect3DBuffer flexNormalBuffer;

        public StructuredBufferReadView texcoordView;

        public Geometry geometry;
        public ImmutableIndexBuffer indexBuffer;
        /// <summary>
        /// Shared by every geometry in geometries; each one differs only in topology and index
        /// region.
        /// </summary>
        ImmutableIndexBuffer indexBufferDisplay;

        FlexEnvironmentD3DOptions options;

        public List<Geometry> geometries = new List<Geometry>();

        public FlexEnvironmentD3D(FlexLibrary flexLibrary, Solver solver, FlexEnvironmentHost host, Direct3D11GraphicsDevice graphicsDevice, FlexEnvironmentD3DOptions options)
        {
            this.options = options;
            this.graphicsDevice = graphicsDevice;

            PositionBuffer = new FlexD3DWriteableBuffer(flexLibrary, graphicsDevice, host.bufferHost.ParticleCount, 16);
            VelocityBuffer = new FlexD3DWriteableBuffer(flexLibrary, graphicsDevice, host.bufferHost.ParticleCount, 12);
            SmoothedPositionBuffer = new FlexD3DWriteableBuffer(flexLibrary, graphicsDevice, host.bufferHost.ParticleCount, 16);

            if (options.EnableAnisotropy)
            {
                Aniso1 = new FlexD3DWriteableBuffer(flexLibrary, graphicsDevice, host.bufferHost.ParticleCount, 16);
                Aniso2 = new FlexD3DWriteableBuffer(flexLibrary, graphicsDevice, host.bufferHost.ParticleCount, 16);
                Aniso3 = new FlexD3DWriteableBuffer(flexLibrary, graphicsDevice, host.bufferHost.ParticleCount, 16);
            }

            if (options.EnableDensity)
            {
                DensityBuffer = new FlexD3DWriteableBuffer(flexLibrary, graphicsDevice, host.bufferHost.ParticleCount, 4);
            }

            if (options.EnableRigid)
            {
                RigidPositionBuffer = new FlexD3DWriteableBuffer(flexLibrary, graphicsDevice, host.rigidBodyHost.RigidCount, 12);
                RigidOrientationBuffer = new FlexD3DWriteableBuffer(flexLibrary, graphicsDevice, host.rigidBodyHost.RigidCount, 16);
            }

            if (options.EnableNeightbours)
            {
                // Neighbour buffers are sized from the solver's maximum particle count rather than
                // the host's. The list needs one slot per possible neighbour, so 1000 particles
                // with 64 neighbours each gives 64000 ints.
                NeighbourCountBuffer = new FlexD3DWriteableBuffer(flexLibrary, graphicsDevice, solver.MaxParticles, 4);
                NeighbourIdToIntBuffer = new FlexD3DWriteableBuffer(flexLibrary, graphicsDevice, solver.MaxParticles, 4);
                NeighbourIntToIdBuffer = new FlexD3DWriteableBuffer(flexLibrary, graphicsDevice, solver.MaxParticles, 4);
                NeighbourBuffer = new FlexD3DWriteableBuffer(flexLibrary, graphicsDevice, solver.MaxParticles * solver.MaxNeighborsPerParticle, 4);
            }

            normalBuffer = this.graphicsDevice.ResourceFactory.CreateWriteableStructuredBuffer<Vector4>(host.bufferHost.ParticleCount);
            normalView = normalBuffer.AcquireReadView();

            flexNormalBuffer = FlexDirect3DBuffer.FromStructuredBuffer(flexLibrary, normalBuffer);

            if (options.enableTextureCoordinates)
            {
                // Texture coordinates are uploaded once from the host's internal array, limited to
                // ParticleCount entries.
                using (var texcoordBuffer = this.graphicsDevice.ResourceFactory.CreateImmutableStructuredBuffer(host.bufferHost.textureCoordinates.InternalArray, host.bufferHost.ParticleCount))
                {
                    texcoordView = texcoordBuffer.AcquireReadView();
                }
            }

            if (options.enableTriangleIndices)
            {
                if (host.triangleHost.TriangleCount > 0 && indexBuffer == null)
                {
                    // Builds a TriangleList geometry over the host's triangle indices. It is
                    // skipped when there are no triangles, which leaves geometry and indexBuffer
                    // null.
                    geometry = host.CreateIndexOnlyGeometry(this.graphicsDevice, out indexBuffer);
                }
            }

            // Every display geometry below reads from this one buffer, which holds all appended
            // display indices.
            if (host.geometryDisplayHost.geometryIndices.Count > 0)
            {
                indexBufferDisplay = graphicsDevice.ResourceFactory.CreateImmutableIndexBuffer(host.geometryDisplayHost.geometryIndices.InternalArray, host.geometryDisplayHost.geometryIndices.Count);
            }

            for (int i = 0; i < host.geometryDisplayHost.geometryDescriptions.Count; i++)
            {
                GeometryDisplayDescription geometryDisplayDescription =
                    host.geometryDisplayHost.geometryDescriptions [i];
                var geometryLayout = GeometryLayout.AsPreset(VertexLayoutPreset.Position3_Normal3_UV2);
                var geoBinding = graphicsDevice.GeometryBindingCache.GetBindingId(geometryLayout);
                var geometry = new Geometry(
                    geometryDisplayDescription.topology,
                    geometryLayout,
                    geoBinding,
                    indexBufferDisplay, null);

                // Restricts this geometry to its own slice of the shared display indices:
                // IndexCount indices starting at StartIndex.
                geometry.SetIndexRegion(geometryDisplayDescription.StartIndex, geometryDisplayDescription.IndexCount);

                geometries.Add(geometry);
            }
        }

        /// <summary>
        /// Copies the solver's current particles and velocities into the GPU buffers, using the
        /// counts the buffers were created with.
        /// </summary>
        public void ReadPositionVelocity(Solver solver)
        {
            solver.GetParticles(PositionBuffer.FlexBuffer, PositionBuffer.ElementCount);
            solver.GetVelocities(VelocityBuffer.FlexBuffer, VelocityBuffer.ElementCount);
        }

        /// <summary>
        /// Optional outputs are read under the same option flags that decided which buffers exist,
        /// so a disabled feature is not read into a null buffer.
        /// </summary>
        public void ReadData(Solver solver, bool enableSmoothing)
        {
            ReadPositionVelocity(solver);

            if (enableSmoothing)
            {
                // Smoothed positions, densities and normals use the position buffer's element
                // count, which is one entry per particle.
                solver.GetSmoothParticles(SmoothedPositionBuffer.FlexBuffer, PositionBuffer.ElementCount);
            }

            if (options.EnableAnisotropy)
            {
                solver.GetAnisotropy(Aniso1.FlexBuffer, Aniso2.FlexBuffer, Aniso3.FlexBuffer);
            }

            if (options.EnableDensity)
            {
                solver.GetDensities(DensityBuffer.FlexBuffer, PositionBuffer.ElementCount);
            }

            if (flexNormalBuffer != null)
            {
                solver.GetNormals(flexNormalBuffer, PositionBuffer.ElementCount);
            }

            if (options.EnableRigid)
            {
                // Only orientations and translations are requested; every other rigid argument is
                // null.
                solver.GetRigidBodies(null, null, null, null, null, null, null, RigidOrientationBuffer.FlexBuffer, RigidPositionBuffer.FlexBuffer);
            }
            if (options.EnableNeightbours)
            {
                solver.GetNeighbors(NeighbourBuffer.FlexBuffer, NeighbourCountBuffer.FlexBuffer, NeighbourIdToIntBuffer.FlexBuffer, NeighbourIntToIdBuffer.FlexBuffer);
            }
        }

        /// <summary>
        /// Pushes the GPU buffer contents back to the solver, the reverse of ReadPositionVelocity.
        /// </summary>
        public void WritePositions(Solver solver)
        {
            solver.SetParticles(PositionBuffer.FlexBuffer, PositionBuffer.ElementCount);
        }

        public void WriteVelocities(Solver solver)
        {
            solver.SetVelocities(VelocityBuffer.FlexBuffer, VelocityBuffer.ElementCount);
        }

        /// <summary>
        /// normalView is released before the normalBuffer it reads from.
        /// </summary>
        public void Dispose()
        {
            Utilities.SafeDispose(ref PositionBuffer);
            Utilities.SafeDispose(ref VelocityBuffer);
            Utilities.SafeDispose(ref SmoothedPositionBuffer);
            Utilities.SafeDispose(ref indexBuffer);

            Utilities.SafeDispose(ref normalView);
            Utilities.SafeDispose(ref normalBuffer);
            Utilities.SafeDispose(ref flexNormalBuffer);

            Utilities.SafeDispose(ref texcoordView);

            Utilities.SafeDispose(ref indexBufferDisplay);

            Utilities.SafeDispose(ref DensityBuffer);

            Utilities.SafeDispose(ref Aniso1);
            Utilities.SafeDispose(ref Aniso2);
            Utilities.SafeDispose(ref Aniso3);

            Utilities.SafeDispose(ref RigidPositionBuffer);
            Utilities.SafeDispose(ref RigidOrientationBuffer);

            Utilities.SafeDispose(ref NeighbourCountBuffer);
            Utilities.SafeDispose(ref NeighbourBuffer);
            Utilities.SafeDispose(ref NeighbourIdToIntBuffer);
            Utilities.SafeDispose(ref NeighbourIntToIdBuffer);
        }
    }
}
