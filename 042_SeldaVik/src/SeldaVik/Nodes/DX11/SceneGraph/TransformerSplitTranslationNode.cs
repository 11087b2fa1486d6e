/*
 * Transform node like the 3D transform node, except that translation comes from three float
 * parameters instead of the Transformation's own Translation, which is left out of property
 * registration. Each Matrix read first copies X, Y and Z into the translation. It then combines
 * the result with an optional connected child transform: by default the child's matrix is applied
 * first, and with Swap Order this node's transform is applied first.
 */
namespace SeldaVik.Nodes.DX11.SceneGraph {
    using SeldaVik.API;
    using SeldaVik.API.DX11;
    using SeldaVik.Core.DX11;
    using SeldaVik.Core.Graphics;
    using SeldaVik.DX11.Interfaces;
    using SeldaVik.Runtime;

    using SharpDX;

    using Transformation = SeldaVik.Core.Graphics.Transformation;


    [SceneGraphNode(Name = "Transform", Category = "Matrix", SubCategory = "Split", SystemName = "flt.dx11.sg.transformsplittranslate")]
    public class TransformerSplitTranslationNode : ISceneGraphNodeInstance, ITransformObject {
        private ISceneGraphNodeContainer container;
        private Transformation transform = new Transformation();
        private GenericHandler<ITransformObject> childTransform;

        private INodeParameter<bool> swapOrder;

        private INodeParameter<float> translateX;
        private INodeParameter<float> translateY;
        private INodeParameter<float> translateZ;

        public void AssignContainer(ISceneGraphNodeContainer container) {
            this.container = container;
            this.container.BindInterface<ITransformObject>(this);
            this.translateX = this.container.CreateParameter("Translate X", 0f);
            this.translateY = this.container.CreateParameter("Translate Y", 0f);
            this.translateZ = this.container.CreateParameter("Translate Z", 0f);

            // The filter leaves Translation out, so it is not editable alongside the three
            // translate parameters that overwrite it.
            this.container.RegisterProperties(this.transform, x => x.Name != "Translation");
            childTransform = new GenericHandler<ITransformObject>(container);
            this.swapOrder = container.CreateParameter("Swap Order", false);
        }

        /// <summary>
        /// Vector3 is a struct, so assigning its components in place only compiles because
        /// Translation is a field, not a property.
        /// </summary>
        private void ApplyTranslate() {
            this.transform.Translation.X = translateX.Value;
            this.transform.Translation.Y = translateY.Value;
            this.transform.Translation.Z = translateZ.Value;
        }

        public Matrix Matrix {
            get {
                if (this.childTransform.HasInterface) {
                    // Done in both branches before Transform is read, so the matrix always uses
                    // the current parameter values.
                    this.ApplyTranslate();
                    Matrix mat = this.transform.Transform;
                    if (this.swapOrder.Value) {
                        return mat * this.childTransform.Interface.Matrix;
                    }
                    else {
                        return this.childTransform.Interface.Matrix * mat;
                    }
                }
                else {
                    this.ApplyTranslate();
                    return this.transform.Transform;
                }
            }
        }


        public void Dispose() {
        }
    }
}
