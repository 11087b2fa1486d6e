/*
 * Turns Assimp meshes into Direct3D 11 Geometry objects and owns the GPU buffers behind them.
 * AssimpGeometry caches one Geometry, built from a single mesh, from a mesh picked out of a
 * spread, or from all meshes merged, and releases its earlier buffers through a stored IDisposable
 * when the input changes. AssimpGeometryAll loads every mesh of a scene into parallel spreads of
 * geometries, disposables and materials, and rebuilds them only when the scene reference changes.
 * AssimpGeometryBuilder does the building: Load uploads each vertex attribute into its own
 * immutable buffer and picks a layout, and LoadMerged joins meshes through a
 * TriangleGeometryAppender.
 */
using Assimp;
using SeldaVik.Core;
using SeldaVik.Core.Attributes;
using SeldaVik.Core.Collections;
using SeldaVik.Core.Graphics.Geometry;
using SeldaVik.Core.IO;
using SeldaVik.Core.Maths;
using SeldaVik.Graphics;
using SeldaVik.Graphics.Direct3D11;
using SeldaVik.Runtime.Attributes;
using SharpDX;
using SharpDX.Direct3D11;
using SharpDX.DXGI;
using System;
using System.Collections.Generic;
using System.Linq;



using CD3D11 = SharpDX.Direct3D11;
using SD3D11 = SharpDX.Direct3D11;

namespace SeldaVik.Library.Graphics.Direct3D11
{
    [ServiceImporter]
    public class AssimpGeometry : IDisposable
    {
        Direct3D11GraphicsDevice graphicsDevice;
        Mesh currentMesh;
        Geometry currentGeometry;
        /// <summary>
        /// Holds the buffers behind currentGeometry; null means this instance owns nothing to
        /// release.
        /// </summary>
        private IDisposable toDispose;

        public AssimpGeometry(Direct3D11GraphicsDevice graphicsDevice)
        {
            if (graphicsDevice == null)
                throw new ArgumentNullException("graphicsDevice");

            this.graphicsDevice = graphicsDevice;
        }

        [Metadata("flt.library.graphics.direct3d11.assimp.geometry", "AsGeometry", "Direct3D11", 
            SubCategory = "Assimp", Author = "daldetro")]
        [Operator(false)]
        public Geometry GetGeometry(Assimp.Mesh mesh)
        {
            // Compared by reference; a different mesh releases the earlier buffers and clears the
            // cache so the block below builds again.
            if (this.currentMesh != mesh)
            {
                this.Dispose();
                currentMesh = mesh;
                this.currentGeometry = null;
            }

            // A null mesh returns null without building anything.
            if (this.currentGeometry == null && mesh != null)
            {
                this.currentGeometry = AssimpGeometryBuilder.Load(this.graphicsDevice, mesh, out this.toDispose);
            }

            return this.currentGeometry;
        }

        [Metadata("flt.library.graphics.direct3d11.assimp.geometryslice", "AsGeometry", "Direct3D11", 
            SubCategory = "Assimp.Slice", Author = "daldetro")]
        [Operator(false)]
        public Geometry GetGeometryIndex(Spread<Assimp.Mesh> mesh, int index)
        {
            // Same caching as GetGeometry, keyed on the selected element, so both methods share
            // currentMesh and currentGeometry.
            if (this.currentMesh != mesh[index])
            {
                this.Dispose();
                currentMesh = mesh[index];
                this.currentGeometry = null;
            }

            if (this.currentGeometry == null && mesh[index] != null)
            {
                this.currentGeometry = AssimpGeometryBuilder.Load(this.graphicsDevice, mesh[index], out this.toDispose);
            }

            return this.currentGeometry;
        }

        [Metadata("flt.library.graphics.direct3d11.assimp.geometrymerge", "MergedGeometry", "Direct3D11", 
            SubCategory = "Assimp", Author = "daldetro")]
        [Operator(false)]
        [IfAnyChanged]
        public Geometry GetGeometryMerged(Spread<Assimp.Mesh> meshes)
        {
            // Builds again on every call, releasing the earlier buffers first; currentMesh is left
            // unchanged.
            this.Dispose();
            this.currentGeometry = AssimpGeometryBuilder.LoadMerged(this.graphicsDevice, meshes, out this.toDispose);

            return currentGeometry;
        }

        public void Dispose()
        {
            // Forgetting currentMesh makes a later GetGeometry with the same mesh count as a
            // change and build again, rather than return a geometry whose buffers were released.
            if (this.toDispose != null)
            {
                this.toDispose.Dispose();
                this.toDispose = null;
                this.currentMesh = null;
            }
        }
    }

