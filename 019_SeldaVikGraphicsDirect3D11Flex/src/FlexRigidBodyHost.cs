/*
 * Converts rigid body descriptions into the flattened arrays a Solver expects and keeps host
 * buffers for reading and changing rigid poses later. Append records each body's translation,
 * rotation and parameters, adds its particle indices and rest data to shared lists, and extends
 * offsets so the body's points form one range. Update, called from FlexEnvironmentHost.Apply,
 * recomputes centers and local rest positions for bodies that ask for it, then uploads everything.
 * UpdateStiffness, ReadPose and SetRigidPose then work on solver state through FlexHostBuffer
 * objects created on demand and sized to RigidCount.
 */
using System.Collections.Generic;
using SeldaVik.Core;
using SeldaVik.Core.Collections;
using SharpDX;
using Utilities = SeldaVik.Core.Utilities;


namespace SeldaVik.Graphics.Direct3D11.Flex;

/// <summary>
/// With AutoBuildLocals true (the default), Update replaces the body's translation with the mean of
/// its particles and each RestPosition with the particle's offset from that mean, so only the point
/// indices matter. With it false, the given values are uploaded as they are.
/// </summary>
public sealed class RigidBodyDesc
{
    public StructList<RigidBodyPointDesc> Points = new();
    public Vector3 Position;
    public Quaternion Orientation = Quaternion.Identity;
    public float Stiffness;
    public float Threshold;
    public float Creep;
    public bool AutoBuildLocals = true;
}

