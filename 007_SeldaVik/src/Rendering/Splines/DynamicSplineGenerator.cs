/*
 * Implements ISplineGenerator over a single dynamic Vector3 buffer, with no radius data and no
 * separate previous-frame data. PreviousPositionBuffer returns the current buffer and UsePrevious
 * is false. SetResolution reallocates only when the control-point or spline count changes, then
 * raises FirstFrame until Mark clears it. The patch count of the shared null geometry is refreshed
 * on each Geometry read.
 */
using FeralTic.DX11;
using FeralTic.DX11.Resources;
using SharpDX;
using SharpDX.Direct3D;

namespace SeldaVik.Rendering.Splines
{
    public class DynamicSplineGenerator : ISplineGenerator
    {
        private RenderDevice device;
        private DX11NullGeometry geom;
        private DX11NullDrawer drawer;
        public int ControlPointPerSpline { get; set; }
        public int SplineCount { get; private set; }
        public int VertexCountPerSpline { get; set; }
        public bool UseRadius
        {
            get { return false; }
        }
        public DynamicSplineGenerator(RenderDevice device)
        {
            this.device = device;
            drawer = new DX11NullDrawer();
            geom = new DX11NullGeometry(device, drawer);
            geom.Topology = PrimitiveTopology.PatchListWith1ControlPoints;
        }
        public DX11NullGeometry Geometry
        {
            get
            {
                // The count is recomputed on every read, e.g. 8 splines × 64 vertices = 512.
                drawer.VertexCount = SplineCount * VertexCountPerSpline;
                return geom;
            }
        }
        public bool UsePrevious
        {
            get
            {
                return false;
            }
        }
        public DX11StructuredBuffer PositionBuffer { get; private set; }
        public DX11StructuredBuffer PreviousPositionBuffer
        {
            get
            {
                // Returns the same buffer as PositionBuffer, so previous and current positions are
                // identical.
                return PositionBuffer;
            }
        }
        public DX11StructuredBuffer RadiusBuffer
        {
            get
            {
                return null;
            }
        }
        public void Mark()
        {
            FirstFrame = false;
        }
        public bool FirstFrame { get; private set; }
        public void SetResolution(int cpperspline, int splinecount)
        {
            // If the counts are unchanged, the buffer is kept and FirstFrame is left as it is.
            // Both counts start at 0, so a first call with 0 and 0 allocates nothing and
            // PositionBuffer stays null.
            if (ControlPointPerSpline != cpperspline || SplineCount != splinecount)
            {
                DisposeBuffers();
                // Sized cpperspline × splinecount, e.g. 16 × 4 = 64 elements.
                PositionBuffer = DX11StructuredBuffer.CreateDynamic<Vector3>(device, cpperspline * splinecount);
                ControlPointPerSpline = cpperspline;
                SplineCount = splinecount;
                FirstFrame = true;
            }
        }
        private void DisposeBuffers()
        {
            if (PositionBuffer != null) PositionBuffer.Dispose();
        }
    }
}
