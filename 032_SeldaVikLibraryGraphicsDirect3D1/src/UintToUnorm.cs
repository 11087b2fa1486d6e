/*
 * Copies an unsigned-integer texture into a normalized-format render target so it can be shown
 * like an ordinary color texture. Apply keeps one render target and its read view across calls. It
 * recreates both when the input size or format differs from the last allocation, then queues a
 * copy from the input into that target. Input formats without a mapping leave no target, and Apply
 * then returns null.
 */
using SeldaVik.Core.Attributes;
using SeldaVik.Core.Graphics;
using SeldaVik.Graphics.Direct3D11;
using SeldaVik.Runtime;
using SeldaVik.Runtime.Attributes;
using SharpDX.DXGI;
using System;

namespace SeldaVik.Library.Graphics.Direct3D11
{
    /// <summary>
    /// Utility node to convert integer formats to unorm to visualize in HDR
    /// </summary>
    [ServiceImporter]
    public class UintToUnorm : IDisposable
    {
        private Direct3D11GraphicsDevice graphicsDevice;
        private RenderTarget2d rt;
        private Texture2dReadView readView;
        /// <summary>
        /// The input format the current target was allocated for; the next input is compared with
        /// it to decide whether to reuse the target.
        /// </summary>
        Format oldInputFormat;
        

        public UintToUnorm(Direct3D11GraphicsDevice graphicsDevice)
        {
            if (graphicsDevice == null)
                throw new ArgumentNullException("graphicsDevice");

            this.graphicsDevice = graphicsDevice;
        }

        [Metadata("flt.library.graphics.direct3d11.compositing.uintotunorm", "UintToUNorm", "Direct3D11", SubCategory = "Compositing", Author = "daldetro", Help = "")]
        [Operator(false)]
        [Content("Output", ContentAttributeType.Texture)]
        public Texture2dReadView Apply(
            [Default(true)]bool enabled, 
            Texture2dReadView input)
        {
            // A disabled node returns its input unchanged, even when that input is null.
            if (!enabled) return (input);
            if(input == null ) return (null);

            if(readView != null)
            {
                // Any size or format change drops both the view and the target, so they are
                // rebuilt below for the new input.
                if(readView.Size != input.Size || oldInputFormat != input.Format)
                {
                    readView.Dispose();
                    readView = null;
                    rt.Dispose();
                    rt = null;
                }
            }

            //allocate ressources
            if (readView == null)
            {
                Format targetFormat = Format.Unknown;
                // Any format not listed leaves targetFormat Unknown, so nothing is allocated and
                // Apply returns null; a target from an earlier call was already released above.
                switch(input.Format)
                {
                    case Format.R8_UInt: targetFormat = Format.R8_UNorm; break;
                    case Format.R8G8B8A8_UInt: targetFormat = Format.R8G8B8A8_UNorm; break;
                    case Format.R32_UInt: targetFormat = Format.R8G8B8A8_UNorm; break;
                }

                if(targetFormat != Format.Unknown)
                {
                    rt = graphicsDevice.ResourceFactory.CreateRenderTarget(input.Size, targetFormat, false, MsaaSampleCount.One, false);
                    readView = rt.AcquireReadView();
                    oldInputFormat = input.Format;
                }
            }

            if(readView != null)
            { 
                //blit to output
                graphicsDevice.CommandEncoder.EnqueueRenderCommandDelegate("Uint to Unorm Copy", (ctx) => 
                {
                    ctx.Copy(input, readView);
                });
            }

            return (readView);
        }

        public void Dispose()
        {
            // The view acquired from rt is released first and rt after it, in the same order as on
            // a size or format change; each field is nulled so a second Dispose does nothing.
            if (readView != null)
            {
                readView.Dispose();
                readView = null;
            }
            if (rt != null)
            {
                rt.Dispose();
                rt = null;
            }
        }
    }
}
