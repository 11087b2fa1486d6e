/*
 * Wraps its children in a render object handler whose enable test adds one condition to the base
 * check: the settings must carry the DepthRead render hint. The handler is created in
 * AssignContainer and released in Dispose, so AssignContainer must run first or Dispose would hit
 * a null handler.
 */
using SeldaVik.API;
using SeldaVik.API.DX11;
using SeldaVik.Core.DX11;
using SeldaVik.DX11.Interfaces;
using SeldaVik.DX11.SceneGraph;

namespace SeldaVik.Nodes.DX11
{
    [SceneGraphNode(Name = "AlphaOnly", Category = "RenderObjects", SubCategory = "", SystemName = "flt.dx11.sg.alphaonly")]
    public class AlphaOnlyNode : ISceneGraphNodeInstance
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

            /// <summary>
            /// Children render only in the transparent pass, the one that reads the depth buffer.
            /// </summary>
            public override bool IsEnabled(SceneGraphSettings settings)
            {
                // Both conditions must hold; the base check runs first and short-circuits the hint
                // comparison.
                return (base.IsEnabled(settings)
                    && (settings.RenderHint == eRenderHint.DepthRead));
            }
        }
    }
}
