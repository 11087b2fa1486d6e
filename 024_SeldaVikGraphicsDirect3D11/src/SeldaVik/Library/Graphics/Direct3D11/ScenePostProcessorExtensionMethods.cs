/*
 * Lets a spread of post processor delegates register themselves with one register context, in
 * spread order.
 */
using SeldaVik.Core.Collections;
using SeldaVik.Graphics.Direct3D11.SceneRenderer;

namespace SeldaVik.Library.Graphics.Direct3D11
{
    public static class ScenePostProcessorExtensionMethods
    {
        public static void ApplyAll(this Spread<ScenePostProcessorDelegate> layers, IScenePostProcessorRegisterContext registerContext)
        {
            if (layers == null)
            {
                return;
            }

            for (int i = 0; i < layers.Count; i++)
            {
                // Null spreads and null entries are skipped instead of invoked.
                if (layers[i] == null)
                {
                    continue;
                }

                layers[i].Invoke(registerContext);
            }
        }
    }
}
