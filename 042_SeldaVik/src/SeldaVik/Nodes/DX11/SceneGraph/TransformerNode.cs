/*
 * Transform node whose matrix comes from a Transformation with properties registered on the node,
 * optionally combined with a connected child transform. SharpDX multiplies row vectors on the
 * left, so in a product the left matrix is applied to a point first. By default the child's matrix
 * is applied first and this node's transform second; Swap Order reverses this. Position exposes
 * the translation for a viewport translate tool.
 */
namespace SeldaVik.Nodes.DX11.SceneGraph {
    using SeldaVik.API.DX11;
    using SeldaVik.Core.DX11;
    using SeldaVik.Core.Graphics;
    using SeldaVik.DX11.Interfaces;
    using SeldaVik.API;
    using SeldaVik.Runtime;
    using SeldaVik.Runtime.Attributes;
    using SharpDX;

    using Transformation = Core.Graphics.Transformation;


    [SceneGraphNode(Name = "Transform", Category = "Matrix", SystemName = "flt.dx11.sg.transform")]
    public class TransformerNode : ISceneGraphNodeInstance, ITransformObject {

        private ISceneGraphNodeContainer container;
        private Transformation transform = new Transformation();
        private GenericHandler<ITransformObject> childTransform;
        private INodeParameter<bool> swapOrder;

        public void AssignContainer(ISceneGraphNodeContainer container) {
            this.container = container;
            this.container.BindInterface<ITransformObject>(this);
            this.container.RegisterProperties(this.transform);
            childTransform = new GenericHandler<ITransformObject>(container);
            this.swapOrder = container.CreateParameter("Swap Order", false);
        }

        [ViewportTool(ViewportToolType.Translate)]
        public Vector3 Position {
            get {
                return this.transform.Translation;
            }
            set {
                this.transform.Translation = value;
            }
        }

        public Matrix Matrix {
            get {
                if (this.childTransform.HasInterface) {
                    Matrix mat = this.transform.Transform;
                    if (this.swapOrder.Value) {
                        // Swap Order on: this node's transform is applied first and the child's
                        // matrix second.
                        return mat * this.childTransform.Interface.Matrix;
                    }
                    else {
                        // For example, with a child scale of 2 and an own translation of (1,0,0),
                        // the point (1,0,0) becomes (2,0,0) and then (3,0,0).
                        return this.childTransform.Interface.Matrix * mat;
                    }
                }
                else {
                    // Without a child only this node's transform is returned.
                    return this.transform.Transform;
                }
            }
        }


        public void Dispose() {
        }
    }
}
