using System;
using FeralTic.DX11;
using SharpDX.Direct3D11;
using SharpDX.Mathematics.Interop;

namespace SeldaVik.Core.DX11
{
    /// <summary>
    /// Holds one blend state for every pairing of a colour mode and an alpha mode, all created up
    /// front so drawing never builds a state. The owner must call Dispose to release them.
    /// </summary>
    public class SpriteRenderStates : IDisposable
    {
        int colorModeCount;
        int alphaModeCount;
        readonly RenderDevice device;
        BlendState[] blendStates;

        public SpriteRenderStates(RenderDevice device)
        {
            if (device == null) throw new ArgumentNullException("device");
            this.device = device;

            // The table's size comes from the enum member counts, so adding a mode grows it
            // without further edits. The indexing below assumes the members are numbered 0, 1, 2
            // and so on with no gaps.
            colorModeCount = Enum.GetValues(typeof(SpriteColorRenderMode)).Length;
            alphaModeCount = Enum.GetValues(typeof(SpriteAlphaRenderMode)).Length;
            // With, say, 7 colour modes and 8 alpha modes this makes 56 states, stored row by row
            // with one row per colour mode.
            this.blendStates = new BlendState[this.colorModeCount * this.alphaModeCount];

            var desc = new BlendStateDescription()
            {
                AlphaToCoverageEnable = false,
                IndependentBlendEnable = false,
            };
            // Only the first render target is set up. Since IndependentBlendEnable is false, the
            // device applies this target's blend to all of them.
            desc.RenderTarget[0].IsBlendEnabled = true;
            desc.RenderTarget[0].RenderTargetWriteMask = ColorWriteMaskFlags.All;

            int index = 0;
            for (int i = 0; i < this.colorModeCount; i++)
            {
                var cMode = (SpriteColorRenderMode)i;
                // The colour half is set once per row. Each inner step then overwrites only the
                // alpha fields, so the colour settings carry through the whole row unchanged.
                desc.RenderTarget[0] = this.SetColorMode(desc.RenderTarget[0], cMode);

                for (int j = 0; j < this.alphaModeCount; j++)
                {
                    var aMode = (SpriteAlphaRenderMode)j;
                    desc.RenderTarget[0] = this.SetAlphaMode(desc.RenderTarget[0], aMode);
                    // The order of creation, colour outer and alpha inner, must match the index
                    // formula in GetBlendState. Otherwise a lookup would return the wrong state.
                    blendStates[index++] = new BlendState(device.Device, desc);
                }
            }
        }

        /// <summary>
        /// Fills in only the colour operation and its two factors and returns the changed copy,
        /// since the description is a struct. A mode not handled here leaves the previous colour
        /// settings in place.
        /// </summary>
        private RenderTargetBlendDescription SetColorMode(RenderTargetBlendDescription desc, SpriteColorRenderMode colorMode)
        {
            if (colorMode == SpriteColorRenderMode.Preserve)
            {
                // https://msdn.microsoft.com/en-us/library/windows/desktop/ff432357(v=vs.85).aspx
                // src.rgb * 0 + dest.rgb * 1

                desc.BlendOperation = BlendOperation.Add;
                desc.SourceBlend = BlendOption.Zero;
                desc.DestinationBlend = BlendOption.One;

                return desc;
            }

            if (colorMode == SpriteColorRenderMode.Solid)
            {
                // https://msdn.microsoft.com/en-us/library/windows/desktop/ff432357(v=vs.85).aspx
                // src.rgb * 1 + dest.rgb * 0
                desc.BlendOperation = BlendOperation.Add;
                desc.SourceBlend = BlendOption.One;
                desc.DestinationBlend = BlendOption.Zero;

                return desc;
            }

            if (colorMode == SpriteColorRenderMode.Additive)
            {
                // https://msdn.microsoft.com/en-us/library/windows/desktop/ff432357(v=vs.85).aspx 
                // src.rgb * src.a +  dest.rgb * 1
                desc.BlendOperation = BlendOperation.Add;
                desc.SourceBlend = BlendOption.SourceAlpha;
                desc.DestinationBlend = BlendOption.One;
                return desc;


            }
            if (colorMode == SpriteColorRenderMode.AlphaBlend)
            {
                // https://msdn.microsoft.com/en-us/library/windows/desktop/ff432357(v=vs.85).aspx
                // src.rgb * src.a +  dest.rgb * (1 - src.a)

                desc.BlendOperation = BlendOperation.Add;
                desc.SourceBlend = BlendOption.SourceAlpha;
                desc.DestinationBlend = BlendOption.InverseSourceAlpha;
                return desc;

            }
            if (colorMode == SpriteColorRenderMode.PreMultipliedAlphaBlend)
            {
                // https://msdn.microsoft.com/en-us/library/windows/desktop/ff432357(v=vs.85).aspx
                // src.rgb * 1 +  dest.rgb * (1 - src.a)
                desc.BlendOperation = BlendOperation.Add;
                desc.SourceBlend = BlendOption.One;
                desc.DestinationBlend = BlendOption.InverseSourceAlpha;
                return desc;
            }
            if (colorMode == SpriteColorRenderMode.AlphaBlendFromMask)

            {
                // https://msdn.microsoft.com/en-us/library/windows/desktop/ff432357(v=vs.85).aspx
                // src.rgb * dest.a +  dest.rgb * (1 - dest.a)
                desc.BlendOperation = BlendOperation.Add;
                // The brightness of what is already drawn is not used. Destination alpha acts as
                // the mask, so where it is 0 the source is dropped and the target kept.
                desc.SourceBlend = BlendOption.DestinationAlpha;
                desc.DestinationBlend = BlendOption.InverseDestinationAlpha;
                return desc;
            }
            if (colorMode == SpriteColorRenderMode.AlphaBlendFromMaskInverted)

            {
                // https://msdn.microsoft.com/en-us/library/windows/desktop/ff432357(v=vs.85).aspx
                // src.rgb * (1 - dest.a)  + dest.rgb * dest.a

                desc.BlendOperation = BlendOperation.Add;
                // This is the mirror of the mask mode above: the source shows where destination
                // alpha is 0 and the target is kept where it is 1.
                desc.SourceBlend = BlendOption.InverseDestinationAlpha;
                desc.DestinationBlend = BlendOption.DestinationAlpha;
                return desc;
            }
            return desc;
        }

