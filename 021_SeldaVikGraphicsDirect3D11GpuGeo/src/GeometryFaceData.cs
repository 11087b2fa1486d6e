using SeldaVik.Core;
using SeldaVik.Core.Collections;
using SeldaVik.Graphics.Direct3D11;

namespace SeldaVik.Graphics.Direct3D11.GpuGeometry
{
    /// <summary>
    /// Face data is loosely considered index data.
    /// The base data store only holds a list of valid index faces rather than the EXPLICIT correspondence between vertices.
    /// This is fine for per-vertex operations, but topological operations require an extrinsic buffer that contains the correspondence between indices per face.
    /// This means once the data is valid, all index and mesh data are edited through a particular index
    /// (which must be the first vertex of the shape to produce valid index data for the GPU)
    /// </summary>
    public class GeometryFaceData : System.IDisposable
    {
        /// <summary>
        /// Offset where the index count lives in the read-count buffer, used as the GPU-side count
        /// for indexed draws.
        /// </summary>
        public const int IndexArgumentsLocation = 16;

        private ReadWriteRawBuffer indexBuffer;
        private ReadWriteRawBuffer generationBuffer;

        public ReadWriteRawBuffer IndexBuffer => indexBuffer;
        public ReadWriteRawBuffer GenerationBuffer => generationBuffer;

        /// <summary>
        /// Allocates MaxIndexCount ints for indices and one int of generation per face. With
        /// MaxIndexCount = 12, triangles give 4 generation entries and quads give 3.
        /// </summary>
        public GeometryFaceData(Direct3D11GraphicsDevice graphicsDevice, GpuGeometryDescription description, GpuGeometryPrimitiveKind primitiveKind)
        {
            int numIndexShapes = 3;
            if (primitiveKind == GpuGeometryPrimitiveKind.Quad)
            {
                numIndexShapes = 4;
            }

            this.indexBuffer = new ReadWriteRawBuffer(graphicsDevice.ResourceFactory.CreateWriteableRawBuffer(
                description.MaxIndexCount * SharpDX.Utilities.SizeOf<int>(),
                new RawBufferBinding(RawBufferReadFlags.IndexBuffer | RawBufferReadFlags.ShaderView, RawBufferWriteMode.UnorderedView),
                null));

            this.generationBuffer = new ReadWriteRawBuffer(graphicsDevice.ResourceFactory.CreateWriteableRawBuffer(
                (description.MaxIndexCount / numIndexShapes) * SharpDX.Utilities.SizeOf<int>(),
                new RawBufferBinding(RawBufferReadFlags.ShaderView, RawBufferWriteMode.UnorderedView),
                null));
        }

        /// <summary>
        /// The index count is read from the GPU buffer at IndexArgumentsLocation, so draws use the
        /// count the compute passes left there. LargeIndexFormat means 32-bit indices, matching the
        /// int-sized allocation.
        /// </summary>
        public IndexBufferReadView GetIndexView(ReadWriteRawBuffer readCountBuffer)
        {
            return new IndexBufferReadView()
            {
                Buffer = indexBuffer.Buffer,
                FirstIndexLocation = 0,
                IndicesView = new IndexCounterView()
                {
                    DispatchBuffer = readCountBuffer.Buffer,
                    IsInGpuBuffer = true,
                    IndexCountLocation = IndexArgumentsLocation,
                },
                LargeIndexFormat = true,
                ShaderReadView = indexBuffer.ReadView,
            };
        }

        /// <summary>
        /// Safe to call more than once: SafeDispose takes the field by ref.
        /// </summary>
        public void Dispose()
        {
            SeldaVik.Core.Utilities.SafeDispose(ref indexBuffer);
            SeldaVik.Core.Utilities.SafeDispose(ref generationBuffer);
        }
    }
}
