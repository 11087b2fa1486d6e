/*
 * Copies view and projection matrices and near and far planes straight from four parameters into
 * the camera on every SetCamera call, with no parsing or derivation.
 */
using SeldaVik.API;
using SeldaVik.API.DX11;
using SeldaVik.Core.DX11.Rendering;
using SharpDX;

namespace SeldaVik.DX11.SceneGraph.Nodes
{
    [SceneGraphNode(Name = "Camera", Category = "Transform", SubCategory = "Raw",
                    SystemName = "flt.dx11.sg.rawCameraNode")]
    public class CamerarawNode : AbstractCameraNode
    {
        protected override void Initialized()
        {
            view = Container.CreateParameter("View", Matrix.Identity);
            // Both matrices default to identity. Near and Far are stored separately and are never
            // derived from or checked against the projection matrix.
            projection = Container.CreateParameter("Projection", Matrix.Identity);
            near = Container.CreateParameter("Near Plane", 0.1f);
            far = Container.CreateParameter("Far Plane", 100f);
        }

        protected override void SetCamera()
        {
            camera.Near = near.Value;
            camera.Far = far.Value;

            camera.View = view.Value;
            camera.Projection = projection.Value;
        }

        private INodeParameter<Matrix> view;
        private INodeParameter<Matrix> projection;

        private INodeParameter<float> near;
        private INodeParameter<float> far;

    }
}
