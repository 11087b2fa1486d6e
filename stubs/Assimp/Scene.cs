// Stand-in for the Assimp importer library (AssimpNet, namespace Assimp), not served here: the
// scene an import gives, with the members its callers read. See AssimpImporter.cs and README.md.
using System.Collections.Generic;

namespace Assimp
{
    public class Scene
    {
        public Mesh[] Meshes = new Mesh[0];
        public Material[] Materials = new Material[0];
        public Animation[] Animations = new Animation[0];
        public Node RootNode;

        public int MeshCount => Meshes.Length;
        public bool HasMaterials => Materials.Length > 0;
        public int AnimationCount => Animations.Length;
    }

    public class Node
    {
        public string Name;
        public Node Parent;
        public Matrix4x4 Transform = Matrix4x4.Identity;
        public Node[] Children = new Node[0];
        public int[] MeshIndices = new int[0];

        public int ChildCount => Children.Length;
        public int MeshCount => MeshIndices.Length;
    }

    /// <summary>A triangle mesh: vertices with their attributes, three indices a face.</summary>
    public class Mesh
    {
        public string Name;
        public Vector3D[] Vertices = new Vector3D[0];
        public Vector3D[] Normals = new Vector3D[0];
        public Vector3D[] Tangents = new Vector3D[0];
        public Vector3D[] BiTangents = new Vector3D[0];
        public Bone[] Bones = new Bone[0];
        public int MaterialIndex;

        internal Vector3D[] TextureCoords;
        internal uint[] Indices = new uint[0];

        public int VertexCount => Vertices.Length;
        public int FaceCount => Indices.Length / 3;
        public bool HasBones => Bones.Length > 0;
        public int BoneCount => Bones.Length;
        public bool HasTangentBasis => Tangents.Length > 0 && BiTangents.Length > 0;

        public bool HasTextureCoords(int channel)
        {
            return channel == 0 && TextureCoords != null;
        }

        /// <summary>The texture coordinates of a channel (u, v, 0), or null.</summary>
        public Vector3D[] GetTextureCoords(int channel)
        {
            return HasTextureCoords(channel) ? TextureCoords : null;
        }

        /// <summary>No vertex colours are imported.</summary>
        public bool HasVertexColors(int channel)
        {
            return false;
        }

        public uint[] GetIndices()
        {
            // This returns the mesh's own index array, so a caller that writes into it changes the
            // mesh. AssimpNet builds a new array from the mesh's faces on each call.
            return Indices;
        }
    }

    public class Material
    {
        public string Name;
    }

    public class Bone
    {
        public string Name;
        public Matrix4x4 OffsetMatrix = Matrix4x4.Identity;
        public VertexWeight[] VertexWeights = new VertexWeight[0];

        public bool HasVertexWeights => VertexWeights.Length > 0;
        public int VertexWeightCount => VertexWeights.Length;
    }

    public struct VertexWeight
    {
        public uint VertexID;
        public float Weight;

        public VertexWeight(uint vertexID, float weight)
        {
            VertexID = vertexID;
            Weight = weight;
        }
    }

    public class Animation
    {
        public double DurationInTicks;
        public List<NodeAnimationChannel> NodeAnimationChannels = new List<NodeAnimationChannel>();
    }

    public class NodeAnimationChannel
    {
        public string NodeName;
        public List<VectorKey> PositionKeys = new List<VectorKey>();
        public List<QuaternionKey> RotationKeys = new List<QuaternionKey>();
    }

    public struct VectorKey
    {
        public double Time;
        public Vector3D Value;
    }

    public struct QuaternionKey
    {
        public double Time;
        public Quaternion Value;
    }
}
