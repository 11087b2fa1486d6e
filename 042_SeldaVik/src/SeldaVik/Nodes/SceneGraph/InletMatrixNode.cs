/*
 * Matrix inlet for a patch. The root pin factory gives it an Input data sink, and its Matrix
 * property passes that input to anything reading it as a transform. It binds as a renderable
 * controller but draws nothing and provides no geometry.
 */
using D3D11 = FeralTic.DX11;
using SeldaVik.API;
using SeldaVik.Graph.Interface;
using SeldaVik.Runtime.Graph;
using SeldaVik.Core;
using SharpDX;
using SeldaVik.DX11.Interfaces;
using SharpDX.Direct3D11;
using SeldaVik.API.DX11;

namespace SeldaVik.Nodes.SceneGraph
{
    [SceneGraphNodeAttribute(Name = "MatrixInlet", Category = "Controllers", SystemName = "flt.dx11.sg.res.tinlet")]
    public class InletMatrixNode : ISceneGraphNodeInstance, IRenderableControllerObject,ITransformObject,IInletNode<IRootPatchPinFactory>
    {
        ISceneGraphNodeContainer container;
        IRootPatchPinFactory rootfactory;
        IDataSink<Matrix> trin;


        public void AssignContainer(SeldaVik.API.DX11.ISceneGraphNodeContainer container)
        {
            this.container = container;
            this.container.BindInterface<IRenderableControllerObject>(this);

        }
        
        public void Render(IRenderableObject parent, SeldaVik.DX11.SceneGraph.SceneGraphSettings settings)
        {
           
        }

        public void Dispose()
        {
            
        }

        public Matrix Matrix
        {
            get
            {
                // With nothing connected the node reads as identity, so multiplying it into
                // another transform leaves that transform unchanged.
                if (((IPinInstance)trin).IsConnected)
                {
                    return trin.Value;
                }

                return Matrix.Identity;
            }
        }

        public bool ProvidesGeometry
        {
            get { return false; }
        }

        


        /// <summary>
        /// This must run before Matrix is read, because the Input sink is created only here.
        /// </summary>
        public void SetSubPinFactory(IRootPatchPinFactory pinfactory)
        {
            this.rootfactory = pinfactory;

            trin = pinfactory.CreateDataSink<Matrix>(new PropertyMetadata("Input"));

        }
    }
}
