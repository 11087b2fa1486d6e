/*
 * Adds helpers that update or render every object of a read-only list in index order, passing the
 * same parent and settings to each; an empty list does nothing.
 */
using System.Collections.Generic;
using SeldaVik.DX11.SceneGraph;

namespace SeldaVik.DX11.Interfaces
{
    public static class IRenderObjectExtensionMethods
        {
        public static void UpdateAll(this IReadOnlyList<IRenderObject> renderObjects, IRenderObject parent,SceneGraphSettings settings)
            {
            for (int i = 0; i < renderObjects.Count; i++)
                {
                renderObjects[i].Update(parent,settings);
                }
            }

        public static void RenderAll(this IReadOnlyList<IRenderObject> renderObjects, IRenderObject parent,SceneGraphSettings settings)
            {
            for (int i = 0; i < renderObjects.Count; i++)
                {
                renderObjects[i].Render(parent,settings);
                }
            }
        }
}
