/*
 * Wraps a native Flex triangle mesh. The constructor creates the handle, and Update loads vertex
 * and index data from Flex buffers or managed arrays, with the caller giving the bounds. The
 * managed overloads copy into temporary host buffers, freed once the native update returns, and
 * count triangles as indexCount / 3. Bounds reads the stored box back, Dispose destroys the handle
 * once, and TriangleMeshShape reads Id when building geometry.
 */
using System;
using System.Linq;
using SharpDX;
using SeldaVik.Graphics.Direct3D11.Flex.Interop;

namespace SeldaVik.Graphics.Direct3D11.Flex
{
    public class TriangleMesh : IDisposable
    {
        readonly FlexLibrary library;
        TriangleMeshId meshId;

        public FlexLibrary Library { get { return this.library; } }
        public TriangleMeshId  Id { get { return this.meshId; } }

        public TriangleMesh(FlexLibrary library)
        {
            if (library == null)
                throw new ArgumentNullException("library");
            
            this.library = library;
            this.meshId = FlexImports.NvFlexCreateTriangleMesh(this.library.LibraryPointer);
        }

        public void Update(IFlexBuffer vertexBuffer, IFlexBuffer indexBuffer, int vertexCount, int triangleCount, Vector3 lowerBounds, Vector3 upperBounds)
        {
            // Both bounds are passed by ref, so the native call gets the addresses of this call's
            // own copies.
            FlexImports.NvFlexUpdateTriangleMesh(this.library.LibraryPointer, this.meshId, vertexBuffer.NativePointer, indexBuffer.NativePointer, vertexCount, triangleCount, ref lowerBounds, ref upperBounds);
        }

        public unsafe BoundingBox Bounds
        {
            get
            {
                Vector3 lowerBounds, upperBounds;
                FlexImports.NvFlexGetTriangleMeshBounds(this.library.LibraryPointer, this.meshId, &lowerBounds, &upperBounds);
                return new BoundingBox(lowerBounds, upperBounds);
            }
        }

        public void Update(Vector3[] vertices, int[] indices, int vertexCount, int indexCount, Vector3 lowerBounds, Vector3 upperBounds)
        {
            // Every vertex gets w = 1 to match the Vector4 layout, but only the first vertexCount
            // are copied into the buffer.
            Vector4[] vertices4_flat = vertices.Select(v => new Vector4(v, 1.0f)).ToArray();
            using (var vertexBuffer = FlexHostBuffer.CreateWithInitialData<Vector4>(this.library, vertices4_flat, vertexCount))
            {
                using (var indexBuffer = FlexHostBuffer.CreateWithInitialData<int>(this.library, indices, indexCount))
                {
                    // Integer division gives the triangle count, so 36 indices make 12 triangles
                    // and any leftover indices are ignored.
                    this.Update(vertexBuffer, indexBuffer, vertexCount, indexCount / 3, lowerBounds, upperBounds);
                }
            }
        }
        
        /// <summary>
        /// Vertices already in Vector4 form are copied as given, including their w values.
        /// </summary>
        public void Update(Vector4[] vertices, int[] indices, int vertexCount, int indexCount, Vector3 lowerBounds, Vector3 upperBounds)
        {
            using (var vertexBuffer = FlexHostBuffer.CreateWithInitialData<Vector4>(this.library, vertices, vertexCount))
            {
                using (var indexBuffer = FlexHostBuffer.CreateWithInitialData<int>(this.library, indices, indexCount))
                {
                    this.Update(vertexBuffer, indexBuffer, vertexCount, indexCount / 3, lowerBounds, upperBounds);
                }
            }
        }

        public void Dispose()
        {
            // Zeroing the id makes repeated Dispose calls skip the native destroy.
            if (this.meshId.Id != 0)
            {
                FlexImports.NvFlexDestroyTriangleMesh(this.library.LibraryPointer, this.meshId);
                this.meshId.Id = 0;
            }
        }
    }
}
