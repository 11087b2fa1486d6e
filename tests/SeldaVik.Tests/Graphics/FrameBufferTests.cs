/*
 * Builds a 64×32 colour-only frame buffer from a description. It checks that the write side has no
 * depth view, shares the first render target's view and takes its viewport width from the
 * description's size.
 */
using SeldaVik.Core.Graphics;
using SeldaVik.Graphics.Direct3D11;
using SharpDX;
using SharpDX.DXGI;
using Xunit;

namespace SeldaVik.Tests.Graphics
{
    /// <summary>
    /// Frame buffers (FrameBuffer) built from a description on the device stand-in.
    /// </summary>
    public class FrameBufferTests
    {
        [Fact]
        public void DescriptionWithoutDepthGivesAColourOnlyFrameBuffer()
        {
            var device = Direct3D11DeviceReadbackTests.CreateDevice();
            // The null and false arguments leave out depth, and the 64 width sets the viewport.
            var description = new FrameBufferDescription(new Size2(64, 32), MsaaSampleCount.One, null, false, Format.R8G8B8A8_UNorm);

            using (var frameBuffer = new FrameBuffer(device, description))
            {
                Assert.Null(frameBuffer.WriteFrameBuffer.DepthView);
                Assert.Same((SharpDX.Direct3D11.RenderTargetView)frameBuffer.RenderTargets[0].RenderView, frameBuffer.WriteFrameBuffer.RenderTargets[0]);
                Assert.Equal(64, frameBuffer.WriteFrameBuffer.Viewport.Width);
            }
        }
    }
}
