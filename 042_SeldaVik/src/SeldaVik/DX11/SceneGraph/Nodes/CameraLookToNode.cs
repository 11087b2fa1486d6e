/*
 * Defines a perspective and an orthographic camera node driven by look-to view settings. Each node
 * owns one view settings object and one projection settings object, and registers both with its
 * container at initialization. On every SetCamera call it copies near, far and the projection
 * matrix from the projection object, and the view matrix from the view object.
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
    [SceneGraphNode(Name = "LookToCamera", Category="Controllers", SubCategory="Cameras", SystemName="flt.dx11.sg.looktocamera")]
    public class CameraLookToNode : AbstractCameraNode
    {
        LookToSettings lookat = new LookToSettings();
        ProjectionSettings projection = new ProjectionSettings();

        protected override void Initialized()
        {
            Container.RegisterProperties<LookToSettings>(lookat);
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

    /// <summary>
    /// This is identical to the perspective node above, except that OrthoSettings supplies near,
    /// far and the projection matrix.
    /// </summary>
    [SceneGraphNode(Name = "LookToOrtho", Category="Controllers", SubCategory="Cameras", SystemName="flt.dx11.sg.looktoortho")]
    public class CameraLookToOrthoNode : AbstractCameraNode
    {
        LookToSettings lookat = new LookToSettings();
        OrthoSettings projection = new OrthoSettings();

        protected override void Initialized()
        {
            Container.RegisterProperties<LookToSettings>(lookat);
            Container.RegisterProperties<OrthoSettings>(projection);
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
