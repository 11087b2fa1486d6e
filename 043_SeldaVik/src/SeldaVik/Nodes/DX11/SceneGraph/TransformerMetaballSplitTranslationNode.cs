/*
 * A scene graph node that builds a transform matrix by placing a user-edited transformation
 * relative to the first metaball of a connected metaball source. AssignContainer binds the node as
 * a transform provider, creates its parameters and sets up two input handlers. Each read of Matrix
 * then copies the Translate X/Y/Z values into the shared Transformation. It builds a position
 * matrix, optionally uniformly scaled, from that metaball and multiplies it with any incoming
 * transform in one of two orders.
 */
using SeldaVik.API;
using SeldaVik.API.DX11;
using SeldaVik.Core.DX11;
using SeldaVik.DX11.Interfaces;
using SeldaVik.DX11.SceneGraph;
using SeldaVik.Runtime;
using SeldaVik.Core.Graphics;
using SharpDX;
using System;
using System.Linq;

namespace SeldaVik.Nodes.DX11.SceneGraph
{
    [SceneGraphNode(Name = "TransformMetaball", Category = "Matrix",SubCategory ="Split", SystemName = "flt.dx11.sg.transformsplittranslatemetaball")]
    public class TransformerMetaballSplitTranslationNode : ISceneGraphNodeInstance, ITransformObject
    {
        #region Declaration
        private ISceneGraphNodeContainer container;       
        private GenericHandler<IMetaBallObject> childTransform;
        private GenericHandler<ITransformObject> ct;
        private INodeParameter<bool> scaling;
        private INodeParameter<bool> swapOrder;
        private INodeParameter<float> translateX, translateY, translateZ;
        #endregion

        #region Methods
        public void AssignContainer(ISceneGraphNodeContainer container)
        {
            this.container = container;

            this.container.BindInterface<ITransformObject>(this);            
            scaling = container.CreateParameter<bool>("Scaling", true);
            translateX = container.CreateParameter<float>("Translate X", 0);
            translateY = container.CreateParameter<float>("Translate Y", 0);
            translateZ = container.CreateParameter<float>("Translate Z", 0);
            // Every Transformation property except Translation becomes a parameter; translation is
            // driven by the separate Translate X/Y/Z parameters through ApplyTranslate.
            container.RegisterProperties<Transformation>(transform, (mi) => mi.Name != "Translation");
            childTransform = new GenericHandler<IMetaBallObject>(container);
            ct = new GenericHandler<ITransformObject>(container);
            swapOrder = container.CreateParameter<bool>("Swap Order", false);
        }

        /// <summary>
        /// Runs on every read of Matrix, so transform.Translation only matches the parameters after
        /// a read.
        /// </summary>
        void ApplyTranslate()
        {
            transform.Translation.X = translateX.Value;
            transform.Translation.Y = translateY.Value;
            transform.Translation.Z = translateZ.Value;
        }

        public Matrix Matrix
        {
            get
            {
                // An unconnected transform input counts as identity.
                var pre = (ct.HasInterface) ? ct.Interface.Matrix : Matrix.Identity;
                if (childTransform.HasInterface && childTransform.Interface.Metaballs.Any())
                {
                    ApplyTranslate();
                    var cm = childTransform.Interface;
                    var tr = transform.Transform;
                    // Only the first metaball is used; xyz give its position and W gives its size.
                    // The check above makes sure the source holds at least one metaball.
                    Vector4 ta = cm.Metaballs[0];
                    // With Scaling on, a metaball (2, 0, 0, 0.5) is scaled by 0.5 first and then
                    // moved to (2, 0, 0), since the left factor applies first.
                    Matrix ts = scaling.Value ? Matrix.Scaling(ta.W, ta.W, ta.W) * Matrix.Translation((Vector3)ta) : Matrix.Translation((Vector3)ta);

                    // Swap Order applies the user transform first. Otherwise it comes after the
                    // metaball matrix and the incoming transform.
                    if (swapOrder.Value) return tr * ts* pre;


                    return ts* pre* tr;
                }
                else
                {
                    // Without a metaball source or any metaball, the incoming transform is ignored
                    // and only the user transform is returned.
                    ApplyTranslate();
                    return transform.Transform;
                }
            }
        }
        #endregion

        #region Properties

        #endregion

        #region Fields
        /// <summary>
        /// The one Transformation used by both branches of Matrix; its Translation is overwritten
        /// on each read.
        /// </summary>
        Transformation transform = new Transformation();       
        #endregion

        #region Factory
        #endregion

        #region Members
        #endregion

        #region IDisposable Members
        /// <summary>
        /// The node holds nothing of its own to release.
        /// </summary>
        public void Dispose()
        {
        }
        #endregion



    }
}
