/*
 * Runs every non-null delegate in a spread of effect layers against one shared layer context, in
 * index order; a null spread or null entries are skipped.
 */
using SeldaVik.Core.Collections;
using SeldaVik.Graphics.Direct3D11.Compositing;

namespace SeldaVik.Graphics.Direct3D11.Compositing
{
    public static class EffectLayerExtensionMethods
    {
        public static void ApplyAll(this Spread<EffectLayerDelegate> effectLayers, IEffectLayerContext layerContext)
        {
            if (effectLayers == null) return;
            for (int c = 0; c < effectLayers.Count; c++)
            {
                if (effectLayers[c] != null) effectLayers[c](layerContext);
            }
        }
    }
}
