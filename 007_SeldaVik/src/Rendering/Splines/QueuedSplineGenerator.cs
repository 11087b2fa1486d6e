/*
 * Holds spline control points for the GPU in a BufferQueue sized by SetResolution, and exposes the
 * queue's read buffer and a null geometry to the code that draws. Append writes CPU positions into
 * the queue's data buffer and then runs the processor on the queue. The AppendCustom variants feed
 * from existing GPU buffers instead, and Reset writes the data and runs the processor's reset.
 * SetResolution must come first, because the counts, PositionBuffer, Geometry and every append
 * read the queue, which is null until then.
 */
using FeralTic.DX11;
using FeralTic.DX11.Geometry;
using FeralTic.DX11.Resources;
using SeldaVik.Core.DX11.Rendering.Misc;
using SharpDX;
using SharpDX.Direct3D11;

namespace SeldaVik.Rendering.Splines
{
    public class QueuedSplineGenerator : ISplineGenerator
    {
        RenderDevice device;
        DX11NullGeometry geom;
        DX11NullDrawer drawer;

        BufferQueueProcessor processor;

        BufferQueue queue;
        public int ControlPointPerSpline
        {
            get => queue.QueueSize;
        }

        public int SplineCount
        {
            get => queue.QueueCount;
        }
        int vertexcountperspline;
        public int VertexCountPerSpline
        {
            get => vertexcountperspline;
            set => vertexcountperspline = value;
        }

        public bool UseRadius => false;

        public DX11StructuredBuffer PositionBuffer => queue.ReadBuffer;
        /// <summary>
        /// The previous-position buffer is the same buffer as the current one, consistent with
        /// UsePrevious being false.
        /// </summary>
        public DX11StructuredBuffer PreviousPositionBuffer => PositionBuffer;

        public QueuedSplineGenerator(RenderDevice device)
        {
            this.device = device;
            processor = new BufferQueueProcessor(device);
            drawer = new DX11NullDrawer();
            geom = new DX11NullGeometry(device, drawer);
            // The topology makes every issued vertex its own one-point patch.
            geom.Topology = SharpDX.Direct3D.PrimitiveTopology.PatchListWith1ControlPoints;

        }

        public DX11NullGeometry Geometry 
        {
            get
            {
                // The vertex count is recomputed on every read, so it follows the latest
                // resolution. The checked block throws OverflowException instead of wrapping. For
                // example, 1000 splines × 64 vertices gives 64000.
                drawer.VertexCount = checked(SplineCount * VertexCountPerSpline);
                return geom;
            }
            
        }

        public bool UsePrevious => false;

        public DX11StructuredBuffer RadiusBuffer => null;

        
        public bool FirstFrame { get; private set; }

        public void Mark() 
        {
            FirstFrame = false;
        }

        public void SetResolution(int cpperspline, int splinecount) 
        {
            // The old queue is released before the new one is created, so resizing does not keep
            // the previous buffers alive. Note that BufferQueue takes the spline count first and
            // the points per spline second, the reverse of this method's parameters.
            DisposeBuffers();
            queue = new BufferQueue(device, splinecount, cpperspline);
        }
        public void Append(RenderContext context, Vector3[] data) 
        {
            // The data is written before the processor runs so that the processor reads this
            // frame's positions.
            queue.DataBuffer.WriteData(context, data);
            processor.Apply(context, queue);
        }
        public void AppendCustom(RenderContext context, IDxUnorderedResource buffer) 
        {
            processor.ApplyCustom(context, queue, buffer);
        }
        public void AppendCustomAge(RenderContext context, IDxUnorderedResource buffer, IDxShaderResource agebuffer)
        {
            processor.ApplyCustomAge(context, queue, buffer, agebuffer);
        }
        public void Reset(RenderContext context, Vector3[] data) 
        {
            queue.DataBuffer.WriteData(context, data);
            // Reset uses the same data path as Append but runs the processor's reset step instead
            // of the regular apply.
            processor.Reset(context, queue);
        }
        public void Dispose()
        {
            DisposeBuffers();
        }
        void DisposeBuffers() 
        {
            if (queue != null) 
            {
                // Clearing the reference after disposing makes a repeated Dispose or a later
                // SetResolution skip the already released queue.
                queue.Dispose();
                queue = null;
            }
        }
    }
}
