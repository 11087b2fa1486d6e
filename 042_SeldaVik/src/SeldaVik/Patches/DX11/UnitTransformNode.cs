/*
 * Controller node that fits the parent's geometry into a unit box before applying its own
 * transform properties. When the parent reports a bounding box, that box is scaled and moved into
 * a unit cube about the origin; otherwise the transform is used alone.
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
    [SceneGraphNodeAttribute(Name = "UnitTransform", Category = "Controllers", SubCategory="Transforms", SystemName = "flt.dx11.sg.unittransform")]
    public class UnitTransformNode : ISceneGraphNodeInstance, IRenderableControllerObject
    {
        protected ISceneGraphNodeContainer Container { get; private set; }

        public void AssignContainer(SeldaVik.API.DX11.ISceneGraphNodeContainer container)
        {
            Container = container;
            Container.BindInterface<IRenderableControllerObject>(this);
            Container.RegisterProperties(this.transform);
            
        }

        public void Render(IRenderableObject parent, SeldaVik.DX11.SceneGraph.SceneGraphSettings settings)
        {
            if (parent.HasBoundingBox)
            {
                BoundingBox bx = parent.BoundingBox;
                Vector3 size = bx.Maximum - bx.Minimum;
                // This is the box midpoint, so any box is centered on the origin.
                // Example: a box from 0 to 4 gives size 4 and offset 2.
                Vector3 center = (bx.Minimum + bx.Maximum) * 0.5f;

                Matrix bbmat = Matrix.Scaling(size.X == 0 ? 1 : size.X, size.Y == 0 ? 1 : size.Y, size.Z == 0 ? 1 : size.Z);
                // Translation goes in the fourth row, so bbmat scales by the box size and then
                // moves to the box center, and its inverse does the reverse. With X from 0 to 4, x
                // maps to (x-2)/4, giving -0.5 to 0.5.
                bbmat.M41 = center.X;
                bbmat.M42 = center.Y;
                bbmat.M43 = center.Z;

                // A zero box dimension, such as flat geometry, keeps unit scale on that axis.
                parent.DrawGeometry(Matrix.Invert(bbmat) * this.transform.Transform);
            }
            else
            {
                // Without a bounding box there is nothing to normalize, so the geometry keeps its
                // own size.
                parent.DrawGeometry(transform.Transform);
            }
        }

        Core.DX11.CommonTransform transform = new Core.DX11.CommonTransform();

        public void Dispose()
        {
            
        }


        public bool ProvidesGeometry
        {
            get { return false; }
        }
    }
}
