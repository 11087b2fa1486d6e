/*
 * Controller node that takes a whole matrix as one Transform parameter, identity by default. It
 * uses that matrix unchanged both for a single draw of the parent's geometry and as its Matrix.
 */
using SharpDX;
using System.Windows.Forms;
using SeldaVik.Core.DX11;
using SeldaVik.API;
using SeldaVik.DX11.Interfaces;
using SeldaVik.DX11.SceneGraph;
using SeldaVik.API.DX11;




namespace SeldaVik.Patches.DX11
{
    [SceneGraphNodeAttribute(Name = "Transform", Category = "Controllers", SubCategory="Parameter", SystemName = "flt.dx11.sg.transformprm")]
    public class TransformParameterNode : ISceneGraphNodeInstance, IRenderableControllerObject, ITransformObject
    {
        protected ISceneGraphNodeContainer Container { get; private set; }

        INodeParameter<Matrix> transform;

        public bool ProvidesGeometry
        {
            get { return false; }
        }

        public void AssignContainer(SeldaVik.API.DX11.ISceneGraphNodeContainer container)
        {
            Container = container;
            Container.BindInterface<IRenderableControllerObject>(this);
            // Because the default is identity, a fresh node draws the parent's geometry unmoved
            // until the parameter is set.
            this.transform = Container.CreateParameter("Transform", Matrix.Identity);
            
        }

        public void Render(IRenderableObject parent, SeldaVik.DX11.SceneGraph.SceneGraphSettings settings)
        {
            parent.DrawGeometry(transform.Value);
        }



        public void Dispose()
        {
            
        }

        public Matrix Matrix
        {
            get { return transform.Value; }
        }
    }
}
