/*
 * Controller node that draws its parent's geometry once, using a transform built from registered
 * transform properties. It also exposes the same matrix to nodes that read it as a transform.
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
    [SceneGraphNodeAttribute(Name = "Transform", Category = "Controllers", SubCategory="Transforms", SystemName = "flt.dx11.sg.transform")]
    public class TransformNode : ISceneGraphNodeInstance, IRenderableControllerObject, ITransformObject
    {
        protected ISceneGraphNodeContainer Container { get; private set; }

        
        public void AssignContainer(SeldaVik.API.DX11.ISceneGraphNodeContainer container)
        {
            Container = container;
            Container.BindInterface<IRenderableControllerObject>(this);

            // Registering the CommonTransform makes its fields the node's editable properties, so
            // Render and Matrix both read the values as edited.
            Container.RegisterProperties(this.transform);
            
        }

        public void Render(IRenderableObject parent, SeldaVik.DX11.SceneGraph.SceneGraphSettings settings)
        {
            parent.DrawGeometry(transform.Transform); 
        }

        Core.DX11.CommonTransform transform = new Core.DX11.CommonTransform();

        public void Dispose()
        {
            
        }

        public Matrix Matrix
        {
            get { return transform.Transform; }
        }

        public bool ProvidesGeometry
        {
            get { return false; }
        }
    }

  
}
