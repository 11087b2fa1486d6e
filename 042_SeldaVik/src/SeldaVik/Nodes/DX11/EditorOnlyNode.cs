/*
 * Node that lets its children through only when the settings carry the Editor render hint, on top
 * of whatever the base render object handler checks. The handler is created in AssignContainer and
 * released in Dispose, so the two must be called in that order.
 */
using SeldaVik.API;
using SeldaVik.API.DX11;
using SeldaVik.Core.DX11;
using SeldaVik.DX11.Interfaces;
using SeldaVik.DX11.SceneGraph;

namespace SeldaVik.Nodes.DX11
{
    [SceneGraphNode(Name = "EditorOnly", Category = "RenderObjects", SubCategory = "", SystemName = "flt.dx11.sg.editoronly")]
    public class EditorOnlyNode : ISceneGraphNodeInstance
    {
        #region members

        private SubObjectHandler renderObjectHandler;

        #endregion

        public void AssignContainer(ISceneGraphNodeContainer container)
        {
            this.renderObjectHandler = new SubObjectHandler(container);
        }

        public void Dispose()
        {
            this.renderObjectHandler.Dispose();
        }

        private class SubObjectHandler : RenderObjectHandler
        {
            public SubObjectHandler(ISceneGraphNodeContainer container)
                : base(container)
            {
            }

            public override bool IsEnabled(SceneGraphSettings settings)
            {
                // The opposite of the SceneOnly filter: under the same base check, each pass
                // reaches exactly one of the two nodes.
                return base.IsEnabled(settings) && (settings.RenderHint == eRenderHint.Editor);
            }
        }
    }
}
