/*
 * Describes a frame buffer: render size, MSAA sample count, optional depth format, a
 * compute-visibility flag and an ordered list of render target formats. One constructor takes
 * explicit formats and rejects more than eight; the other repeats one format a given number of
 * times. IsSame, Equals and GetHashCode compare the same fields, format order included, so equal
 * descriptions also hash alike. ResolvedBuffer derives a single-sample copy.
 */
using SeldaVik.Core.Collections;
using SeldaVik.Core.Graphics;
using System;
using System.Collections.Generic;

namespace SeldaVik.Graphics.Direct3D11
{
    public sealed class FrameBufferDescription
    {
        /// <summary>
        /// Matches the eight simultaneous render targets Direct3D 11 allows.
        /// </summary>
        const int MaxRenderTargets = 8;

        private SharpDX.Size2 renderSize;
        private MsaaSampleCount msaaSampleCount;
        private DepthFormat? depthFormat;
        private bool areRtComputeVisible;

        private SharpDX.DXGI.Format[] renderTargetFormats;

        public SharpDX.Size2 RenderSize { get { return renderSize; } }
        public MsaaSampleCount MsaaSampleCount { get { return msaaSampleCount; } }
        public DepthFormat? DepthFormat { get { return depthFormat; } }
        public bool AreRtComputeVisible { get { return areRtComputeVisible; } }

        public IReadOnlyList<SharpDX.DXGI.Format> RenderTargetFormats { get { return renderTargetFormats; } }

        public FrameBufferDescription(SharpDX.Size2 renderSize,
            MsaaSampleCount msaaSampleCount,
            DepthFormat? depthFormat,
            bool rtComputeVisible,
            params SharpDX.DXGI.Format[] renderTargetFormats)
        {
            // Only counts above eight are rejected; an empty list is accepted.
            if (renderTargetFormats.Length > MaxRenderTargets)
            {
                throw new ArgumentException("renderTargetFormats", "renderTargetFormats");
            }

            this.renderSize = renderSize;
            this.msaaSampleCount = msaaSampleCount;
            // The passed array is stored directly, so later changes to it by the caller show
            // through RenderTargetFormats.
            this.renderTargetFormats = renderTargetFormats;
            this.depthFormat = depthFormat;
            this.areRtComputeVisible = rtComputeVisible;
        }

        /// <summary>
        /// Has no upper bound check. For example, targetCount 3 gives a three-entry array holding
        /// renderTargetFormat in each slot after Fill.
        /// </summary>
        public FrameBufferDescription(
            SharpDX.Size2 renderSize,
            MsaaSampleCount msaaSampleCount,
            DepthFormat? depthFormat,
            int targetCount,
            bool rtComputeVisible,
            SharpDX.DXGI.Format renderTargetFormat)
        {
            this.renderSize = renderSize;
            this.msaaSampleCount = msaaSampleCount;

            this.renderTargetFormats = new SharpDX.DXGI.Format[targetCount];
            this.renderTargetFormats.Fill(renderTargetFormat);

            this.depthFormat = depthFormat;
            this.areRtComputeVisible = rtComputeVisible;
        }

        /// <summary>
        /// Formats are compared slot by slot, so {A, B} and {B, A} are not the same. Either
        /// argument being null throws instead of returning false.
        /// </summary>
        public static bool IsSame(FrameBufferDescription d1, FrameBufferDescription d2)
        {
            if (d1 == null) { throw new ArgumentNullException("d1"); }
            if (d2 == null) { throw new ArgumentNullException("d2"); }
            if (d1.depthFormat != d2.depthFormat) { return false; }
            if (d1.msaaSampleCount != d2.msaaSampleCount) { return false; }
            if (d1.renderSize != d2.renderSize) { return false; }
            if (d1.areRtComputeVisible != d2.areRtComputeVisible) { return false; }
            if (d1.renderTargetFormats.Length != d2.renderTargetFormats.Length) { return false; }
            for (int i = 0; i < d1.renderTargetFormats.Length; i++)
            {
                if (d1.renderTargetFormats[i] != d2.renderTargetFormats[i])
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Unlike GetMsaaResolvedDescription, it does not check the current sample count and shares
        /// this description's format array rather than copying it.
        /// </summary>
        public FrameBufferDescription ResolvedBuffer(bool makeRtComputeVisible)
        {
            return new FrameBufferDescription(
                this.renderSize,
                MsaaSampleCount.One,
                this.depthFormat,
                makeRtComputeVisible,
                this.renderTargetFormats);
        }

        /// <summary>
        /// A non-null object of another type throws InvalidCastException from the cast; null throws
        /// ArgumentNullException from IsSame.
        /// </summary>
        public override bool Equals(object obj)
        {
            return IsSame(this, (FrameBufferDescription)obj);
        }

        public override int GetHashCode()
        {
            // unchecked lets the multiply-by-31 mixing wrap on overflow instead of throwing. The
            // fields match those IsSame compares, so equal descriptions give equal hashes.
            unchecked
            {
                int hash = renderSize.GetHashCode();
                hash = hash * 31 + msaaSampleCount.GetHashCode();
                hash = hash * 31 + depthFormat.GetHashCode();
                hash = hash * 31 + areRtComputeVisible.GetHashCode();
                for (int i = 0; i < renderTargetFormats.Length; i++)
                {
                    hash = hash * 31 + renderTargetFormats[i].GetHashCode();
                }

                return hash;
            }
        }
    }
}
