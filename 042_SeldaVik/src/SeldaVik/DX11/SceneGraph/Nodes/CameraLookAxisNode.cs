/*
 * Supplies a perspective camera whose view comes from look-at axis settings and whose near, far
 * and projection come from projection settings. Both settings objects are registered as editable
 * properties at initialization and are read afresh on each SetCamera call, so edits take effect on
 * the next camera update.
 */
using SeldaVik.DX11.SceneGraph;
using SharpDX.Direct3D11;
using SeldaVik.DX11.Interfaces;
using SeldaVik.API;
using SharpDX;
using SeldaVik.Common.Maths;
using SeldaVik.API.DX11;

namespace SeldaVik.DX11.SceneGraph.Nodes
{
    [SceneGraphNode(Name = "LookAxisCamera", Category="Controllers", SubCategory="Cameras", SystemName="flt.dx11.sg.lookaxiscamera")]
    public class CameraLookAxisNode : AbstractCameraNode
    {
        LookAtAxisSettings lookat = new LookAtAxisSettings();
        ProjectionSettings projection = new ProjectionSettings();

        protected override void Initialized()
        {
            Container.RegisterProperties<LookAtAxisSettings>(lookat);
            Container.RegisterProperties<ProjectionSettings>(projection);
        }

        protected override void SetCamera()
        {
            camera.Near = projection.NearPlane;
            camera.Far = projection.FarPlane;
            camera.Projection = projection.Projection;
            camera.View = lookat.View;
        }
    }
}
