/*
 * Two controller nodes that turn the transforms connected beneath them into repeated draws of the
 * parent's geometry. Each keeps a list of connected transform objects, updated by the sink's
 * connect and disconnect events. Iterate draws each transform's matrix raised to successive
 * powers, Iterations times. TransformCollect draws once per connected transform, multiplied by its
 * own transform properties.
 */
using System.Collections.Generic;
using D3D11 = SharpDX.Direct3D11;
using System.Windows.Forms;
using SharpDX.Direct3D11;
using SharpDX;
using SeldaVik.API.DX11;
using SeldaVik.API;
using SeldaVik.DX11.Interfaces;
using SeldaVik.DX11.SceneGraph;



namespace SeldaVik.Patches.DX11
{
    [SceneGraphNodeAttribute(Name = "Iterate", Category = "Controllers", SubCategory="Transforms", SystemName = "flt.dx11.sg.itertransform")]
    public class TransformIteratorNode : ISceneGraphNodeInstance, IRenderableControllerObject
    {
        protected ISceneGraphNodeContainer Container { get; private set; }
        INodeParameter<int> count;
        INodeParameter<bool> rev;
        INodeParameter<bool> idstart;

        /// <summary>
        /// Filled by connect events in connection order. An object added twice appears twice, and a
        /// disconnect removes only its first entry.
        /// </summary>
        List<ITransformObject> transforms = new List<ITransformObject>();

        public bool ProvidesGeometry
        {
            get { return false; }
        }

        public void AssignContainer(SeldaVik.API.DX11.ISceneGraphNodeContainer container)
        {
            Container = container;
            Container.BindInterface<IRenderableControllerObject>(this);
            Container.AddHandler<IRenderableControllerObject>(true);
            Container.Sink.SubObjectConnected += Sink_SubObjectConnected;
            Container.Sink.SubObjectDisconnected += Sink_SubObjectDisconnected;

            count = container.CreateParameter("Iterations", 1);
            rev = container.CreateParameter("Reverse", false);
            idstart = container.CreateParameter("Start Identity", false);
        }

        void Sink_SubObjectDisconnected(object instance)
        {
            if (instance is ITransformObject)
            {
                transforms.Remove(instance as ITransformObject);
            }


        }

        void Sink_SubObjectConnected(object instance)
        {
            if (instance is ITransformObject)
            {
                transforms.Add(instance as ITransformObject);
            }
        }


        public void Render(IRenderableObject parent, SeldaVik.DX11.SceneGraph.SceneGraphSettings settings)
        {

            // With no transforms connected, nothing is drawn. An Iterations value of zero or less
            // also draws nothing for that transform.
            foreach (var trnsfrm in transforms)
            {
                Matrix tr = trnsfrm.Matrix;

                // With Start Identity on, the first draw is untransformed. Otherwise the first
                // draw already applies the transform once.
                Matrix start = idstart.Value ? Matrix.Identity : trnsfrm.Matrix;

                if (rev.Value)
                {
                    // Reverse multiplies the step on the right. For example, with Iterations 3 and
                    // Start Identity off, the draws are tr, tr*tr and tr*tr*tr.
                    for (int i = 0; i < count.Value; ++i)
                    {
                        parent.DrawGeometry(start);
                        start = start * tr;
                    }
                }
                else
                {
                    // Otherwise the step is multiplied on the left. For example, with Start
                    // Identity on and Iterations 3, the draws are identity, tr and tr*tr.
                    for (int i = 0; i < count.Value; ++i)
                    {
                        parent.DrawGeometry(start);
                        start = tr * start;
                    }
                }
            }
        }



        public void Dispose()
        {
            
        }
    }

    [SceneGraphNodeAttribute(Name = "TransformCollect", Category = "Controllers", SubCategory="Transforms", SystemName = "flt.dx11.sg.transformcollect")]
    public class TransformCollectorNode : ISceneGraphNodeInstance, IRenderableControllerObject, ITransformObject
    {
        protected ISceneGraphNodeContainer Container { get; private set; }

        List<ITransformObject> transforms = new List<ITransformObject>();

        public bool ProvidesGeometry
        {
            get { return false; }
        }

        public void AssignContainer(SeldaVik.API.DX11.ISceneGraphNodeContainer container)
        {
            Container = container;
            Container.BindInterface<IRenderableControllerObject>(this);
            Container.AddHandler<IRenderableControllerObject>(true);
            Container.Sink.SubObjectConnected += Sink_SubObjectConnected;
            Container.Sink.SubObjectDisconnected += Sink_SubObjectDisconnected;

            Container.RegisterProperties(this.transform);
            
        }

        void Sink_SubObjectDisconnected(object instance)
        {
            if (instance is ITransformObject)
            {
                transforms.Remove(instance as ITransformObject);
            }


        }

        void Sink_SubObjectConnected(object instance)
        {
            if (instance is ITransformObject)
            {
                transforms.Add(instance as ITransformObject);
            }
        }

        /// <summary>
        /// The node's own transform properties, registered on the container. Matrix exposes this
        /// transform alone.
        /// </summary>
        private Core.DX11.CommonTransform transform = new Core.DX11.CommonTransform();

        public void Render(IRenderableObject parent, SeldaVik.DX11.SceneGraph.SceneGraphSettings settings)
        {
            // Each child matrix comes first in the product, so in SharpDX's row-vector order the
            // child transform is applied before this node's own.
            foreach (var trnsfrm in transforms)
            {
                parent.DrawGeometry(trnsfrm.Matrix * this.Matrix);
            }
        }

        public void Dispose()
        {
            
        }

        /// <summary>
        /// Reports only this node's transform, not the collected children, to any node reading it
        /// as a transform.
        /// </summary>
        public Matrix Matrix
        {
            get
            {
                return transform.Transform;
            }
        }
    }
}
