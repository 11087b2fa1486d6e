/*
 * Inlet node that supplies a matrix taken from a pin on the root patch. The host passes the
 * factory through SetSubPinFactory, which creates an "Input" matrix sink. Matrix reads that sink's
 * value, so it must not be read before SetSubPinFactory has run. Render does nothing and
 * ProvidesGeometry is false.
 */
using SeldaVik.API;
using SeldaVik.API.DX11;
using SeldaVik.Core;
using SeldaVik.DX11.SceneGraph;
using SeldaVik.DX11.Interfaces;
using SeldaVik.Runtime.Graph;

namespace SeldaVik.Nodes.SceneGraph
{
    [SceneGraphNode(Name = "MatrixInlet", Category = "Controllers", SystemName = "flt.dx11.sg.res.tinlet")]
    public class InletMatrixNode : ISceneGraphNodeInstance, IRenderableControllerObject, ITransformObject, IInletNode<IRootPatchPinFactory>
    {
        ISceneGraphNodeContainer container;
        IRootPatchPinFactory rootfactory;
        IDataSink<SharpDX.Matrix> trin;

        public void AssignContainer(ISceneGraphNodeContainer container)
        {
            this.container = container;

            //BIND interfaces
            this.container.BindInterface<IRenderableControllerObject>(this);
        }

        public void Render(IDrawableObject parent, SeldaVik.DX11.SceneGraph.SceneGraphSettings settings)
        {

        }

        public void Dispose()
        {
        }

        public SharpDX.Matrix Matrix
        {
            get
            {
                return trin.Value;
            }
        }
        public bool ProvidesGeometry { get { return false; } }

        public void SetSubPinFactory(IRootPatchPinFactory pinfactory)
        {
            rootfactory = pinfactory;
            trin = pinfactory.CreateDataSink<SharpDX.Matrix>("Input", 0);
        }
    }
}
