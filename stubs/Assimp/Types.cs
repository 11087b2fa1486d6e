// Stand-in for the Assimp importer library (AssimpNet, namespace Assimp), not served here: the
// value types its callers read. See AssimpImporter.cs and README.md.
using System;

namespace Assimp
{
    public struct Vector3D
    {
        public float X, Y, Z;

        public Vector3D(float x, float y, float z)
        {
            X = x;
            Y = y;
            Z = z;
        }
    }

    public struct Quaternion
    {
        public float W, X, Y, Z;

        public Quaternion(float w, float x, float y, float z)
        {
            W = w;
            X = x;
            Y = y;
            Z = z;
        }
    }

    /// <summary>A row-major 4x4 matrix acting on column vectors (A1..A4 the first row).</summary>
    public struct Matrix4x4
    {
        public float A1, A2, A3, A4, B1, B2, B3, B4, C1, C2, C3, C4, D1, D2, D3, D4;

        public static Matrix4x4 Identity => new Matrix4x4 { A1 = 1, B2 = 1, C3 = 1, D4 = 1 };

        public void Transpose()
        {
            float t;
            t = A2; A2 = B1; B1 = t;
            t = A3; A3 = C1; C1 = t;
            t = A4; A4 = D1; D1 = t;
            t = B3; B3 = C2; C2 = t;
            t = B4; B4 = D2; D2 = t;
            t = C4; C4 = D3; D3 = t;
        }
    }

    [Flags]
    public enum PostProcessSteps
    {
        None = 0,
        CalculateTangentSpace = 0x1,
        JoinIdenticalVertices = 0x2,
        MakeLeftHanded = 0x4,
        Triangulate = 0x8,
        GenerateSmoothNormals = 0x40,
        GenerateUVCoords = 0x40000,
        FlipUVs = 0x800000,
        FlipWindingOrder = 0x1000000
    }

    /// <summary>The usual combinations of post-processing steps.</summary>
    public static class PostProcessPreset
    {
        public const PostProcessSteps ConvertToLeftHanded = PostProcessSteps.MakeLeftHanded | PostProcessSteps.FlipUVs | PostProcessSteps.FlipWindingOrder;

        /// <summary>
        /// Assimp's real-time quality preset also includes ImproveCacheLocality, LimitBoneWeights,
        /// RemoveRedundantMaterials, SplitLargeMeshes, SortByPrimitiveType, FindDegenerates and
        /// FindInvalidData. This stub has no flags for those steps, and its importer applies none
        /// of the steps listed here.
        /// </summary>
        public const PostProcessSteps TargetRealTimeQuality = PostProcessSteps.CalculateTangentSpace | PostProcessSteps.GenerateSmoothNormals
            | PostProcessSteps.JoinIdenticalVertices | PostProcessSteps.Triangulate | PostProcessSteps.GenerateUVCoords;
    }

    public class AssimpException : Exception
    {
        public AssimpException(string message) : base(message)
        {
        }
    }
}
