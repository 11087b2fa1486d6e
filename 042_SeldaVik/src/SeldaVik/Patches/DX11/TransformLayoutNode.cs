/*
 * Two transform sources. TransformLayout reads the layout transform from the container's context
 * each time its Matrix is read, optionally inverted, and draws nothing itself. Transformer wraps a
 * set of registered transform properties and exposes that matrix both as a transform object and
 * through a single draw of the parent's geometry.
 */
using SharpDX;
using System.Windows.Forms;
using SeldaVik.Core.DX11;
using SeldaVik.API;
using SeldaVik.DX11.Interfaces;
using SeldaVik.API.DX11;
using SeldaVik.DX11.SceneGraph;
using System.Drawing.Design;
using System.Linq.Expressions;

namespace SeldaVik.Patches.DX11
{
    [SceneGraphNodeAttribute(Name = "TransformLayout", Category = "Controllers", SubCategory="Transforms", SystemName = "flt.dx11.sg.transformlayout")]
    public class TransformLayoutNode : ISceneGraphNodeInstance, IRenderableControllerObject, ITransformObject
    {
        protected ISceneGraphNodeContainer Container { get; private set; }

        INodeParameter<bool> invert;

        public bool ProvidesGeometry
        {
            get { return false; }
        }

        public void AssignContainer(SeldaVik.API.DX11.ISceneGraphNodeContainer container)
        {
            Container = container;
            Container.BindInterface<IRenderableControllerObject>(this);
            invert = Container.CreateParameter("Invert", false);
        }

        public void Render(IRenderableObject parent, SeldaVik.DX11.SceneGraph.SceneGraphSettings settings)
        {
        }

        public void Dispose()
        {
            
        }

        public Matrix Matrix
        {
            get {
                // Read on every access, so the value follows the current context instead of one
                // cached at setup.
                var m = Container.Context.LayoutTransform;

                // Invert gives the matrix that undoes the layout. For example, a layout
                // translation of (1,0,0) becomes (-1,0,0).
                if (invert.Value)
                    return Matrix.Invert(m);

                return m;
            }
        }
    }


    [SceneGraphNodeAttribute(Name = "Transformer", Category = "Controllers", SubCategory="Transforms", SystemName = "flt.dx11.sg.transformer")]
    public class TransformerNode : ISceneGraphNodeInstance, ITransformObject
    {
        protected ISceneGraphNodeContainer Container { get; private set; }

        public bool ProvidesGeometry
        {
            get { return false; }
        }

        public void AssignContainer(SeldaVik.API.DX11.ISceneGraphNodeContainer container)
        {
            Container = container;
            // Binds only the transform interface, unlike TransformLayout, which binds as a
            // renderable controller.
            Container.BindInterface<ITransformObject>(this);

            Container.RegisterProperties(this.transform);

        }

        public void Render(IRenderableObject parent, SeldaVik.DX11.SceneGraph.SceneGraphSettings settings)
        {
            // Draws the parent's geometry once with the current transform properties.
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
    }

    
}
