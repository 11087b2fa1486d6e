/*
 * Holds a version, a mesh count and a mesh location table value.
 */
using System;

namespace SeldaVik.Core.Graphics.Geometry.Meshes
{
    public struct TriangleMeshAssetHeader
    {
        public int Version;
        public int MeshCount;
        public int MeshLocationTable;
    }
}
