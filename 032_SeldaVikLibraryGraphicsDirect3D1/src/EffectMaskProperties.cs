/*
 * Builds the mask settings object that effect unit nodes accept. Each call writes the enable,
 * invert, mode and local texture inputs into one object held by this instance and returns that
 * same object. Every consumer of an earlier result therefore sees the values of the latest call.
 */
using SeldaVik.Core.Attributes;
using SeldaVik.Graphics.Direct3D11;
using SeldaVik.Graphics.Direct3D11.Compositing;
using SeldaVik.Runtime.Attributes;

namespace SeldaVik.Library.Graphics.Direct3D11
{
    [ServiceImporter]
    public class EffectMaskProperties
    {
        EffectUnitMaskProperties props = new EffectUnitMaskProperties();

        [Metadata("flt.library.graphics.direct3d11.compositing.maskproperties", "MaskProperties", "Direct3D11", SubCategory = "EffectUnits", Author = "daldetro", Help = "")]
        [Operator(false)]
        public EffectUnitMaskProperties BlendUnitProperties(
            Texture2dReadView localMaskTexture, 
            bool enabled = false,
            bool invert = false,
            EffectUnitMaskProperties.MaskSelectionMode maskMode = EffectUnitMaskProperties.MaskSelectionMode.Local)
        {
            props.UseMask = enabled;
            props.LocalMask = localMaskTexture;
            props.InvertMask = invert;
            props.MaskMode = maskMode;
            return (props);
        }
    }
}
