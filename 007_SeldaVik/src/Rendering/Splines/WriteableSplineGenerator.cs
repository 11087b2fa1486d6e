/*
 * Implements ISplineGenerator with writeable buffers sized control points × splines: positions
 * always, radii when requested, and a separate previous-position buffer when requested.
 * PreviousPositionBuffer returns that extra buffer only when UsePrevious is set; otherwise it
 * returns the current positions. SetResolution frees and reallocates everything on every call and
 * raises FirstFrame, which Mark clears. Dispose releases the buffers. The patch count of the null
 * geometry is recomputed on each Geometry read from SplineCount × VertexCountPerSpline.
 */
using FeralTic.DX11;
using FeralTic.DX11.Resources;
using SharpDX;
using SharpDX.Direct3D;

namespace SeldaVik.Rendering.Splines
{
    public class WriteableSplineGenerator : ISplineGenerator, System.IDisposable
    {
        private RenderDevice device;
        private DX11NullGeometry geom;
        private DX11NullDrawer drawer;
        private DX11StructuredBuffer previousbuffer;
        public int ControlPointPerSpline { get; set; }
        public int SplineCount { get; private set; }
        public int VertexCountPerSpline { get; set; }
        public bool UseRadius { get; private set; }
        public WriteableSplineGenerator(RenderDevice device)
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
                drawer.VertexCount = SplineCount * VertexCountPerSpline;
                return geom;
            }
        }
        public bool UsePrevious { get; private set; }
        public DX11StructuredBuffer PositionBuffer { get; private set; }
        public DX11StructuredBuffer PreviousPositionBuffer
        {
            get
            {
                // UsePrevious is set only by SetResolution, alongside allocating previousbuffer,
                // so the two agree after each call.
                if (UsePrevious)
                {
                    return previousbuffer;
                }
                else
                {
                    return PositionBuffer;
                }
            }
        }
        public DX11StructuredBuffer RadiusBuffer { get; private set; }
        public bool FirstFrame { get; private set; }
        public void Mark()
        {
            FirstFrame = false;
        }
        
        /// <summary>
        /// With 32 control points, 10 splines and both flags set, this allocates three buffers of
        /// 320 elements each: two of Vector3 and one of float.
        /// </summary>
        public void SetResolution(int cpperspline, int splinecount, bool useradius, bool useprevious)
        {
            DisposeBuffers();
            PositionBuffer = DX11StructuredBuffer.CreateWriteable<Vector3>(device, cpperspline * splinecount);
            if (useradius)
            {
                RadiusBuffer = DX11StructuredBuffer.CreateWriteable<float>(device, cpperspline * splinecount);
            }
            if (useprevious)
            {
                previousbuffer = DX11StructuredBuffer.CreateWriteable<Vector3>(device, cpperspline * splinecount);
            }
            ControlPointPerSpline = cpperspline;
            SplineCount = splinecount;
            UseRadius = useradius;
            UsePrevious = useprevious;
            FirstFrame = true;
        }
        public void Dispose()
        {
            DisposeBuffers();
        }
        private void DisposeBuffers()
        {
            if (PositionBuffer != null)
            {
                PositionBuffer.Dispose();
            }
            if (RadiusBuffer != null)
            {
                RadiusBuffer.Dispose();
            }
            // Nulled after release, so the field holds no released buffer if the next
            // SetResolution omits useprevious.
            if (previousbuffer != null)
            {
                previousbuffer.Dispose();
                previousbuffer = null;
            }

        }
    }
}