        /// <summary>
        /// Fills in only the alpha operation and its two factors and returns the changed copy. A
        /// mode not handled here keeps whatever alpha settings the previous step left.
        /// </summary>
        private RenderTargetBlendDescription SetAlphaMode(RenderTargetBlendDescription desc, SpriteAlphaRenderMode alphaMode)
        {
            if (alphaMode == SpriteAlphaRenderMode.Preserve)
            {
                // https://msdn.microsoft.com/en-us/library/windows/desktop/ff432357(v=vs.85).aspx
                // src.a * 0 + dest.a * 1
                desc.AlphaBlendOperation = BlendOperation.Add;
                desc.SourceAlphaBlend = BlendOption.Zero;
                desc.DestinationAlphaBlend = BlendOption.One;

                return desc;
            }

            if (alphaMode == SpriteAlphaRenderMode.Replace)
            {
                // https://msdn.microsoft.com/en-us/library/windows/desktop/ff432357(v=vs.85).aspx
                // src.a * 1 + dest.a * 0
                desc.AlphaBlendOperation = BlendOperation.Add;
                desc.SourceAlphaBlend = BlendOption.One;
                desc.DestinationAlphaBlend = BlendOption.Zero;

                return desc;
            }

            if (alphaMode == SpriteAlphaRenderMode.Normal)
            {
                // https://msdn.microsoft.com/en-us/library/windows/desktop/ff432357(v=vs.85).aspx
                // src.a * src.a +  dest.a * (1 - src.a)
                desc.AlphaBlendOperation = BlendOperation.Add;
                desc.SourceAlphaBlend = BlendOption.SourceAlpha;
                desc.DestinationAlphaBlend = BlendOption.InverseSourceAlpha;
                return desc;


            }
            if (alphaMode == SpriteAlphaRenderMode.NormalInvert)
            {
                // https://msdn.microsoft.com/en-us/library/windows/desktop/ff432357(v=vs.85).aspx
                // src.a * (1- src.a) +  dest.a * src.a
                desc.AlphaBlendOperation = BlendOperation.Add;
                // Source alpha 0.25 over a destination alpha of 1 gives 0.25*0.75 + 1*0.25 =
                // 0.4375.
                desc.SourceAlphaBlend = BlendOption.InverseSourceAlpha;
                desc.DestinationAlphaBlend = BlendOption.SourceAlpha;
                return desc;


            }

            if (alphaMode == SpriteAlphaRenderMode.Add)
            {
                // https://msdn.microsoft.com/en-us/library/windows/desktop/ff432357(v=vs.85).aspx
                // src.a * src.a+  dst.a * 1 
                desc.AlphaBlendOperation = BlendOperation.Add;
                desc.SourceAlphaBlend = BlendOption.SourceAlpha;
                desc.DestinationAlphaBlend = BlendOption.One;

                return desc;



            }
            if (alphaMode == SpriteAlphaRenderMode.Multiply)
            {
                // https://msdn.microsoft.com/en-us/library/windows/desktop/ff432357(v=vs.85).aspx
                // src.a *  dst.a + dest.a * 0
                desc.AlphaBlendOperation = BlendOperation.Add;
                desc.SourceAlphaBlend = BlendOption.DestinationAlpha;
                desc.DestinationAlphaBlend = BlendOption.Zero;

                return desc;



            }
            if (alphaMode == SpriteAlphaRenderMode.Subtract)
            {
                // https://msdn.microsoft.com/en-us/library/windows/desktop/ff432357(v=vs.85).aspx
                // src.a * src.a - dest.a * 1
                desc.AlphaBlendOperation = BlendOperation.Subtract;
                desc.SourceAlphaBlend = BlendOption.SourceAlpha;
                desc.DestinationAlphaBlend = BlendOption.One;

                return desc;
            }

            if (alphaMode == SpriteAlphaRenderMode.ReverseSubtract)
            {
                // https://msdn.microsoft.com/en-us/library/windows/desktop/ff432357(v=vs.85).aspx
                // dest.a * 1 - src.a * src.a
                desc.AlphaBlendOperation = BlendOperation.ReverseSubtract;
                desc.SourceAlphaBlend = BlendOption.SourceAlpha;
                desc.DestinationAlphaBlend = BlendOption.One;

                return desc;
            }

            return desc;
        }

        public BlendState GetBlendState(SpriteColorRenderMode colorMode, SpriteAlphaRenderMode alphaMode)
        {
            // This is the flat row-major index, colour times row length plus alpha. For example,
            // colour 2 and alpha 3 with 8 alpha modes gives index 19. No bounds check is done; a
            // value outside either enum throws or returns a state for another pairing.
            var index = (int)colorMode * this.alphaModeCount + (int)alphaMode;
            return this.blendStates[index];
        }

        public void Dispose()
        {

            // Every slot is filled by the constructor, so each entry can be disposed without a
            // null check.
            for (int i = 0; i < this.blendStates.Length; i++)
            {
                this.blendStates[i].Dispose();
            }
        }
    }
}
