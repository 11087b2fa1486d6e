/*
 * Fills one shared LookupMaskSource for two layouts. Split uses separate lookup and alpha mask
 * textures plus a choice of red channel for the mask, and Packed uses a single lookup texture.
 * Both methods write to the same instance and return it, so earlier results change too.
 */
using SharpDX;
using SeldaVik.Runtime.Attributes;
using SeldaVik.Core.Attributes;
using SeldaVik.Graphics.Direct3D11;
using SeldaVik.Graphics.Direct3D11.Compositing;

namespace SeldaVik.Library.Graphics.Direct3D11
{
    [ServiceImporter]
    public class LookupMaskSourceNode
    {
        LookupMaskSource unit = new LookupMaskSource();

        [Metadata("flt.library.graphics.direct3d11.compositing.lookupmasksource",  "SplitLookupMaskSource", "Direct3D11", SubCategory = "Compositing", Author = "daldetro", Help = "")]
        [Operator(false)]
        public LookupMaskSource Split(Texture2dReadView lookupTexture, Texture2dReadView alphaMaskTexture, bool useRedChannel)
        {
            unit.MaskTexture = alphaMaskTexture;
            unit.LayoutTexture = lookupTexture;
            unit.UseMaskRed = useRedChannel;
            // Marks this source as the split layout, with the mask texture separate from the
            // lookup texture.
            unit.IsLayoutPacked = false;
            return unit;
        }

        [Metadata("flt.library.graphics.direct3d11.compositing.lookupmasksourcepacked",  "PackedLookupMaskSource", "Direct3D11", SubCategory = "Compositing", Author = "daldetro", Help = "")]
        [Operator(false)]
        public LookupMaskSource Packed(Texture2dReadView lookupTexture)
        {
            // Packed sets only the lookup texture and flag; MaskTexture and UseMaskRed keep
            // whatever an earlier Split call stored.
            unit.LayoutTexture = lookupTexture;
            unit.IsLayoutPacked = true;
            return unit;
        }
    }
}
