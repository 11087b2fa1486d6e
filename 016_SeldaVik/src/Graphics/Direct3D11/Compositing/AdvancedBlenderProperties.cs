/*
 * Plain data holder for the settings of a blend that can combine a texture with optional mask,
 * overlay and frame inputs. It has no behavior beyond the defaults set in its constructor.
 */
using SeldaVik.Graphics.Direct3D11;
using SeldaVik.Core;
using SeldaVik.Core.Graphics;

namespace SeldaVik.Graphics.Direct3D11.Compositing
{
    public class AdvancedBlenderProperties
    { 
        public ColorBlendMode TextureBlendMode;
        public ColorBlendMode MaskBlendMode;
        public bool SwapInputOrder;
        public float Alpha;
        public float AlphaMask;
        public MaskBlendTextureOption MaskBlend;
        public bool UseMask;
        public MaskChannelOption Mask1Channel;
        public MaskChannelOption Mask2Channel;
        public bool SwapMaskOrder;
        public bool UseOverlay;
        public float AlphaOverlay;
        public ColorBlendMode OverlayBlendMode;
        public bool UseFrame;

        /// <summary>
        /// Sets all three blend modes to Normal and both mask channels to Luminance. The alphas are
        /// set to zero explicitly. Fields not assigned here, such as SwapInputOrder, MaskBlend or
        /// UseFrame, keep their default false or zero values.
        /// </summary>
        public AdvancedBlenderProperties()
        {
            TextureBlendMode = ColorBlendMode.Normal;
            MaskBlendMode = ColorBlendMode.Normal;
            OverlayBlendMode = ColorBlendMode.Normal;
            Alpha = 0;
            AlphaMask = 0;
            UseMask = false;
            Mask1Channel = MaskChannelOption.Luminance;
            Mask2Channel = MaskChannelOption.Luminance;
            AlphaOverlay = 0;
        }
    }
}
