/*
 * Derives a single-sample copy of a multisampled description, throwing when the description
 * already has one sample; ToArray gives the copy its own format array.
 */
using SeldaVik.Core.Collections;
using System;
using System.Linq;

namespace SeldaVik.Graphics.Direct3D11
{
    public static class FrameBufferExtentionMethods
    {
        public static FrameBufferDescription GetMsaaResolvedDescription(this FrameBufferDescription desc, bool makeRtComputeVisible)
        {
            if (desc.MsaaSampleCount == Core.Graphics.MsaaSampleCount.One)
            {
                throw new ArgumentException("This frame buffer has no msaa");
            }

            return new FrameBufferDescription(
                desc.RenderSize, 
                Core.Graphics.MsaaSampleCount.One,
                desc.DepthFormat,
                makeRtComputeVisible,
                desc.RenderTargetFormats.ToArray());
        }
    }
}
