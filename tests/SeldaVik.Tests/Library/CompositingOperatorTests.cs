/*
 * Runs the Threshold operator on render-target inputs. Enabled, it must return a distinct view of
 * the input's size; disabled, it must return the input itself; with a null input, it must return
 * null.
 */
using SeldaVik.Core.Graphics;
using SeldaVik.Graphics.Direct3D11;
using SeldaVik.Library.Graphics.Direct3D11;
using SeldaVik.Tests.Graphics;
using SharpDX;
using SharpDX.DXGI;
using Xunit;
using static SeldaVik.Graphics.Direct3D11.Compositing.ThresholdShaders;

namespace SeldaVik.Tests.Library
{
    /// <summary>
    /// Part 032's compositing operators over 016's effects, on the device stand-in.
    /// </summary>
    public class CompositingOperatorTests
    {
        /// <summary>
        /// Wraps a new R8G8B8A8 render target of the given size and keeps only its read view.
        /// </summary>
        static Texture2dReadView CreateInput(Direct3D11GraphicsDevice device, int width, int height)
            => RenderTargetWithReadView.FromRenderTarget(device.ResourceFactory.CreateRenderTarget(new Size2(width, height), Format.R8G8B8A8_UNorm, false, MsaaSampleCount.One), false).ReadView;

        /// <summary>The threshold operator renders its input into its own view of the input's size.</summary>
        [Fact]
        public void ThresholdRendersIntoItsOwnViewOfTheInputSize()
        {
            var device = Direct3D11DeviceReadbackTests.CreateDevice();
            var input = CreateInput(device, 64, 32);
            using (var threshold = new Threshold(device))
            {
                // Uses the default reference channel and mode, a 0.5 threshold, and white and
                // black colours; only the result's identity and size are checked.
                var result = threshold.Apply(true, input, default(ReferenceChannel), default(ThresholdMode), 0.5f, Color4.White, Color4.Black);

                Assert.NotNull(result);
                Assert.NotSame(input, result);
                Assert.Equal(new Size2(64, 32), result.Size);
            }
        }

        /// <summary>Disabled, the operator hands its input through; without an input it gives nothing.</summary>
        [Fact]
        public void ThresholdPassesTheInputWhenDisabledAndNothingWithoutInput()
        {
            var device = Direct3D11DeviceReadbackTests.CreateDevice();
            var input = CreateInput(device, 16, 16);
            using (var threshold = new Threshold(device))
            {
                // A false first argument disables the operator, so the very same input object must
                // come back.
                Assert.Same(input, threshold.Apply(false, input, default(ReferenceChannel), default(ThresholdMode), 0.5f, Color4.White, Color4.Black));
                // Enabled but given a null input, the operator returns null.
                Assert.Null(threshold.Apply(true, null, default(ReferenceChannel), default(ThresholdMode), 0.5f, Color4.White, Color4.Black));
            }
        }
    }
}
