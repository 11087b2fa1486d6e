/*
 * Renders one drawable either through the controllers connected to a scene graph node container or
 * directly when there are none. With controllers, each one is called in index order and decides
 * how to draw the drawable. Without any, the drawable is drawn once with an identity world matrix
 * and index 0.
 */
using SeldaVik.DX11.Interfaces;
using SeldaVik.DX11.SceneGraph;
using SeldaVik.API.DX11;
namespace SeldaVik.Core.DX11
{
    public class RenderControllerHandler
    {
        private readonly IDrawableObject drawable;
        private MultipleGenericHandler<IRenderableControllerObject> controllers;

        public RenderControllerHandler(ISceneGraphNodeContainer container , IDrawableObject drawable)
        {
            // No limit is passed, so any number of controllers can be connected.
            this.controllers = new MultipleGenericHandler<IRenderableControllerObject>(container, null);
            this.drawable = drawable;
        }

        public void Draw(IRenderObject parent , SceneGraphSettings settings)
        {
            if (controllers.ChildCount > 0)
            {
                for (int i = 0; i < controllers.ChildCount; i++)
                {
                    controllers.Children[i].Render(drawable, settings);
                }
            }
            else
            {
                drawable.DrawGeometry(settings, SharpDX.Matrix.Identity, 0);
            }
        }
    }
}
