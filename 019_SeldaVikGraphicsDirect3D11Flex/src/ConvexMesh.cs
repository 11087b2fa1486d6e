/*
 * Wraps a native Flex convex mesh made of planes. The constructor creates an empty mesh handle in
 * the given library. Update loads the planes and bounds, either from an existing Flex buffer or
 * from a managed array. Bounds reads the box back from the native side, and Dispose destroys the
 * handle once. ConvexMeshShape reads Id each time it builds geometry.
 */
using System;
using SharpDX;
using SeldaVik.Graphics.Direct3D11.Flex.Interop;

namespace SeldaVik.Graphics.Direct3D11.Flex
{
    public class ConvexMesh : IDisposable
    {
        readonly FlexLibrary library;
        /// <summary>
        /// Zero marks a destroyed mesh; Dispose relies on that to run the native destroy only once.
        /// </summary>
        ConvexMeshId meshId;

        public FlexLibrary Library { get { return this.library; } }
        public ConvexMeshId Id { get { return this.meshId; } }

        public ConvexMesh(FlexLibrary library)
        {
            if (library == null)
                throw new ArgumentNullException("library");
            
            this.library = library;
            this.meshId = FlexImports.NvFlexCreateConvexMesh(this.library.LibraryPointer);
        }

        public unsafe void Update(IFlexBuffer planesBuffer, int planesCount, Vector3 lowerBounds, Vector3 upperBounds)
        {
            // lowerBounds and upperBounds are by-value parameters, so their addresses point at
            // this call's own copies and stay valid for the native call.
            FlexImports.NvFlexUpdateConvexMesh(this.library.LibraryPointer, this.meshId, planesBuffer.NativePointer, planesCount, &lowerBounds, &upperBounds);
        }

        public unsafe BoundingBox Bounds
        {
            // Asks the native library each time, so it reflects the last Update.
            get
            {
                Vector3 lowerBounds, upperBounds;
                FlexImports.NvFlexGetConvexMeshBounds(this.library.LibraryPointer, this.meshId, &lowerBounds, &upperBounds);
                return new BoundingBox(lowerBounds, upperBounds);
            }
        }

        public void Update(Plane[] planes, Vector3 lowerBounds, Vector3 upperBounds)
        {
            // The temporary host buffer lives only until the native update returns and is freed at
            // the end of the using block.
            using (var planesBuffer = FlexHostBuffer.CreateWithInitialData<Plane>(this.library, planes))
            {
                this.Update(planesBuffer, planes.Length, lowerBounds, upperBounds);
            }
        }

        public void Dispose()
        {
            // After the first call Id is zero, so later calls do nothing.
            if (this.meshId.Id != 0)
            {
                FlexImports.NvFlexDestroyConvexMesh(this.library.LibraryPointer, this.meshId);
                this.meshId.Id = 0;
            }
        }
    }
}
