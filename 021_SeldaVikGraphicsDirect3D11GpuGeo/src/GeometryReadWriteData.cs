/*
 * Owns the double-buffered face data of a geometry. Two GeometryFaceData sets, each with index and
 * generation buffers, trade roles through SwapBuffers. Alongside them sit one float buffer per
 * face weight channel and, in quad mode, an extra index buffer for triangulated faces. Buffer
 * sizes follow from MaxIndexCount and the number of indices per face.
 */
using SeldaVik.Core;
using SeldaVik.Core.Collections;
using SeldaVik.Graphics.Direct3D11;

namespace SeldaVik.Graphics.Direct3D11.GpuGeometry
{
    public class GeometryReadWriteData : System.IDisposable
    {
        private GeometryFaceData faceDataRead;
        private GeometryFaceData faceDataWrite;
        private ReadWriteRawBuffer triangleFaceBuffer;

        /// <summary>
        /// One buffer per face weight channel. These buffers are not double-buffered, and
        /// SwapBuffers leaves them in place.
        /// </summary>
        private Spread<ReadWriteRawBuffer> indexWeightBuffers;

        public GeometryFaceData ReadData => faceDataRead;
        public GeometryFaceData WriteData => faceDataWrite;

        public ReadWriteRawBuffer TriangleFaceBuffer => triangleFaceBuffer;

        public int IndexWeightChannelCount => indexWeightBuffers.SliceCount;

        public ReadWriteRawBuffer GetWeightChannel(int channel)
        {
            return indexWeightBuffers[channel];
        }

        public GeometryReadWriteData(Direct3D11GraphicsDevice graphicsDevice, GpuGeometryDescription description, GpuGeometryPrimitiveKind primitiveKind)
        {
            // Indices per face: 3 for triangles, 4 for quads. Each weight buffer holds one float
            // per face, e.g. MaxIndexCount 1200 in quad mode gives 300 faces and 1200 bytes.
            int numIndexShapes = 3;
            if (primitiveKind == GpuGeometryPrimitiveKind.Quad)
            {
                numIndexShapes = 4;
            }

            // create index <-> generation buffers
            this.faceDataRead = new GeometryFaceData(graphicsDevice, description, primitiveKind);
            this.faceDataWrite = new GeometryFaceData(graphicsDevice, description, primitiveKind);

            // get weight channels
            this.indexWeightBuffers = new Spread<ReadWriteRawBuffer>(description.FaceWeightChannelCount);
            for (int i = 0; i < description.FaceWeightChannelCount; i++)
            {
                indexWeightBuffers[i] = new ReadWriteRawBuffer(graphicsDevice.ResourceFactory.CreateWriteableRawBuffer(
                (description.MaxIndexCount / numIndexShapes) * SharpDX.Utilities.SizeOf<float>(),
                new RawBufferBinding(RawBufferReadFlags.ShaderView, RawBufferWriteMode.UnorderedView),
                null));
            }

            // if quad mode, we need to triangulate
            if (primitiveKind == GpuGeometryPrimitiveKind.Quad)
            {
                // Each quad becomes two triangles with six indices: MaxIndexCount 1200 gives 300
                // quads, 1800 indices and 7200 bytes. In triangle mode this buffer is never
                // created and TriangleFaceBuffer returns null.
                int numFaces = description.MaxIndexCount / 4;
                numFaces *= 6;
                this.triangleFaceBuffer = new ReadWriteRawBuffer(graphicsDevice.ResourceFactory.CreateWriteableRawBuffer(
                    numFaces * SharpDX.Utilities.SizeOf<int>(),
                    new RawBufferBinding(RawBufferReadFlags.IndexBuffer | RawBufferReadFlags.ShaderView, RawBufferWriteMode.UnorderedView),
                    null));
            }
        }

        /// <summary>
        /// Exchanges the two references only; no GPU data is copied, and the previous write side
        /// becomes the read side.
        /// </summary>
        public void SwapBuffers()
        {
            SharpDX.Utilities.Swap(ref faceDataRead, ref faceDataWrite);
        }

        public void Dispose()
        {
            SeldaVik.Core.Utilities.SafeDispose(ref faceDataRead);
            SeldaVik.Core.Utilities.SafeDispose(ref faceDataWrite);
            SeldaVik.Core.Utilities.SafeDispose(ref triangleFaceBuffer);

            if (indexWeightBuffers != null)
            {
                for (int i = 0; i < indexWeightBuffers.SliceCount; i++)
                {
                    if (indexWeightBuffers[i] != null)
                    {
                        indexWeightBuffers[i].Dispose();
                    }
                }
            }
        }
    }
}
