/*
 * 2D transform node: it registers a Transformation2d's properties on the node and returns that
 * object's Transform as the node's matrix. No child transform is combined here, unlike the 3D
 * transform node.
 */
namespace SeldaVik.Nodes.DX11.SceneGraph {
    using SeldaVik.API.DX11;
    using SeldaVik.Core.DX11;
    using SeldaVik.Core.Graphics;
    using SeldaVik.DX11.Interfaces;
    using SeldaVik.Runtime;

    using SharpDX;

    using Transformation = SeldaVik.Core.Graphics.Transformation2d;
    using SeldaVik.API;


    [SceneGraphNode(Name = "Transform", Category = "Matrix", SubCategory = "2d", SystemName = "flt.dx11.sg.transform2d")]
    public class TransformerNode2d : ISceneGraphNodeInstance, ITransformObject {
        private ISceneGraphNodeContainer container;
        private Transformation transform = new Transformation();

        public void AssignContainer(ISceneGraphNodeContainer container) {
            this.container = container;
            this.container.BindInterface<ITransformObject>(this);
            this.container.RegisterProperties(this.transform);            
        }

        /// <summary>
        /// Read on each access, so edits to the registered properties show up on the next read.
        /// </summary>
        public Matrix Matrix { get { return this.transform.Transform; } }


        public void Dispose() {
        }
    }
}
