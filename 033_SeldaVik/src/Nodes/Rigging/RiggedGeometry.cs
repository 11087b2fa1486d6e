/*
 * Builds the GPU data for skinned meshes from an imported scene and evaluates the scene's node
 * hierarchy at a point in an animation. RiggedGeometry walks the scene's meshes and keeps only
 * those with faces, vertices and bones; for each it creates geometry plus per-vertex weight and
 * index buffers. It also joins the bone names and offset matrices of all kept meshes and records
 * where each mesh's bones start. SceneAnimationController turns one animation into translation and
 * rotation curves and returns a matrix per node name for a given time. VertexWeightLoader packs up
 * to four bone influences per vertex.
 */
using Assimp;
using SeldaVik.Graphics.Direct3D11;
using SeldaVik.Library.Graphics.Direct3D11;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using SharpDX;
using SeldaVik.Core.Maths;
using SeldaVik.Core.Maths.Animation;
using Quaternion = SharpDX.Quaternion;

namespace SeldaVik.Nodes.Rigging
{
    public class RiggedGeometry : IDisposable
    {
        /// <summary>
        /// meshSubset, subsets, boneIndexBuffer and boneWeightBuffer are parallel: entry n of each
        /// belongs to the same kept mesh.
        /// </summary>
        public List<Mesh> meshSubset = new List<Mesh>();
        public List<Geometry> subsets = new List<Geometry>();
        public List<StructuredBufferReadView> boneIndexBuffer = new List<StructuredBufferReadView>();
        public List<StructuredBufferReadView> boneWeightBuffer = new List<StructuredBufferReadView>();

        private StructuredBufferReadView bindPoseBuffer;
        private StructuredBufferReadView lookupBoneBuffer;
        private string[] boneNames;
        /// <summary>
        /// The sum of BoneCount over kept meshes, which equals the length of boneNames and the
        /// number of bind pose matrices.
        /// </summary>
        private int boneCount = 0;

        public List<SceneAnimationController> animationControllers = new List<SceneAnimationController>();
        public RiggedGeometry(Direct3D11GraphicsDevice device, Scene scene)
        {
            for (int i = 0; i < scene.AnimationCount; i++)
            {
                animationControllers.Add(new SceneAnimationController(scene, i));
            }

            List<uint> lookupBone = new List<uint>();
            uint totalBoneIndex = 0;
            List<Matrix4x4> bindPose = new List<Matrix4x4>();
            List<string> boneNames = new List<string>();
            for (int i1 = 0; i1 < scene.Meshes.Length; i1++)
            {
                Mesh mesh = scene.Meshes[i1];
                // Meshes without faces, vertices or bones are skipped entirely, so subset indices
                // can differ from scene mesh indices.
                if (mesh.FaceCount > 0 && mesh.VertexCount > 0 && mesh.HasBones)
                {
                    Geometry newSubset = AssimpGeometryBuilder.Load(device, mesh, out _);
                    subsets.Add(newSubset);
                    meshSubset.Add(mesh);

                    boneCount += mesh.BoneCount;

                    boneNames.AddRange(mesh.Bones.Select(b => b.Name));
                    // Bone look up table
                    lookupBone.Add(totalBoneIndex);
                    totalBoneIndex += (uint)mesh.BoneCount;

                    // Bone weights
                    var boneData = VertexWeightLoader.LoadBoneData(mesh);
                    // The using block disposes the buffer object once a read view is taken; only
                    // the view is stored, and it is released in Dispose.
                    using (var immutableBuffer = device.ResourceFactory.CreateImmutableStructuredBuffer(boneData.Item1, boneData.Item1.Length))
                    {
                        boneWeightBuffer.Add(immutableBuffer.AcquireReadView());
                    }
                    using (var immutableBuffer = device.ResourceFactory.CreateImmutableStructuredBuffer(boneData.Item2, boneData.Item2.Length))
                    {
                        boneIndexBuffer.Add(immutableBuffer.AcquireReadView());
                    }

                    // Offset matrices are appended in the same order as the bone names, so index k
                    // in the bind pose buffer and in BoneNames refers to the same bone.
                    bindPose.AddRange(mesh.Bones.Select(b => b.OffsetMatrix));
                }
            }

            // Built after the loop with one entry per kept mesh; with no kept meshes the array is
            // empty.
            using (var immutableBuffer = device.ResourceFactory.CreateImmutableStructuredBuffer(lookupBone.ToArray()))
            {
                lookupBoneBuffer = immutableBuffer.AcquireReadView();
            }

            this.boneNames = boneNames.ToArray();

            using (var immutableBuffer = device.ResourceFactory.CreateImmutableStructuredBuffer(bindPose.ToArray()))
            {
                bindPoseBuffer = immutableBuffer.AcquireReadView();
            }
        }

        public StructuredBufferReadView BoneLookupTable
        {
            get { return lookupBoneBuffer; }
        }

        public StructuredBufferReadView BindPose
        {
            get { return bindPoseBuffer; }
        }

        public string[] BoneNames
        {
            get { return boneNames; }
        }

        public int BoneCount
        {
            get { return boneCount; }
        }

        public int SubsetCount
        {
            get { return subsets.Count; }
        }

        /// <summary>
        /// Releases every read view created in the constructor.
        /// </summary>
        public void Dispose()
        {
            foreach (var sub in boneWeightBuffer)
            {
                sub.Dispose();
            }
            foreach (var sub in boneIndexBuffer)
            {
                sub.Dispose();
            }
            if (bindPoseBuffer != null)
                bindPoseBuffer.Dispose();
            if (lookupBoneBuffer != null)
                lookupBoneBuffer.Dispose();
        }
    }

