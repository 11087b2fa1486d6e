/*
 * Draws its parent's geometry through an editable transformation, first mapping the geometry into
 * a unit box centred on the origin when the parent reports a bounding box. Render composes the
 * inverse of the box's scale-and-translate matrix with the transform, and parents without bounding
 * box data get the transform alone.
 */
using SeldaVik.API.DX11;
using SeldaVik.API;
using SeldaVik.DX11.Interfaces;
using SharpDX;

namespace SeldaVik.Patches.DX11
{
    [SceneGraphNode(Name = "UnitTransform", Category = "Controllers", SubCategory = "Transforms", SystemName = "flt.dx11.sg.unittransform")]
    public class UnitTransformNode : ISceneGraphNodeInstance , SeldaVik.DX11.Interfaces.IRenderableControllerObject
    {
        protected ISceneGraphNodeContainer Container
        {
            get;
            private set;
        }

        /// <summary>
        /// Its properties are registered with the container, so the transform edited there is the
        /// one Render applies.
        /// </summary>
        private SeldaVik.Core.Maths.Transformation transform = new SeldaVik.Core.Maths.Transformation();

        public void AssignContainer(ISceneGraphNodeContainer container)
        {
            this.Container = container;
            this.Container.BindInterface<SeldaVik.DX11.Interfaces.IRenderableControllerObject>(this);
            Container.RegisterProperties(transform);
        }

        public void Render(SeldaVik.DX11.Interfaces.IDrawableObject parent, SeldaVik.DX11.SceneGraph.SceneGraphSettings settings)
        {
            if (parent is IDrawableObject<SeldaVik.Core.DX11.ObjectBoundingBox>)
            {
                var b = (IDrawableObject<SeldaVik.Core.DX11.ObjectBoundingBox>)parent;
                if(b.Data.HasBoundingBox)
                {
                    var bb = b.Data.BoundingBox;
                    // For a box from (0,0,0) to (2,4,2), size is (2,4,2) and cn is (1,2,1): the
                    // box centre, the midpoint of Minimum and Maximum.
                    var size = bb.Maximum - bb.Minimum;
                    var cn = (bb.Minimum + bb.Maximum) * 0.5f;
                    // A zero extent on an axis scales by 1 instead, which keeps the matrix
                    // invertible for flat boxes.
                    var matrix = Matrix.Scaling(size.X == 0 ? 1 : size.X, size.Y == 0 ? 1 : size.Y, size.Z == 0 ? 1 : size.Z);
                    matrix.M41 = cn.X;
                    matrix.M42 = cn.Y;
                    matrix.M43 = cn.Z;
                    // Inverting the scale-then-translate matrix maps the box onto -0.5..0.5; for
                    // the box (0,0,0) to (2,4,2), the corner (2,4,2) goes to (0.5,0.5,0.5) and
                    // (0,0,0) to (-0.5,-0.5,-0.5).
                    matrix.Invert();
                    // The normalising matrix is applied first and the user transform after it.
                    parent.DrawGeometry(settings, matrix*transform.Transform, 0);
                }
                else
                {
                    parent.DrawGeometry(settings, transform.Transform, 0);
                }
            }
            else
            {
                parent.DrawGeometry(settings, transform.Transform, 0);
            }
        }

        public void Dispose()
        {
            
        }


        /// <summary>
        /// Reports that this controller only transforms its parent's geometry and supplies none of
        /// its own.
        /// </summary>
        public bool ProvidesGeometry
        {
            get { return false;}
        }
    }
}
