/*
 * Tests that the ReflectionPlane post-processor, given an input render target, hands back a
 * separate target of the input's width, height and format. The effect is initialized with the
 * device and the shared EffectManager before its input is set and Process is called.
 */
using EvveTo.Modules.PostProcessing.Standard;
using FeralTic.DX11;
using FeralTic.DX11.Resources;
using SeldaVik.DX11;
using SeldaVik.Tests.Effects;
using SharpDX.Direct3D11;
using SharpDX.DXGI;
using Xunit;

namespace SeldaVik.Tests.PostProcessing
{
    public class PostProcessorTests
    {
        public PostProcessorTests()
        {
            ProgramDataFolder.Use();
        }

        [Fact]
        public void ReflectionPlaneRendersIntoATargetOfItsInputsSizeAndFormat()
        {
            using (var device = new RenderDevice(DeviceCreationFlags.None, 0))
            using (var context = new RenderContext(device))
            using (var input = new DX11RenderTarget2D(device, 320, 200, new SampleDescription(1, 0), Format.R16G16B16A16_Float, false, 1))
            {
                var reflection = new ReflectionPlane();
                reflection.Initialize(device, EffectManager.Instance);
                // The input is a 320 by 200 single-sample 16-bit float RGBA target.
                reflection.InputTexture = input;

                var target = reflection.Process(context);

                // The result is a new target, not the input passed through.
                Assert.NotSame(input, target);
                Assert.Equal(320, target.Width);
                Assert.Equal(200, target.Height);
                Assert.Equal(Format.R16G16B16A16_Float, target.Format);
                reflection.Dispose();
            }
        }
    }
}
