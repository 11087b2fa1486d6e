/*
 * Publishes a TextureTiling object to the scene graph. That one instance is both bound as the
 * node's interface and registered for its properties, so the values edited on the node live on the
 * object that consumers of the interface receive.
 */
namespace SeldaVik.Nodes.DX11.SceneGraph {
    using SeldaVik.API.DX11;
    using SeldaVik.Core.DX11;
    using SeldaVik.Core.Graphics;
    using SeldaVik.DX11.Interfaces;
    using SeldaVik.Runtime;

    using SharpDX;

    using Transformation = SeldaVik.Core.Graphics.Transformation;
    using SeldaVik.API;


    [SceneGraphNode(Name = "Tiling", Category = "Texture", SystemName = "flt.dx11.sg.textureTiling")]
    public class TextureTilingNode : ISceneGraphNodeInstance {
        private ISceneGraphNodeContainer container;
        private TextureTiling tiling = new TextureTiling();

        public void AssignContainer(ISceneGraphNodeContainer container) {
            this.container = container;
            this.container.BindInterface<TextureTiling>(this.tiling);
            this.container.RegisterProperties(this.tiling);
        }

        public void Dispose() {
        }
    }
}
