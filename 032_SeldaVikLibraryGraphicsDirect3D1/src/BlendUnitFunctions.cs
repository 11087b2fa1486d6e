/*
 * Builds blend settings and blend units for a node graph, reusing one BlendUnitProperties and one
 * BlendUnit per instance. Every call overwrites those objects and returns the same instance, so
 * anything holding an earlier result sees the new values. BlendUnit falls back to this instance's
 * properties when none are passed. Those are the values last written by BlendUnitProperties, or
 * the object's initial values if that method was never called.
 */
using SeldaVik.Core.Attributes;
using SeldaVik.Graphics.Direct3D11;
using SeldaVik.Graphics.Direct3D11.Compositing;
using SeldaVik.Runtime.Attributes;
using SharpDX;
using SharpDX.Direct3D11;

namespace SeldaVik.Library.Graphics.Direct3D11
{
    [ServiceImporter]
    public class BlendUnitFunctions
    {
        /// <summary>
        /// The single properties object that BlendUnitProperties fills on every call; BlendUnit
        /// also uses it as the fallback when its properties argument is null.
        /// </summary>
        BlendUnitProperties props = new BlendUnitProperties();
        /// <summary>
        /// Shared unit returned by every BlendUnit call, so its fields always reflect the most
        /// recent call.
        /// </summary>
        BlendUnit unit = new BlendUnit();

        [Metadata("flt.library.graphics.direct3d11.compositing.blendunitproperties",  "BlendUnitProperties", "Direct3D11", SubCategory = "Compositing", Author = "daldetro", Help = "")]
        [Operator(false)]
        public BlendUnitProperties BlendUnitProperties(
            [Order(500)] RectangleF viewport,
            [Order(499)] Matrix transform, 
            bool enabled = true,
            ColorBlendMode blendMode = ColorBlendMode.Normal,
            AlphaFetchMode alphaChannel = AlphaFetchMode.Self,
            float opacity = 1.0f,
            SamplerState sampler = null,
            bool enableLookup = false,
            bool enableAlphaMack = false,
            bool invertAlphaMask = false,
            bool useCustomViewport = false
            )
        {
            props.Enabled = enabled;
            props.BlendMode = blendMode;
            props.AlphaChannel = alphaChannel;
            props.Sampler = sampler;
            props.Opacity = opacity;
            props.EnableLookupTexture = enableLookup;
            props.EnableAlphaMask = enableAlphaMack;
            props.UseCustomViewport = useCustomViewport;
            // The rectangle is copied field by field into a ViewportF; for example (0, 0, 1280,
            // 720) becomes a viewport at the origin that is 1280 wide and 720 high.
            props.Viewport = new ViewportF(viewport.X, viewport.Y, viewport.Width, viewport.Height);
            props.InvertAlphaMask = invertAlphaMask;
            props.TexTransform = transform;
            return props;
        }

        [Metadata("flt.library.graphics.direct3d11.compositing.blendunitnode",  "BlendUnit", "Direct3D11", SubCategory = "Compositing", Author = "daldetro", Help = "")]
        [Operator(false)]
        public BlendUnit BlendUnit(BlendUnitProperties properties, 
            Texture2dReadView inputTexture, 
            LookupMaskSource lookupMaskSource)
        {
            // A null lookup source is replaced with a new default LookupMaskSource on each such
            // call, so the unit never holds null here.
            unit.LookupMaskSource = lookupMaskSource == null ? new LookupMaskSource() : lookupMaskSource;
            unit.InputTexture = inputTexture;
            // With no properties input, the unit shares the same object that BlendUnitProperties
            // on this instance writes to.
            unit.Properties = properties == null ? props : properties;
            return unit;
        }
    }
}
