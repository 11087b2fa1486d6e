/*
 * Tests ColorPalette: colours are set on the CPU side, Copy uploads them, and ReadBack copies the
 * palette's GPU buffer into a staging copy to read them as Color4 values.
 */
using FeralTic.DX11;
using SeldaVik.Core.DX11.Rendering;
using SharpDX;
using SharpDX.Direct3D11;
using Xunit;

namespace SeldaVik.Tests.Rendering
{
    public class ColorPaletteTests
    {
        /// <summary>
        /// Internal so other tests can read a palette back the same way; the staging copy is
        /// disposed once the data is read.
        /// </summary>
        internal static Color4[] ReadBack(RenderContext context, ColorPalette palette)
        {
            using (var staging = palette.Buffer.AsStaging())
            {
                context.Context.CopyResource(palette.Buffer.Buffer, staging.Buffer);
                return staging.ReadData<Color4>(context);
            }
        }

        [Fact]
        public void PaletteUploadsItsColoursKeepsThemForTheSameCountAndClearsThemForAnother()
        {
            using (var device = new RenderDevice(DeviceCreationFlags.None, 0))
            using (var context = new RenderContext(device))
            using (var palette = new ColorPalette(device))
            {
                var orange = new Color4(1, 0.5f, 0, 1);
                palette.SetColorCount(3);
                palette.SetColor(1, orange);
                palette.Copy(context);
                // Only index 1 was set, so indices 0 and 2 read as zero.
                Assert.Equal(new[] { new Color4(0), orange, new Color4(0) }, ReadBack(context, palette));

                // Setting the same count of 3 again keeps the stored colours.
                palette.SetColorCount(3);
                palette.Copy(context);
                Assert.Equal(orange, ReadBack(context, palette)[1]);

                // A different count of 2 clears them, so both entries read as zero.
                palette.SetColorCount(2);
                palette.Copy(context);
                Assert.Equal(new[] { new Color4(0), new Color4(0) }, ReadBack(context, palette));
            }
        }
    }
}
