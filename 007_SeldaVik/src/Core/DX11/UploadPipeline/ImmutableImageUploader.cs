/*
 * Creates an immutable GPU texture from a CPU image. It translates the image's channel format and
 * count into a DXGI format, then hands the image's data pointer and row stride to
 * DX11Texture2D.CreateImmutable. Unsupported combinations leave the format as Unknown and return
 * null instead of throwing, so callers must check the result.
 */
using FeralTic.DX11;
using FeralTic.DX11.Resources;
using SeldaVik.Core.Multimedia;
using System;

namespace SeldaVik.Core.DX11.UploadPipeline
{
    public static class ImmutableImageUploader
    {
        public static IDxTexture2D Create(RenderDevice renderDevice,IImage image)
        {
            SharpDX.DXGI.Format format = SharpDX.DXGI.Format.Unknown;

            // 8-bit channels map to normalized formats with 1, 2 or 4 channels; a three-channel
            // image has no match and ends with a null result.
            if (image.Descriptor.ChannelFormat == ChannelFormat.UInt8)
            {
                if (image.Descriptor.ChannelCount == 1)
                {
                    format = SharpDX.DXGI.Format.R8_UNorm;
                }
                else if (image.Descriptor.ChannelCount == 2)
                {
                    format = SharpDX.DXGI.Format.R8G8_UNorm;
                }
                else if (image.Descriptor.ChannelCount == 4)
                {
                    // Four-channel sRGB images map to B8G8R8A8_UNorm and all other four-channel
                    // images to R8G8B8A8_UNorm. Neither choice is an _SRGB format; only the
                    // channel order differs.
                    if (image.Descriptor.ColorSpace == ColorSpace.sRGB)
                    {
                        format = SharpDX.DXGI.Format.B8G8R8A8_UNorm;
                    }
                    else
                    {
                        format = SharpDX.DXGI.Format.R8G8B8A8_UNorm;
                    } 
                }
            }
            else if (image.Descriptor.ChannelFormat == ChannelFormat.UInt16)
            {

                // 16-bit channels also map to normalized formats, so shaders read them in the 0 to
                // 1 range. For example, two channels give R16G16_UNorm.
                if (image.Descriptor.ChannelCount == 1)
                {
                    format = SharpDX.DXGI.Format.R16_UNorm;
                }
                else if (image.Descriptor.ChannelCount == 2)
                {
                    format = SharpDX.DXGI.Format.R16G16_UNorm;
                }
                else if (image.Descriptor.ChannelCount == 4)
                {
                    format = SharpDX.DXGI.Format.R16G16B16A16_UNorm;
                }
                
            }
            else if (image.Descriptor.ChannelFormat == ChannelFormat.UInt32)
            {

                // 32-bit integer channels map to unsigned integer formats, which shaders read as
                // raw integers rather than normalized values.
                if (image.Descriptor.ChannelCount == 1)
                {
                    format = SharpDX.DXGI.Format.R32_UInt;
                }
                else if (image.Descriptor.ChannelCount == 2)
                {
                    format = SharpDX.DXGI.Format.R32G32_UInt;
                }
                else if (image.Descriptor.ChannelCount == 4)
                {
                    format = SharpDX.DXGI.Format.R32G32B32A32_UInt;
                }
                
            }
            else if (image.Descriptor.ChannelFormat == ChannelFormat.Float32)
            {

                // Float channels map directly to 32-bit float formats with the same channel count.
                if (image.Descriptor.ChannelCount == 1)
                {
                    format = SharpDX.DXGI.Format.R32_Float;
                }
                else if (image.Descriptor.ChannelCount == 2)
                {
                    format = SharpDX.DXGI.Format.R32G32_Float;
                }
                else if (image.Descriptor.ChannelCount == 4)
                {
                    format = SharpDX.DXGI.Format.R32G32B32A32_Float;
                }
                
            }
            else if (image.Descriptor.ChannelFormat == ChannelFormat.BC1)
            {
                // Block-compressed formats ignore ChannelCount; the BC kind alone picks the
                // format.
                format = SharpDX.DXGI.Format.BC1_UNorm;
            }
            else if (image.Descriptor.ChannelFormat == ChannelFormat.BC3)
            {
                format = SharpDX.DXGI.Format.BC3_UNorm;
            }
            else if (image.Descriptor.ChannelFormat == ChannelFormat.BC4)
            {
                format = SharpDX.DXGI.Format.BC4_UNorm;
            }
            else if (image.Descriptor.ChannelFormat == ChannelFormat.BC7)
            {
                format = SharpDX.DXGI.Format.BC7_UNorm;
            }
            // Width, height and row stride are taken from the image descriptor as given; the
            // stride is not computed from the width and format.
            if (format != SharpDX.DXGI.Format.Unknown)
            {
                return DX11Texture2D.CreateImmutable(renderDevice, image.Descriptor.Width,
                                                    image.Descriptor.Height, format,
                                                    image.DataPointer, image.Descriptor.RowStrideInBytes);
            }
            return null;
        }
    }
}
