/*
 * Writes a small known texture to a PNG with WriteTextureFiles and loads it back through
 * FileTexture2d over the physical file system. It copies the loaded texture into a CPU-readable
 * staging texture so its bytes can be compared with the originals. A second test checks that
 * FFTTexture1D turns a one-channel spectrum into a single-channel float texture.
 */
using System;
using System.IO;
using SeldaVik.Core.IO;
using SeldaVik.Core.Multimedia.Audio;
using SeldaVik.Graphics.Direct3D11;
using SeldaVik.Library.Graphics.Direct3D11;
using SeldaVik.Tests.Graphics;
using SharpDX;
using SharpDX.Direct3D11;
using SharpDX.DXGI;
using Xunit;
using Device = SharpDX.Direct3D11.Device;

namespace SeldaVik.Tests.Textures
{
    /// <summary>
    /// Part 037: a texture written to a file by WriteTextureToFile and read back by
    /// FileTexture2D holds the same texels; FFTTexture1D's texture has the spectrum's channels.
    /// </summary>
    public class TextureFileOperatorTests
    {
        [Fact]
        public void TextureWrittenToPngLoadsBackWithItsTexels()
        {
            var graphicsDevice = Direct3D11DeviceReadbackTests.CreateDevice();
            var device = (Device)graphicsDevice;
            // Two by two BGRA texels: blue, green, red, half-transparent white.
            var texels = new byte[] { 255, 0, 0, 255, 0, 255, 0, 255, 0, 0, 255, 255, 255, 255, 255, 128 };
            // A unique temp file name keeps runs apart, and the finally block deletes the file
            // whether or not an assertion fails.
            var path = Path.Combine(Path.GetTempPath(), "seldavik-texture-" + Guid.NewGuid().ToString("N") + ".png");
            try
            {
                // The row pitch of 8 bytes is two texels of four bytes each.
                using (var stream = DataStream.Create(texels, true, false))
                using (var texture = ImmutableTexture2d.SingleSlice(device, graphicsDevice.ResourceFactory.ResourceTracker, new Size2(2, 2), Format.B8G8R8A8_UNorm, new DataRectangle(stream.DataPointer, 8)))
                using (var input = texture.AcquireReadView())
                {
                    new WriteTextureFiles(graphicsDevice, null).Apply(input, out bool written, path);
                    Assert.True(written);
                }

                var disk = new Zio.FileSystems.PhysicalFileSystem();
                using (var reader = new FileTexture2d(graphicsDevice, new FileSystemProvider(disk, disk, disk, disk)))
                {
                    // The assertions expect the load to have finished within this call: valid and
                    // no longer loading.
                    var loaded = reader.Get(out bool isLoading, out bool valid, path, false);
                    Assert.True(valid);
                    Assert.False(isLoading);
                    Assert.Equal(new Size2(2, 2), loaded.Size);

                    // A staging texture with CPU read access, the same size and the loaded format
                    // receives a copy so the texels can be mapped.
                    var staging = new Texture2D(device, new Texture2DDescription
                    {
                        Width = 2, Height = 2, MipLevels = 1, ArraySize = 1, Format = loaded.Format,
                        SampleDescription = new SampleDescription(1, 0), Usage = ResourceUsage.Staging, CpuAccessFlags = CpuAccessFlags.Read
                    });
                    device.ImmediateContext.CopyResource(loaded.ParentTexture, staging);
                    device.ImmediateContext.MapSubresource(staging, 0, MapMode.Read, SharpDX.Direct3D11.MapFlags.None, out DataStream data);
                    // Comparing all 16 bytes also checks that the alpha of 128 survived the PNG
                    // round trip and that the BGRA byte order came back unchanged.
                    Assert.Equal(texels, data.ReadRange<byte>(texels.Length));
                    device.ImmediateContext.UnmapSubresource(staging, 0);
                }
            }
            finally
            {
                File.Delete(path);
            }
        }

        [Fact]
        public void SingleChannelSpectrumMakesAOneChannelTexture()
        {
            using (var fft = new FFTTexture1D(Direct3D11DeviceReadbackTests.CreateDevice()))
            {
                // Four samples in one channel are expected to give one 32-bit float per texel.
                var view = fft.Create(new FFTSpectrum { Data = new[] { 1f, 2f, 3f, 4f }, Size = 4, ChannelCount = 1 });
                Assert.Equal(Format.R32_Float, view.Format);
            }
        }
    }
}