    [ServiceImporter]
    public class AssimpGeometryAll : IDisposable
    {
        Direct3D11GraphicsDevice graphicsDevice;
        Assimp.Scene currentScene;
        /// <summary>
        /// Created with capacity 16 and emptied in the constructor; disposables and geometries
        /// share indices, slot i of one owning the buffers of slot i of the other.
        /// </summary>
        Spread<IDisposable> disposables = new Spread<IDisposable>(16);
        Spread<Geometry> geometries = new Spread<Geometry>(16);

        /// <summary>
        /// Stays true until the current scene has been loaded once, so a scene is loaded once and
        /// not on every call.
        /// </summary>
        private bool reload = true;

        public AssimpGeometryAll(Direct3D11GraphicsDevice graphicsDevice)
        {
            if (graphicsDevice == null)
                throw new ArgumentNullException("graphicsDevice");

            this.graphicsDevice = graphicsDevice;
            this.disposables.SliceCount = 0;
            this.geometries.SliceCount = 0;
        }

        [Metadata("flt.library.graphics.direct3d11.assimp.geometries", "AsGeometries", "Direct3D1",
            SubCategory = "Assimp", Author = "daldetro")]
        [Operator(false)]
        public Spread<Geometry> GetGeometry(
            Assimp.Scene scene, 
            [Order(2)]ref Spread<Assimp.Material> material)
        {
            if (this.currentScene != scene)
            {
                this.Dispose();
                currentScene = scene;
                // Emptied on a scene change so that a null scene leaves no stale materials behind.
                material.SliceCount = 0;
                reload = true;
            }

            if (this.currentScene != null && reload)
            {
                // All three spreads are sized to the mesh count so index i refers to the same mesh
                // in each.
                geometries.SliceCount = this.currentScene.MeshCount;
                disposables.SliceCount = this.currentScene.MeshCount;

                material.SliceCount = this.currentScene.MeshCount;

                for (int i=0;i< currentScene.MeshCount;i++)
                {
                    // The out argument goes to the backing array element, because a C# indexer
                    // cannot be passed as out.
                    this.geometries[i] = AssimpGeometryBuilder.Load(this.graphicsDevice, currentScene.Meshes[i], out this.disposables.Buffer[i]);

                    // A negative material index, or a scene without materials, gives a null slot,
                    // which keeps material aligned with geometries.
                    int mat_index=currentScene.Meshes[i].MaterialIndex;
                    if (currentScene.HasMaterials && mat_index >= 0)
                    {
                        material[i] = currentScene.Materials[mat_index];
                    }
                    else
                    {
                        material[i] = null;
                    }
                }

                reload = false;
            }
            return geometries;
        }

        public void Dispose()
        {
            // Releases the stored disposables through the backing buffer and empties both spreads;
            // currentScene is not cleared here.
            SeldaVik.Core.Utilities.SafeDisposeAll(this.disposables.Buffer);
            this.disposables.SliceCount = 0;
            this.geometries.SliceCount = 0;
        }
    }