    public class SceneAnimationController
    {
        Scene scene;
        Dictionary<string, GenericAnimationCurve<Vector3>> translationTimeLine;
        Dictionary<string, GenericAnimationCurve<Quaternion>> rotationTimeLine;
        float minTime, maxTime;

        /// <summary>
        /// Curves for the chosen animation index are built once here; Traverse only samples them.
        /// </summary>
        public SceneAnimationController(Scene scene, int animationIndex)
        {
            if (scene.AnimationCount == 0) throw new ArgumentException("Scene has no animation setup");
            this.scene = scene;
            translationTimeLine = AnimationLoader.LoadTranslation(scene.Animations[animationIndex]);
            rotationTimeLine = AnimationLoader.LoadRotation(scene.Animations[animationIndex]);

            minTime = 0;
            // Curves are sampled between 0 and the animation's duration in ticks.
            maxTime = (float)scene.Animations[animationIndex].DurationInTicks;
        }

        /// <summary>
        /// The same dictionary is cleared and refilled by every Traverse call, so a returned result
        /// is overwritten by the next call.
        /// </summary>
        Dictionary<string, Matrix> result = new Dictionary<string, Matrix>(128);
        public Dictionary<string, Matrix> Traverse(float time)
        {
            // The input time is mapped from the 0 to 1 range onto 0 to the duration in ticks
            // before sampling; e.g. with a 100-tick duration, 0.25 maps to 25.
            float t = ValueMap.MapWrap(time, 0f, 1f, minTime, maxTime);

            result.Clear();
            TraverseNode(scene.RootNode, result, t);
            return result;
        }

        /// <summary>
        /// Recursion is depth first from the root, and each node is added before its children are
        /// visited, so combinedTransforms already holds node.Parent.Name when a child reads it.
        /// </summary>
        private unsafe void TraverseNode(Node node, Dictionary<string, Matrix> combinedTransforms, float time)
        {
            // Nodes with a translation channel take their local transform from the animation; all
            // others use their static transform from the file.
            if (translationTimeLine.ContainsKey(node.Name))
            {
                var transC = translationTimeLine[node.Name];
                var rotC = rotationTimeLine[node.Name];

                Quaternion rotationQuat = rotC.GetValue(time);


                Vector3 transVec = transC.GetValue(time);
                // Builds a matrix from the sampled rotation about the origin and the sampled
                // translation, with unit scale.
                Matrix animTrafo = Matrix.Transformation(Vector3.Zero, Quaternion.Identity, Vector3.One, Vector3.Zero, rotationQuat, transVec);
                if (node.Parent != null)
                {
                    // SharpDX matrices use row vectors, so local times parent applies the node's
                    // own transform first and the parent's after it.
                    animTrafo = animTrafo * combinedTransforms[node.Parent.Name];
                }
                // Add throws if two nodes in the hierarchy share a name.
                combinedTransforms.Add(node.Name, animTrafo);
            }
            else
            {
                Matrix4x4 m2 = node.Transform;
                // The Assimp matrix is transposed to match SharpDX's row-vector convention, then
                // its 16 floats are reinterpreted in place as a SharpDX Matrix.
                m2.Transpose();
                Matrix4x4* m2Ptr = &m2;
                Matrix* m1Ptr = (Matrix*)m2Ptr;
                Matrix t = (*m1Ptr);

                if (node.Parent != null)
                {
                    t = t * combinedTransforms[node.Parent.Name];
                }
                combinedTransforms.Add(node.Name, t);
            }
            if (node.ChildCount > 0)
            {
                foreach (var child in node.Children)
                {
                    TraverseNode(child, combinedTransforms, time);
                }
            }
        }
    }

    public static class VertexWeightLoader
    {
        /// <summary>
        /// Returns per-vertex weights and bone indices as parallel arrays of length VertexCount; a
        /// vertex with no influences gets all zeros.
        /// </summary>
        public static Tuple<Vector4[], Int4[]> LoadBoneData(Mesh mesh)
        {
            var weightData = new Vector4[mesh.VertexCount];
            var indexData = new Int4[mesh.VertexCount];

            List<VertexWeight>[] vertexWeights = new List<VertexWeight>[mesh.VertexCount];
            for (int i = 0; i < vertexWeights.Length; i++)
            {
                vertexWeights[i] = new List<VertexWeight>();
            }

            if (mesh.HasBones)
            {
                for (int i = 0; i < mesh.Bones.Length; i++)
                {
                    Bone bone = mesh.Bones[i];
                    if (bone.HasVertexWeights)
                    {
                        for (int j = 0; j < bone.VertexWeightCount; j++)
                        {
                            VertexWeight vw = bone.VertexWeights[j];
                            // VertexWeight is reused as a carrier: its VertexID here holds the
                            // bone's index within this mesh, not a vertex.
                            vertexWeights[vw.VertexID].Add(new VertexWeight((uint)i, vw.Weight));
                        }
                    }
                }
            }

            for (int i = 0; i < mesh.VertexCount; i++)
            {
                int[] indices = new int[4];
                float[] weights = new float[4];
                // Only the first four influences, in bone order, are kept; unused slots stay at
                // index 0 with weight 0.
                for (int j = 0; j < vertexWeights[i].Count && j < 4; j++)
                {
                    // E.g. a vertex influenced by bones 2 and 7 with weights 0.6 and 0.4 becomes
                    // indices (2, 7, 0, 0) and weights (0.6, 0.4, 0, 0).
                    indices[j] = (int)vertexWeights[i][j].VertexID;
                    weights[j] = vertexWeights[i][j].Weight;
                }
                weightData[i] = new Vector4(weights);
                indexData[i] = new Int4(indices);
            }
            return new Tuple<Vector4[], Int4[]>(weightData, indexData);
        }
    }
}
