/*
 * Wraps a native Flex distance field: a grid of floats sized dimx by dimy by dimz. The constructor
 * creates the handle, and Update loads grid data from a Flex buffer or a float array. Dispose
 * destroys the handle once. DistanceFieldShape reads Id when building geometry.
 */
using System;
using SharpDX;
using SeldaVik.Graphics.Direct3D11.Flex.Interop;

namespace SeldaVik.Graphics.Direct3D11.Flex
{
    public class DistanceField : IDisposable
    {
        readonly FlexLibrary library;
        DistanceFieldId id;

        public DistanceFieldId Id { get { return this.id; } }
        public FlexLibrary Library { get { return this.library; } }

        public DistanceField(FlexLibrary library)
        {
            if (library == null)
                throw new ArgumentNullException("library");
            
            this.library = library;
            this.id = FlexImports.NvFlexCreateDistanceField(this.library.LibraryPointer);
        }

        public void Update(IFlexBuffer fieldBuffer, int dimx, int dimy, int dimz)
        {
            FlexImports.NvFlexUpdateDistanceField(this.library.LibraryPointer, this.id, dimx, dimy, dimz, fieldBuffer.NativePointer);
        }

        public void Update(float[] data, int dimx, int dimy, int dimz)
        {
            // A 4 by 4 by 4 grid needs at least 64 floats. A larger array passes, and the whole
            // array is still copied into the temporary buffer.
            if (data.Length < (dimx * dimy * dimz))
                throw new InvalidOperationException("data array is too small");

            // The buffer is freed when the using block ends, after the native update has taken the
            // data.
            using (var fieldBuffer = FlexHostBuffer.CreateWithInitialData<float>(this.library, data))
            {
                this.Update(fieldBuffer, dimx, dimy, dimz);
            }
        }

        public void Dispose()
        {
            // Zeroing the id makes repeated Dispose calls skip the native destroy.
            if (this.id.Id != 0)
            {
                FlexImports.NvFlexDestroyDistanceField(this.library.LibraryPointer, this.id);
                this.id.Id = 0;
            }
        }
    }
}