    public static class AssimpGeometryBuilder
    {
        /// <summary>
        /// The mesh must have at least one vertex, normals and indices, since taking the address of
        /// element 0 of an empty array throws.
        /// </summary>
        public static Geometry Load(Direct3D11GraphicsDevice graphicsDevice, Mesh assimpMesh, out IDisposable toDispose)
        {

            ImmutableVertexBuffer positionBuffer;
            ImmutableVertexBuffer normalBuffer;
            ImmutableVertexBuffer texCoordBuffer = null;
            ImmutableVertexBuffer tangentBuffer = null;
            ImmutableVertexBuffer bitangentBuffer = null;
            ImmutableIndexBuffer indexBuffer;

            List<InputElement> elements = new List<InputElement>();
            List<VertexBufferReadView> vertexBufferViews = new List<VertexBufferReadView>();

            // Position and normal are always present; the slot of each element is filled in later
            // from its place in the list.
            elements.Add(new InputElement("POSITION", 0, Format.R32G32B32_Float, InputElement.AppendAligned, 0));
            elements.Add(new InputElement("NORMAL", 0, Format.R32G32B32_Float, InputElement.AppendAligned, 0));

            unsafe
            {
                // fixed pins the managed array so the pointer stays valid while the buffer is
                // filled from it; an Assimp vector is three floats, hence the stride of 12.
                fixed (Assimp.Vector3D* pos = &assimpMesh.Vertices[0])
                {
                    positionBuffer = new ImmutableVertexBuffer(
                    (SD3D11.Device)graphicsDevice, graphicsDevice.ResourceFactory.ResourceTracker,
                    (IntPtr)pos,
                    12,
                    assimpMesh.VertexCount,
                    true);
                }

                fixed (Assimp.Vector3D* pos = &assimpMesh.Normals[0])
                {
                    normalBuffer = new ImmutableVertexBuffer(
                        (SD3D11.Device)graphicsDevice, graphicsDevice.ResourceFactory.ResourceTracker,
                        (IntPtr)pos,
                        12,
                        assimpMesh.VertexCount,
                        true);
                }

                vertexBufferViews.Add((VertexBufferReadView)positionBuffer);
                vertexBufferViews.Add((VertexBufferReadView)normalBuffer);


                // Only the first texture channel is used; Assimp stores its coordinates as three
                // components, and Z is dropped to give an 8-byte stride.
                if (assimpMesh.HasTextureCoords(0))
                {
                    Vector2[] tc = new Vector2[assimpMesh.VertexCount];
                    Vector3D[] texcoords = assimpMesh.GetTextureCoords(0);

                    for (int i = 0; i < assimpMesh.VertexCount; i++)
                    {
                        tc[i].X = texcoords[i].X;
                        tc[i].Y = texcoords[i].Y;
                    }

                    fixed (Vector2* ptc = &tc[0])
                    {
                        texCoordBuffer = new ImmutableVertexBuffer(
                            (SD3D11.Device)graphicsDevice, graphicsDevice.ResourceFactory.ResourceTracker,
                            (IntPtr)ptc,
                            8,
                            assimpMesh.VertexCount,
                            true);
                    }
                    elements.Add(new InputElement("TEXCOORD", 0, Format.R32G32_Float, InputElement.AppendAligned, 0));
                    vertexBufferViews.Add((VertexBufferReadView)texCoordBuffer);
                }

                // Tangent and bitangent are added together, and their views and elements go in the
                // same order, so element and view indices stay matched.
                if (assimpMesh.HasTangentBasis)
                {
                    //tangent buffer
                    fixed (Vector3D* t = &assimpMesh.Tangents[0])
                    {
                        tangentBuffer = new ImmutableVertexBuffer(
                        (SD3D11.Device)graphicsDevice, graphicsDevice.ResourceFactory.ResourceTracker,
                        (IntPtr)t,
                        12,
                        assimpMesh.VertexCount,
                        true);
                    }
                    //bitangent buffer
                    fixed (Vector3D* bt = &assimpMesh.BiTangents[0])
                    {
                        bitangentBuffer = new ImmutableVertexBuffer(
                        (SD3D11.Device)graphicsDevice, graphicsDevice.ResourceFactory.ResourceTracker,
                        (IntPtr)bt,
                        12,
                        assimpMesh.VertexCount,
                        true);
                    }
                    vertexBufferViews.Add((VertexBufferReadView)tangentBuffer);
                    vertexBufferViews.Add((VertexBufferReadView)bitangentBuffer);

                    elements.Add(new InputElement("TANGENT", 0, Format.R32G32B32_Float, InputElement.AppendAligned, 0));
                    elements.Add(new InputElement("BINORMAL", 0, Format.R32G32B32_Float, InputElement.AppendAligned, 0));
                }

                // GetIndices flattens the faces into one array, uploaded as 32-bit indices.
                uint[] pindices = assimpMesh.GetIndices();

                fixed (UInt32* i = &pindices[0])
                {
                    indexBuffer = new ImmutableIndexBuffer(
                        (SD3D11.Device)graphicsDevice, graphicsDevice.ResourceFactory.ResourceTracker,
                        (IntPtr)i,
                        pindices.Length,
                        true, true);
                }

                // The closure captures every buffer made above; the optional ones may be null,
                // hence the null-conditional calls. The caller owns the returned object.
                toDispose = new DelegateDisposable(() =>
                {
                    positionBuffer.Dispose();
                    normalBuffer.Dispose();
                    texCoordBuffer?.Dispose();
                    tangentBuffer?.Dispose();
                    bitangentBuffer?.Dispose();
                    indexBuffer.Dispose();
                });
            }

            // Each element reads from its own vertex buffer, the slot being its position in the
            // list: with UVs and no tangents, POSITION is 0, NORMAL 1 and TEXCOORD 2.
            for (int i = 0; i < elements.Count; i++)
            {
                InputElement element = elements[i];
                element.Slot = i;
                elements[i] = element;
            }

            GeometryLayout layout;
            // Presets cover three combinations without vertex colors; any other, such as tangents
            // without UVs, builds a custom layout from elements, giving POSITION, NORMAL, TANGENT
            // and BINORMAL in slots 0 to 3.
            if (assimpMesh.HasTangentBasis && assimpMesh.HasTextureCoords(0) && !assimpMesh.HasVertexColors(0))
            {
                layout = GeometryLayout.AsPreset(VertexLayoutPreset.Position3_Normal3_UV2_TBN3_Array, VertexLayoutPacking.Array);
            }
            else if (!assimpMesh.HasTangentBasis && assimpMesh.HasTextureCoords(0) && !assimpMesh.HasVertexColors(0))
            {
                layout = GeometryLayout.AsPreset(VertexLayoutPreset.Position3_Normal3_UV2, VertexLayoutPacking.Array);
            }
            else if (!assimpMesh.HasTangentBasis && !assimpMesh.HasTextureCoords(0) && !assimpMesh.HasVertexColors(0))
            {
                layout = GeometryLayout.AsPreset(VertexLayoutPreset.Position3_Normal3, VertexLayoutPacking.Array);
            } else
            {
                layout = GeometryLayout.AsCustom(elements.ToArray());
            }



            int newBindingId = graphicsDevice.GeometryBindingCache.GetBindingId(layout);

            SharpDX.BoundingBox bounds;
            unsafe
            {
                // The bounding box spans all VertexCount vertices in model space.
                fixed(Vector3D* p=&assimpMesh.Vertices[0])
                {
                    // BoundingBoxFromPoints reads Vector3s, so the vertices are copied into an array of them.
                    BoundsBuilders.BoundingBoxFromPoints (assimpMesh.Vertices.Select(v => new Vector3(v.X, v.Y, v.Z)).ToArray(), 0, assimpMesh.VertexCount, out bounds);
                }
            }

            // Drawn as a triangle list, with the index buffer passed directly and the views in the
            // same order as the element slots.
            return new Geometry(
                SharpDX.Direct3D.PrimitiveTopology.TriangleList,
                layout,
                newBindingId,
                indexBuffer,
                bounds,
                vertexBufferViews.ToArray());
        }

