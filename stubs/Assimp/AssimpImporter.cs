// Stand-in for the Assimp importer library (AssimpNet, namespace Assimp), not served here: a small
// importer of Wavefront OBJ only. Vertices (v), texture coordinates (vt), normals (vn) and faces
// (f, polygons split into triangle fans; negative indices count from the end) make one mesh for
// each object or group (o, g) and material (usemtl) in the order they appear; a corner repeated
// with the same v/vt/vn is one vertex. Each mesh gets a node under the root. Materials are named by
// usemtl (index 0 "DefaultMaterial"; mtllib files are not read). A file without normals gets each
// face's normal at its corners. Of the post-processing steps only MakeLeftHanded, FlipUVs and
// FlipWindingOrder are applied. Other formats, other post-processing, bones and animations: none.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;

namespace Assimp
{
    public class AssimpImporter
    {
        public Scene ImportFileFromStream(Stream stream, string formatHint)
        {
            var format = (formatHint ?? "").TrimStart('.').ToLowerInvariant();
            if (format != "obj")
                throw new AssimpException("The Assimp stand-in imports Wavefront OBJ only, not '" + formatHint + "'");

            using (var reader = new StreamReader(stream))
            {
                return new ObjReader().Read(reader);
            }
        }

        public Scene ImportFileFromStream(Stream stream, PostProcessSteps postProcessFlags, string formatHint)
        {
            var scene = ImportFileFromStream(stream, formatHint);
            foreach (var mesh in scene.Meshes)
            {
                for (int i = 0; i < mesh.VertexCount && (postProcessFlags & PostProcessSteps.MakeLeftHanded) != 0; i++)
                {
                    mesh.Vertices[i].Z = -mesh.Vertices[i].Z;
                    mesh.Normals[i].Z = -mesh.Normals[i].Z;
                }
                for (int i = 0; mesh.TextureCoords != null && i < mesh.TextureCoords.Length && (postProcessFlags & PostProcessSteps.FlipUVs) != 0; i++)
                    mesh.TextureCoords[i].Y = 1.0f - mesh.TextureCoords[i].Y;
                for (int i = 0; i + 2 < mesh.Indices.Length && (postProcessFlags & PostProcessSteps.FlipWindingOrder) != 0; i += 3)
                {
                    var second = mesh.Indices[i + 1];
                    mesh.Indices[i + 1] = mesh.Indices[i + 2];
                    mesh.Indices[i + 2] = second;
                }
            }
            return scene;
        }

        private class ObjReader
        {
            readonly List<Vector3D> positions = new List<Vector3D>();
            readonly List<Vector3D> texcoords = new List<Vector3D>();
            readonly List<Vector3D> normals = new List<Vector3D>();
            readonly List<Mesh> meshes = new List<Mesh>();
            readonly List<string> materials = new List<string> { "DefaultMaterial" };

            string groupName = "defaultobject";
            int materialIndex;
            Dictionary<string, uint> corners;
            List<Vector3D> meshPositions, meshTexcoords, meshNormals;
            List<uint> meshIndices;
            bool meshHasTexcoords, meshHasNormals;

            public Scene Read(TextReader reader)
            {
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    var parts = line.Trim().Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
                    if (parts.Length == 0 || parts[0].StartsWith("#")) continue;
                    switch (parts[0])
                    {
                        // Only x, y and z are read here; a fourth value is dropped, and so are any
                        // colour values after x y z. Assimp's OBJ parser divides x, y and z by a
                        // fourth value w, and reads a six-value line as a position plus a vertex
                        // colour.
                        case "v": positions.Add(ReadVector(parts)); break;
                        case "vt": texcoords.Add(ReadVector(parts)); break;
                        case "vn": normals.Add(ReadVector(parts)); break;
                        // Only face lines make geometry here; point (p) and line (l) records fall
                        // through the switch and are ignored, whereas Assimp's OBJ importer turns
                        // them into point and line primitives.
                        case "f": ReadFace(parts); break;
                        case "o":
                        case "g":
                            EndMesh();
                            groupName = parts.Length > 1 ? string.Join(" ", parts, 1, parts.Length - 1) : groupName;
                            break;
                        case "usemtl":
                            EndMesh();
                            var name = parts.Length > 1 ? parts[1] : "DefaultMaterial";
                            materialIndex = materials.IndexOf(name);
                            if (materialIndex < 0)
                            {
                                materials.Add(name);
                                materialIndex = materials.Count - 1;
                            }
                            break;
                    }
                }
                EndMesh();

