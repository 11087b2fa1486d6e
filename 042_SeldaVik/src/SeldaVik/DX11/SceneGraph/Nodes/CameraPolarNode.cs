/*
 * Provides a perspective camera whose view matrix comes from a pitch/yaw/roll view object and
 * whose near, far and projection come from projection settings. Both objects are registered as
 * editable properties at initialization and are read again on every SetCamera call.
 */
using SeldaVik.DX11.SceneGraph;
using SharpDX.Direct3D11;
using SeldaVik.DX11.Interfaces;
using SeldaVik.API;
using SharpDX;
using SeldaVik.DX11.Cameras;
using SeldaVik.Common.Maths;
using SeldaVik.API.DX11;

namespace SeldaVik.DX11.SceneGraph.Nodes
{
    [SceneGraphNode(Name = "PolarCamera", Category="Controllers", SubCategory="Cameras", SystemName="flt.dx11.sg.polarcamera")]
    public class CameraPolarNode : AbstractCameraNode
    {
        PitchYawRollView view = new PitchYawRollView();
        ProjectionSettings projection = new ProjectionSettings();

        protected override void Initialized()
        {
            Container.RegisterProperties<PitchYawRollView>(view);
            Container.RegisterProperties<ProjectionSettings>(projection);
        }

        protected override void SetCamera()
        {
            camera.Near = projection.NearPlane;
            camera.Far = projection.FarPlane;
            camera.Projection = projection.Projection;
            camera.View = view.View;
        }
    }
}
