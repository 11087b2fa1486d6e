/*
 * Node that passes its children through in every pass except the one carrying the Editor render
 * hint, on top of the base render object handler's own check. The handler is created in
 * AssignContainer and disposed with the node.
 */
using SeldaVik.API;
using SeldaVik.API.DX11;
using SeldaVik.Core.DX11;
using SeldaVik.DX11.Interfaces;
using SeldaVik.DX11.SceneGraph;

namespace SeldaVik.Nodes.DX11
{
    [SceneGraphNode(Name = "SceneOnly", Category = "RenderObjects", SubCategory = "", SystemName = "flt.dx11.sg.sceneOnly")]
    public class SceneOnlyNode : ISceneGraphNodeInstance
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
                // When the base check passes, exactly one of SceneOnly and EditorOnly lets a given
                // pass through.
                return base.IsEnabled(settings) && (settings.RenderHint != eRenderHint.Editor);
            }
        }
    }
}