                var scene = new Scene { Meshes = meshes.ToArray() };
                scene.Materials = materials.ConvertAll(m => new Material { Name = m }).ToArray();
                scene.RootNode = new Node { Name = "root" };
                var children = new Node[meshes.Count];
                for (int i = 0; i < meshes.Count; i++)
                {
                    children[i] = new Node { Name = meshes[i].Name, Parent = scene.RootNode, MeshIndices = new[] { i } };
                }
                scene.RootNode.Children = children;
                return scene;
            }

            static float ReadFloat(string[] parts, int index)
            {
                return index < parts.Length ? float.Parse(parts[index], NumberStyles.Float, CultureInfo.InvariantCulture) : 0.0f;
            }

            static Vector3D ReadVector(string[] parts)
            {
                return new Vector3D(ReadFloat(parts, 1), ReadFloat(parts, 2), ReadFloat(parts, 3));
            }

            static int Resolve(string index, int count)
            {
                if (string.IsNullOrEmpty(index)) return -1;
                var i = int.Parse(index, CultureInfo.InvariantCulture);
                i = i < 0 ? count + i : i - 1;
                if (i < 0 || i >= count)
                    throw new AssimpException("OBJ face index " + index + " is out of range");
                return i;
            }

            void ReadFace(string[] parts)
            {
                if (meshIndices == null)
                {
                    corners = new Dictionary<string, uint>();
                    meshPositions = new List<Vector3D>();
                    meshTexcoords = new List<Vector3D>();
                    meshNormals = new List<Vector3D>();
                    meshIndices = new List<uint>();
                    meshHasTexcoords = meshHasNormals = false;
                }

                var face = new List<uint>();
                for (int c = 1; c < parts.Length; c++)
                {
                    uint vertex;
                    if (!corners.TryGetValue(parts[c], out vertex))
                    {
                        var fields = parts[c].Split('/');
                        var p = Resolve(fields[0], positions.Count);
                        var t = fields.Length > 1 ? Resolve(fields[1], texcoords.Count) : -1;
                        var n = fields.Length > 2 ? Resolve(fields[2], normals.Count) : -1;
                        vertex = (uint)meshPositions.Count;
                        meshPositions.Add(positions[p]);
                        meshTexcoords.Add(t >= 0 ? texcoords[t] : new Vector3D());
                        meshNormals.Add(n >= 0 ? normals[n] : new Vector3D());
                        meshHasTexcoords |= t >= 0;
                        meshHasNormals |= n >= 0;
                        corners.Add(parts[c], vertex);
                    }
                    face.Add(vertex);
                }

                for (int i = 1; i + 1 < face.Count; i++)
                {
                    meshIndices.Add(face[0]);
                    meshIndices.Add(face[i]);
                    meshIndices.Add(face[i + 1]);
                }
            }

            void EndMesh()
            {
                if (meshIndices == null) return;
                if (meshIndices.Count > 0)
                {
                    var mesh = new Mesh
                    {
                        Name = groupName,
                        MaterialIndex = materialIndex,
                        Indices = meshIndices.ToArray(),
                        Vertices = meshPositions.ToArray(),
                        TextureCoords = meshHasTexcoords ? meshTexcoords.ToArray() : null
                    };
                    // This stub gives every mesh normals: those of the file, or face normals it
                    // computes. Assimp's OBJ importer leaves a mesh without normals when the file
                    // has none, unless a normal-generating step is asked for.
                    mesh.Normals = meshHasNormals ? meshNormals.ToArray() : FaceNormals(mesh.Vertices, mesh.Indices);
                    meshes.Add(mesh);
                }
                meshIndices = null;
            }

            /// <summary>Each vertex takes the normal of the last face that uses it.</summary>
            static Vector3D[] FaceNormals(Vector3D[] vertices, uint[] indices)
            {
                var result = new Vector3D[vertices.Length];
                for (int i = 0; i + 2 < indices.Length; i += 3)
                {
                    var a = vertices[indices[i]];
                    var b = vertices[indices[i + 1]];
                    var c = vertices[indices[i + 2]];
                    float ux = b.X - a.X, uy = b.Y - a.Y, uz = b.Z - a.Z;
                    float vx = c.X - a.X, vy = c.Y - a.Y, vz = c.Z - a.Z;
                    float nx = uy * vz - uz * vy, ny = uz * vx - ux * vz, nz = ux * vy - uy * vx;
                    var length = (float)Math.Sqrt(nx * nx + ny * ny + nz * nz);
                    if (length > 0)
                    {
                        var n = new Vector3D(nx / length, ny / length, nz / length);
                        result[indices[i]] = n;
                        result[indices[i + 1]] = n;
                        result[indices[i + 2]] = n;
                    }
                }
                return result;
            }
        }
    }
}
