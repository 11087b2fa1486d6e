using FeralTic.DX11;
using SeldaVik.Rendering.Splines;
using SharpDX.Direct3D;
using Xunit;

namespace SeldaVik.Tests.Rendering
{
    /// <summary>
    /// Checks which buffers the spline generators keep, share or replace as their resolution
    /// changes.
    /// </summary>
    public class SplineGeneratorTests
    {
        [Fact]
        public void DynamicSplinesKeepTheirBufferUntilTheResolutionChanges()
        {
            using (var device = new RenderDevice(SharpDX.Direct3D11.DeviceCreationFlags.BgraSupport, 0))
            {
                var splines = new DynamicSplineGenerator(device);
                splines.SetResolution(20, 3);
                var first = splines.PositionBuffer;

                // The buffer holds one element per point: 20 × 3 gives 60.
                Assert.Equal(60, first.ElementCount);
                // With no separate previous buffer, the previous positions are the current
                // position buffer itself.
                Assert.Same(first, splines.PreviousPositionBuffer);
                Assert.Null(splines.RadiusBuffer);
                Assert.Equal(PrimitiveTopology.PatchListWith1ControlPoints, splines.Geometry.Topology);
                Assert.True(splines.FirstFrame);

                // After Mark, setting the same resolution keeps the buffer and ends the first
                // frame.
                splines.Mark();
                splines.SetResolution(20, 3);
                Assert.Same(first, splines.PositionBuffer);
                Assert.False(splines.FirstFrame);

                // A new resolution makes a new buffer of 10 × 3 = 30 elements and counts as a
                // first frame again.
                splines.SetResolution(10, 3);
                Assert.NotSame(first, splines.PositionBuffer);
                Assert.Equal(30, splines.PositionBuffer.ElementCount);
                Assert.True(splines.FirstFrame);
            }
        }

        [Fact]
        public void WriteableSplinesFallBackToThePositionsWithoutAPreviousBuffer()
        {
            using (var device = new RenderDevice(SharpDX.Direct3D11.DeviceCreationFlags.BgraSupport, 0))
            {
                var splines = new WriteableSplineGenerator(device);
                splines.SetResolution(8, 4, true, true);

                // 8 × 4 gives 32 elements, for the radii and the previous positions alike.
                Assert.Equal(32, splines.RadiusBuffer.ElementCount);
                Assert.NotSame(splines.PositionBuffer, splines.PreviousPositionBuffer);
                Assert.Equal(32, splines.PreviousPositionBuffer.ElementCount);

                // Turning both options off drops the separate previous buffer, so it falls back to
                // the positions.
                splines.SetResolution(8, 4, false, false);
                Assert.False(splines.UsePrevious);
                Assert.Same(splines.PositionBuffer, splines.PreviousPositionBuffer);
            }
        }
    }
}
