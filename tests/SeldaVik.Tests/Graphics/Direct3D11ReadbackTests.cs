using System;
using System.Runtime.InteropServices;
using SeldaVik.Graphics.Direct3D11;
using SharpDX;
using SharpDX.Direct3D;
using SharpDX.Direct3D11;
using SharpDX.DXGI;
using Xunit;
using Buffer = SharpDX.Direct3D11.Buffer;
using Device = SharpDX.Direct3D11.Device;

namespace SeldaVik.Tests.Graphics
{
    /// <summary>
    /// Job 14: resources made with initial data and read back through the program's staging
    /// buffers and textures, on a device made as Direct3D11GraphicsDevice makes its own.
    /// </summary>
    public class Direct3D11ReadbackTests
    {
        private static Device1 CreateDevice()
        {
            var device = new Device(DriverType.Hardware, DeviceCreationFlags.BgraSupport, FeatureLevel.Level_11_1, FeatureLevel.Level_11_0);
            return new Device1(device.NativePointer);
        }

        [Fact]
        public void StagingTextureKeepsRowsApartByTheMappedPitch()
        {
            var device = CreateDevice();
            // 2x2 RGBA8 pixels given with 12-byte source rows (4 bytes of padding each).
            var pixels = new byte[] { 1, 2, 3, 4, 5, 6, 7, 8, 0, 0, 0, 0, 9, 10, 11, 12, 13, 14, 15, 16, 0, 0, 0, 0 };
            var handle = GCHandle.Alloc(pixels, GCHandleType.Pinned);
            Texture2D texture;
            try
            {
                texture = new Texture2D(device, new Texture2DDescription
                {
                    Width = 2, Height = 2, MipLevels = 1, ArraySize = 1, Format = Format.R8G8B8A8_UNorm,
                    SampleDescription = new SampleDescription(1, 0), Usage = ResourceUsage.Immutable, BindFlags = BindFlags.ShaderResource
                }, new[] { new DataRectangle(handle.AddrOfPinnedObject(), 12) });
            }
            finally
            {
                handle.Free();
            }

            using (var staging = StagingTexture2d.FromTexture(texture))
            {
                device.ImmediateContext.CopyResource(texture, staging);
                using (var reader = staging.AcquireReadStream(device.ImmediateContext))
                {
                    Assert.Equal(8, reader.RowPitch);
                    reader.DataStream.Position = reader.RowPitch;
                    Assert.Equal(new byte[] { 9, 10, 11, 12, 13, 14, 15, 16 }, reader.DataStream.ReadRange<byte>(8));
                }
            }
        }

        [Fact]
        public void StagingBufferRejectsMissingDeviceNegativeSizeAndMissingSource()
        {
            var device = CreateDevice();
            Assert.Throws<ArgumentNullException>(() => new StagingBuffer(null, 16));
            Assert.Throws<ArgumentOutOfRangeException>(() => new StagingBuffer(device, -1));
            Assert.Throws<ArgumentNullException>(() => StagingBuffer.CopyFromBuffer(null, device.ImmediateContext));
        }
    }
}
