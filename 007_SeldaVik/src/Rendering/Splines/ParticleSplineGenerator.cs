/*
 * Describes splines drawn from particle data: strandCount strands of strandRes control points
 * each. They are drawn as a null geometry of one-control-point patches whose positions come from a
 * shader view of the particle context. No radius is offered, and previous positions are the same
 * view as the current ones.
 */
using EvveTo.Particles;
using FeralTic;
using FeralTic.DX11;
using FeralTic.DX11.Geometry;
using FeralTic.DX11.Resources;
using SharpDX;
using SharpDX.D3DCompiler;
using SharpDX.Direct3D;
using SharpDX.Direct3D11;

namespace SeldaVik.Rendering.Splines
{
    public class ParticleSplineGenerator : ISplineGenerator
    {

        public ParticleSplineGenerator(RenderDevice device, ParticleReaderContext context, int strandCount, int strandRes, int vps)
        {
            ControlPointPerSpline = strandRes;
            // checked makes an oversized product throw OverflowException instead of wrapping. For
            // example, 1000 strands of 64 points give 64000 vertices.
            Geometry = new DX11NullGeometry(device, checked(strandCount * strandRes));
            Geometry.Topology = SharpDX.Direct3D.PrimitiveTopology.PatchListWith1ControlPoints;
            Position = context.GetShaderView(ParticleAttribute.VectorComponent);
            PreviousPosition = Position;
            SplineCount = strandCount;
            VertexCountPerSpline = vps;
        }
        public int ControlPointPerSpline { get; private set; }
        public DX11NullGeometry Geometry { get; private set; }
        public SharpDX.Direct3D11.ShaderResourceView Position { get; private set; }
        public SharpDX.Direct3D11.ShaderResourceView PreviousPosition { get; private set; }
        public SharpDX.Direct3D11.ShaderResourceView Radius { get { return null; } }
        public int SplineCount { get; private set; }
        public bool UsePrevious { get { return false; } }
        public bool UseRadius { get { return false; } }
        public int VertexCountPerSpline { get; private set; }
    }
}
