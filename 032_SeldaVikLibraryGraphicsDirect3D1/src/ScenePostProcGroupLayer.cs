/*
 * Combines several post-processor delegates into one. Group stores the array and returns Apply,
 * which calls each non-null delegate in array order with the same context.
 */
using SeldaVik.Graphics.Direct3D11.SceneRenderer;

using SeldaVik.Core.Attributes;
using SeldaVik.Runtime.Attributes;

namespace SeldaVik.Library.Graphics.Direct3D11
{
    [ServiceImporter]
    public class ScenePostProcGroupLayer
    {
        private ScenePostProcessorDelegate[] parentLayers;

        [Metadata("flt.library.graphics.direct3d11.layers.postprocgroup", "Group", "Direct3D11", SubCategory = "Scene.PostProcessors", Author = "daldetro", HeaderKey = "layers"), Operator(false)]
        public ScenePostProcessorDelegate Group(params ScenePostProcessorDelegate[] parentLayers)
        {
            this.parentLayers = parentLayers;

            return Apply;
        }

        void Apply(IScenePostProcessorRegisterContext layerContext)
        {
            for (int i = 0; i < parentLayers.Length; i++)
            {
                // Null entries are skipped instead of invoked, so the remaining delegates still
                // register.
                if (parentLayers[i] != null)
                    parentLayers[i](layerContext);
            }
        }
    }
}
