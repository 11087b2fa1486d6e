/*
 * Holds a pair of equally sized Vector3 structured buffers plus a vertex-less geometry drawn as
 * single-control-point patches. SetResolution frees both buffers, allocates new ones and raises
 * FirstFrame. The Dynamic flag chooses writeable or dynamic buffers. Mark clears FirstFrame once
 * the first frame has been handled. The patch count is recomputed each time Geometry is read.
 */
using FeralTic.DX11;
using FeralTic.DX11.Resources;
using SharpDX;
using SharpDX.Direct3D;

namespace SeldaVik.Patches.DX11
{
    public class RopeBuilder
    {
        private RenderDevice device;
        private DX11NullGeometry geom;
        private DX11NullDrawer drawer;
        public int ControlPointPerRope { get; set; }
        public int RopeCount { get; private set; }
        public int VertexCountPerRope { get; set; }
        public bool UseRadius { get; private set; }
        public bool Dynamic { get; set; }
        public RopeBuilder(RenderDevice device)
        {
            this.device = device;
            drawer = new DX11NullDrawer();
            geom = new DX11NullGeometry(device, drawer);
            geom.Topology = PrimitiveTopology.PatchListWith1ControlPoints;
            Dynamic = false;
        }
        public DX11NullGeometry Geometry
        {
            get
            {
                // For example, 10 ropes × 32 vertices gives 320 patches. VertexCountPerRope is set
                // separately from SetResolution, so it stays 0 until assigned.
                drawer.VertexCount = RopeCount * VertexCountPerRope;
                return geom;
            }
        }
        public DX11StructuredBuffer FromBuffer { get; private set; }
        public DX11StructuredBuffer ToBuffer { get; private set; }
        public bool FirstFrame { get; private set; }
        public void Mark()
        {
            FirstFrame = false;
        }
        public void SetResolution(int cpperrope, int ropecount)
        {
            // Runs on every call, even when the size is unchanged.
            DisposeBuffers();
            // Dynamic is read only here, so changing it takes effect at the next SetResolution.
            if (!Dynamic)
            {
                // Each buffer holds cpperrope × ropecount elements, e.g. 16 × 4 = 64 Vector3s.
                FromBuffer = DX11StructuredBuffer.CreateWriteable<Vector3>(device, cpperrope * ropecount);
                ToBuffer = DX11StructuredBuffer.CreateWriteable<Vector3>(device, cpperrope * ropecount);
            }
            else
            {
                FromBuffer = DX11StructuredBuffer.CreateDynamic<Vector3>(device, cpperrope * ropecount);
                ToBuffer = DX11StructuredBuffer.CreateDynamic<Vector3>(device, cpperrope * ropecount);
            }
            ControlPointPerRope = cpperrope;
            RopeCount = ropecount;
            FirstFrame = true;
        }
        private void DisposeBuffers()
        {
            if (FromBuffer != null)
            {
                FromBuffer.Dispose();
                FromBuffer = null;
            }
            if (ToBuffer != null)
            {
                ToBuffer.Dispose();
                ToBuffer = null;
            }
        }
    }
}
