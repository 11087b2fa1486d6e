/*
 * Helpers over a Spread of RenderLayerItem. One reports whether any item has an action; the other
 * walks the items in order, running each group's action immediately inside a named encoder group
 * and queuing each non-group item as a RenderLayerCommand for later execution.
 */
namespace SeldaVik.Graphics.Direct3D11.LayerRenderer
{
    using SeldaVik.Core.Collections;

    public static class RenderLayerExtensionMethods
    {
        /// <summary>
        /// Returns false for a null spread, an empty one, or one where every RenderAction is null.
        /// </summary>
        public static bool HasValidElement(this Spread<RenderLayerItem> renderLayers)
        {
            if (renderLayers is null)
            {
                return false;
            }

            for (int i = 0; i < renderLayers.SliceCount; i++)
            {
                if (renderLayers[i].RenderAction != null)
                {
                    return true;
                }
            }

            return false;
        }

        public static void RenderAll(this Spread<RenderLayerItem> renderLayers, IGraphicsCommandEncoder encoder, RenderLayerContext layerContext)
        {
            if (renderLayers is null)
            {
                return;
            }

            for (int i = 0; i < renderLayers.SliceCount; i++)
            {
                ref var rendeLayer = ref renderLayers.GetSliceRef(i);
                if (renderLayers[i].RenderAction != null)
                {
                    // A group's action runs right away, so anything it encodes is nested between
                    // PushGroupNameOnly and PopGroup.
                    if (rendeLayer.IsGroup)
                    {
                        encoder.PushGroupNameOnly(rendeLayer.Name);
                        rendeLayer.RenderAction.Invoke(layerContext);
                        encoder.PopGroup();
                    }
                    else
                    {
                        // Non-group items are deferred: the command holds a copy of the item and
                        // the shared context until the encoder executes it.
                        var renderLayerCommamd = new RenderLayerCommand()
                        {
                            layerContext = layerContext,
                            item = renderLayers[i]
                        };

                        encoder.PushBaseCommand(renderLayerCommamd);
                    }
                }
            }
        }
    }
}