        /// <summary>
        /// Every mesh becomes one appender subset holding only positions and normals; texture
        /// coordinates are set to zero and tangents are not carried, and each mesh must have
        /// vertices, normals and indices.
        /// </summary>
        public static Geometry LoadMerged(Direct3D11GraphicsDevice graphicsDevice, Spread<Assimp.Mesh> assimpMeshes, out IDisposable toDispose)
        {
            TriangleGeometryAppender triangleGeometryAppender = new TriangleGeometryAppender();
            for (int i = 0; i < assimpMeshes.SliceCount; i++)
            {
                Assimp.Mesh sharpAssimpMesh = assimpMeshes[i];

                unsafe
                {
                    fixed (Assimp.Vector3D* pos = &sharpAssimpMesh.Vertices[0])
                    {
                        fixed (Assimp.Vector3D* norm = &sharpAssimpMesh.Normals[0])
                        {
                            for (int j = 0; j < sharpAssimpMesh.VertexCount; j++)
                            {
                                // Both vector types are three consecutive floats, so the pointer
                                // cast reads one Assimp vector as a SharpDX Vector3.
                                Vector3 p = *(Vector3*)&pos[j];
                                Vector3 n = *(Vector3*)&norm[j];
                                triangleGeometryAppender.AppendVertex(p, n, SharpDX.Vector2.Zero);
                            }
                        }
                    }

                    uint[] pindices = sharpAssimpMesh.GetIndices();
                    fixed (uint* i2 = &pindices[0])
                    {
                        // Indices are taken in threes and a remainder is ignored by the integer
                        // division, e.g. 10 indices give 3 triangles.
                        int triangleCount = pindices.Length / 3;
                        for (int j = 0; j < triangleCount; j++)
                        {
                            triangleGeometryAppender.AppendTriangle(new SharpDX.Int3((int)i2[j * 3 + 0], (int)i2[j * 3 + 1], (int)i2[j * 3 + 2]));
                        }
                    }
                }
                // Called after each mesh has been appended, closing that mesh's subset.
                triangleGeometryAppender.EndSubset();
            }

            Geometry geometry = graphicsDevice.GeometryFactory.FromTriangleAppender(triangleGeometryAppender,
                false,
                out toDispose);
            return geometry;
        }
    }
}