public class FlexRigidBodyHost
    {
        /// <summary>
        /// offsets is a prefix list: offsets[i] up to offsets[i + 1] is body i's range in indices,
        /// restPositions and restNormals, so it holds RigidCount + 1 entries once anything is
        /// appended.
        /// </summary>
        private StructList<int> offsets;
        private StructList<int> indices;
        private StructList<Vector3> restPositions;
        private StructList<Vector4> restNormals;
        private StructList<float> stiffness;
        private StructList<float> thresholds;
        private StructList<float> creeps;
        private StructList<Quaternion> rotations;
        private StructList<Vector3> translations;

        private List<RigidBodyDesc> rigidBodies = new List<RigidBodyDesc>();

        public FlexHostBuffer rotationsBuffer;
        public FlexHostBuffer positionsBuffer;
        public FlexHostBuffer stiffnessBuffer;

        /// <summary>
        /// One translation is added per Append, so this counts bodies, not points.
        /// </summary>
        public int RigidCount => translations.Count;

        private Vector3 shapeOffset = new Vector3(0);

        public FlexRigidBodyHost(int capacity)
        {
            offsets = new StructList<int>(capacity);
            indices = new StructList<int>(capacity);
            restPositions = new StructList<Vector3>(capacity);
            restNormals = new StructList<Vector4>(capacity);
            stiffness = new StructList<float>(capacity);
            thresholds = new StructList<float>(capacity);
            creeps = new StructList<float>(capacity);
            rotations = new StructList<Quaternion>(capacity);
            translations = new StructList<Vector3>(capacity);
        }

        public void Append(RigidBodyDesc rigidBody)
        {
            // Seeds the leading 0 once; bodies with 3 and 2 points give offsets 0, 3, 5.
            if(offsets.Count == 0)
            {
                offsets.Add(0);
            }

            translations.Add(rigidBody.Position);
            rotations.Add(rigidBody.Orientation);
            stiffness.Add(rigidBody.Stiffness);
            thresholds.Add(rigidBody.Threshold);
            creeps.Add(rigidBody.Creep);

            for (int i = 0; i < rigidBody.Points.Count; i++)
            {
                ref var point = ref rigidBody.Points.InternalArray [i];

                indices.Add(point.Index);
                restPositions.Add(point.RestPosition);
                restNormals.Add(point.RestNormal);
            }

            offsets.Add(indices.Count);

            rigidBodies.Add(rigidBody);
        }

        private void CalculateRigidLocalPositions(FlexBufferHost bufferHost)
        {
            for (int i = 0; i < RigidCount; i++)
            {
                if (rigidBodies [i].AutoBuildLocals)
                {
                    // count and nextCount bound this body's slice of indices; they are positions,
                    // not a number of points.
                    int count = offsets [i];
                    int nextCount = offsets [i + 1];

                    for (int j = count; j < nextCount; j++)
                    {
                        int index = indices[j];

                        // The rest position is the particle's offset from the body translation, so
                        // CalculateCenterOfMass must run first. For example, a particle at (2,0,0)
                        // with center (1,0,0) gives (1,0,0). The cast drops the inverse mass in w.
                        restPositions[j] = (Vector3)bufferHost.positions[index] - translations[i];
                    }
                }
            }
        }

        private void BuildShapeOffset(FlexBufferHost bufferHost)
        {
            Vector3 offset = new Vector3(0.0f);
            for (int i = 0; i < bufferHost.ParticleCount; i++)
            {
                offset += (Vector3)bufferHost.positions[i];
            }

            offset /= bufferHost.ParticleCount;
        }

        private void CalculateCenterOfMass(FlexBufferHost bufferHost)
        {
            for (int i = 0; i < RigidCount; i++)
            {
                if (rigidBodies [i].AutoBuildLocals)
                {
                    int start = offsets [i];
                    int end = offsets [i + 1];
                    int n = end - start;

                    Vector3 com = Vector3.Zero;
                    for (int j = start; j < end; j++)
                    {
                        int index = indices[j];

                        // shapeOffset is subtracted before averaging and added back after, so the
                        // result is the plain mean: points (0,0,0), (2,0,0) and (1,3,0) give
                        // center (1,1,0).
                        com += (Vector3)bufferHost.positions[index] - shapeOffset;
                    }

                    com /= n;
                    com += shapeOffset;

                    this.translations [i] = com;
                }
            }
        }

        public void Update(Solver solver, FlexBufferHost bufferHost)
        {
            // Order matters: centers are written into translations before local positions are
            // taken relative to them.
            BuildShapeOffset(bufferHost);
            CalculateCenterOfMass(bufferHost);
            CalculateRigidLocalPositions(bufferHost);

            if (RigidCount > 0)
            {
                solver.SetRigids(
                    offsets.InternalArray,
                    indices.InternalArray,
                    restPositions.InternalArray,
                    stiffness.InternalArray,
                    translations.InternalArray,
                    rotations.InternalArray,
                    RigidCount,
                    indices.Count);
            }
        }

        public void UpdateStiffness(Solver solver, float newStiffness)
        {
            if (RigidCount > 0)
            {
                // The buffer is recreated only when the body count has changed since it was made.
                if (stiffnessBuffer != null && stiffnessBuffer.ElementCount != RigidCount)
                {
                    Utilities.SafeDispose(ref stiffnessBuffer);
                }

                if (stiffnessBuffer == null)
                {
                    stiffnessBuffer = FlexHostBuffer.Create<float>(solver.Library, RigidCount);
                }

                var stream = stiffnessBuffer.Map();

                // Every body gets the same stiffness value.
                for (int i = 0; i < RigidCount; i++)
                {
                    stream.Write(newStiffness);
                }

                stiffnessBuffer.Unmap();
                solver.SetRigidBodies(
                    null, null, null, null,
                    stiffnessBuffer,
                    null, null, null, null, RigidCount, indices.Count);
            }
        }

        public unsafe void SetRigidPose(Solver solver, int index, Vector3 position, Quaternion orientation)
        {
            // Reads all current poses first, so that after one entry is overwritten the upload
            // sends every other body's pose back unchanged.
            ReadPose(solver);

            // positionsBuffer stays null when there are no bodies, so nothing is written then.
            if (positionsBuffer != null)
            {
                var posPointer = (Vector3*)positionsBuffer.MapPtr();
                var rotPointer = (Quaternion*)rotationsBuffer.MapPtr();

                posPointer[index] = position;
                rotPointer[index] = orientation;
                positionsBuffer.Unmap();
                rotationsBuffer.Unmap();
                solver.SetRigidBodies(
                    null, null, null, null, null, null, null, rotationsBuffer, positionsBuffer, RigidCount, indices.Count);
            }
        }

        public void ReadPose(Solver solver)
        {
            if(RigidCount > 0)
            {
                // Both buffers are replaced together when the body count changes, which keeps them
                // the same length.
                if (rotationsBuffer != null && rotationsBuffer.ElementCount != RigidCount)
                {
                    Utilities.SafeDispose(ref rotationsBuffer);
                    Utilities.SafeDispose(ref positionsBuffer);
                }

                if (rotationsBuffer == null)
                {
                    positionsBuffer = FlexHostBuffer.Create<Vector3>(solver.Library, RigidCount);
                    rotationsBuffer = FlexHostBuffer.Create<Quaternion>(solver.Library, RigidCount);
                }

                solver.GetRigidBodies(null, null, null, null, null, null, null,
                    rotationsBuffer, positionsBuffer);
            }
        }

        public void Reset()
        {
            offsets.Clear();
            indices.Clear();
            restPositions.Clear();
            restNormals.Clear();
            stiffness.Clear();
            thresholds.Clear();
            creeps.Clear();
            rotations.Clear();
            translations.Clear();

            rigidBodies.Clear();
        }
    }
