/*
 * Provides the orthographic variant of the pitch/yaw/roll camera: the view matrix comes from a
 * PitchYawRollView, and near, far and projection come from OrthoSettings. Both objects are
 * registered as editable properties at initialization and are copied into the camera on each
 * SetCamera call.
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
    [SceneGraphNode(Name = "PolarOrtho", Category="Controllers", SubCategory="Cameras", SystemName="flt.dx11.sg.polarortho")]
    public class CameraPolarOrthoNode : AbstractCameraNode
    {
        PitchYawRollView view = new PitchYawRollView();
        OrthoSettings projection = new OrthoSettings();

        protected override void Initialized()
        {
            Container.RegisterProperties<PitchYawRollView>(view);
            Container.RegisterProperties<OrthoSettings>(projection);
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
