/*
 * Turns a CPU-side image into a GPU texture and returns a read view over it. Create first maps the
 * image descriptor's channel format and channel count to a DXGI format. If a format is found, it
 * creates an immutable single-slice texture from the image's data pointer and row stride,
 * registered with the device's resource tracker, and acquires a read view from it. Any combination
 * with no mapping, such as three channels, returns null instead of throwing.
 */
using System;
using SeldaVik.Core.Graphics;
using SeldaVik.Core.Multimedia;
using SharpDX.Direct3D11;
using SharpDX.DXGI;

namespace SeldaVik.Graphics.Direct3D11
{
    public static class ImageToTextureUploader
    {
        /// <summary>
        /// preferRawView switches from normalized to integer (UInt/SInt) formats in two cases: 8-
        /// and 16-bit data with one or two channels, and 16-bit data with four channels. For
        /// example, a two-channel UInt8 image gives R8G8_UNorm by default and R8G8_UInt with
        /// preferRawView. The flag has no effect on 32-bit integer, float, four-channel 8-bit or
        /// block-compressed images.
        /// </summary>
        public static Texture2dReadView Create(Direct3D11GraphicsDevice graphicsDevice, IImage image,bool preferRawView = false)
        {
            // Unknown doubles as the marker for "no mapping", which is checked before the upload.
            Format format = Format.Unknown;
            if (image.Descriptor.ChannelFormat == ChannelFormat.UInt8)
            {
                if (image.Descriptor.ChannelCount == 1)
                {
                    if (!preferRawView)
                        format = Format.R8_UNorm;
                    else
                        format = Format.R8_UInt;
                }
                else if (image.Descriptor.ChannelCount == 2)
                {
                    if (!preferRawView)
                        format = Format.R8G8_UNorm;
                    else
                        format = Format.R8G8_UInt;
                }
                else if (image.Descriptor.ChannelCount == 4)
                {
                    // Four-channel unsigned 8-bit data always gets a normalized format: B8G8R8A8
                    // ordering when the descriptor says sRGB, R8G8B8A8 otherwise.
                    if (image.Descriptor.ColorSpace == ColorSpace.sRGB)
                        format = Format.B8G8R8A8_UNorm;
                    else
                        format = Format.R8G8B8A8_UNorm;
                }
            }
            else if (image.Descriptor.ChannelFormat == ChannelFormat.SInt8)
            {
                if (image.Descriptor.ChannelCount == 1)
                {
                    if (!preferRawView)
                        format = Format.R8_SNorm;
                    else
                        format = Format.R8_SInt;
                }
                else if (image.Descriptor.ChannelCount == 2)
                {
                    if (!preferRawView)
                        format = Format.R8G8_SNorm;
                    else
                        format = Format.R8G8_SInt;
                }
                else if (image.Descriptor.ChannelCount == 4)
                {
                   // Four-channel signed 8-bit data is always read as normalized, whatever
                   // preferRawView says.
                   format = Format.R8G8B8A8_SNorm;
                }
            }
            else if (image.Descriptor.ChannelFormat == ChannelFormat.UInt16)
            {
                if (image.Descriptor.ChannelCount == 1)
                {
                    if (!preferRawView)
                        format = Format.R16_UNorm;
                    else
                        format = Format.R16_UInt;
                }
                else if (image.Descriptor.ChannelCount == 2)
                {
                    if (!preferRawView)
                        format = Format.R16G16_UNorm;
                    else
                        format = Format.R16G16_UInt;
                }
                else if (image.Descriptor.ChannelCount == 4)
                {
                    if (!preferRawView)
                        format = Format.R16G16B16A16_UNorm;
                    else
                        format = Format.R16G16B16A16_UInt;
                }
            }
            else if (image.Descriptor.ChannelFormat == ChannelFormat.SInt16)
            {
                if (image.Descriptor.ChannelCount == 1)
                {
                    // For signed 16-bit data the raw path picks signed integer formats, so
                    // negative values read back as negative.
                    if (!preferRawView)
                        format = Format.R16_SNorm;
                    else
                        format = Format.R16_SInt;
                }
                else if (image.Descriptor.ChannelCount == 2)
                {
                    if (!preferRawView)
                        format = Format.R16G16_SNorm;
                    else
                        format = Format.R16G16_SInt;
                }
                else if (image.Descriptor.ChannelCount == 4)
                {
                    if (!preferRawView)
                        format = Format.R16G16B16A16_SNorm;
                    else
                        format = Format.R16G16B16A16_SInt;
                }
            }
            else if (image.Descriptor.ChannelFormat == ChannelFormat.UInt32)
            {
                // Unsigned 32-bit data has only integer formats here, so preferRawView is not
                // consulted.
                if (image.Descriptor.ChannelCount == 1)
                {
                    format = Format.R32_UInt;
                }
                else if (image.Descriptor.ChannelCount == 2)
                {
                    format = Format.R32G32_UInt;
                }
                else if (image.Descriptor.ChannelCount == 4)
                {
                    format = Format.R32G32B32A32_UInt;
                }
            }
            else if (image.Descriptor.ChannelFormat == ChannelFormat.Float16)
            {
                // Half-float data maps by channel count alone.
                if (image.Descriptor.ChannelCount == 1)
                {
                    format = Format.R16_Float;
                }
                else if (image.Descriptor.ChannelCount == 2)
                {
                    format = Format.R16G16_Float;
                }
                else if (image.Descriptor.ChannelCount == 4)
                {
                    format = Format.R16G16B16A16_Float;
                }
            }
            else if (image.Descriptor.ChannelFormat == ChannelFormat.Float32)
            {
                // Single-precision float data also maps by channel count alone.
                if (image.Descriptor.ChannelCount == 1)
                {
                    format = Format.R32_Float;
                }
                else if (image.Descriptor.ChannelCount == 2)
                {
                    format = Format.R32G32_Float;
                }
                else if (image.Descriptor.ChannelCount == 4)
                {
                    format = Format.R32G32B32A32_Float;
                }
            }
            else if (image.Descriptor.ChannelFormat == ChannelFormat.BC1CompressedImage)
            {
                // Block-compressed images map by compression type alone; the channel count is not
                // read.
                format = Format.BC1_UNorm;
            }
            else if (image.Descriptor.ChannelFormat == ChannelFormat.BC3CompressedImage)
            {
                format = Format.BC3_UNorm;
            }
            else if (image.Descriptor.ChannelFormat == ChannelFormat.BC4CompressedImage)
            {
                format = Format.BC4_UNorm;
            }
            else if (image.Descriptor.ChannelFormat == ChannelFormat.BC7CompressedImage)
            {
                format = Format.BC7_UNorm;
            }
            else if (image.Descriptor.ChannelFormat == ChannelFormat.BC6HSignedCompressedImage)
            {
                // BC6H comes in signed and unsigned half-float variants, chosen by the
                // descriptor's channel format.
                format = Format.BC6H_Sf16;
            }
            else if (image.Descriptor.ChannelFormat == ChannelFormat.BC6HUnsignedCompressedImage)
            {
                format = Format.BC6H_Uf16;
            }
            
            // A texture is created only for a recognised format, so unsupported images cause no
            // GPU allocation.
            if (format != Format.Unknown)
            {
                // The pixels are handed over as a DataRectangle of the image's data pointer and
                // RowStrideInBytes, which Direct3D 11 reads while creating the texture. The
                // pointer must therefore address data laid out with that stride. The device cast
                // is the explicit conversion defined on Direct3D11GraphicsDevice.
                using (var texture = ImmutableTexture2d
                    .SingleSlice(
                        (SharpDX.Direct3D11.Device)graphicsDevice,
                        graphicsDevice.ResourceFactory.ResourceTracker,
                        new SharpDX.Size2(image.Descriptor.Width, image.Descriptor.Height),
                        format,
                        new SharpDX.DataRectangle(image.DataPointer, image.Descriptor.RowStrideInBytes)))
                {
                    // The read view is built from the wrapper's texture and the same
                    // ResourceTracker the texture was registered with.
                    return texture.AcquireReadView();
                }
            }
            // Reached only when no branch assigned a format, for example a three-channel image or
            // an unlisted channel format.
            return null;
        }


    }
}
