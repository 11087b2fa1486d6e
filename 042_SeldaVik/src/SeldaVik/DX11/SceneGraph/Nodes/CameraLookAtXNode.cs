/*
 * Defines two camera nodes that share look-at view settings and differ only in projection: one
 * perspective, one orthographic. Each node registers its two settings objects with the container
 * at initialization. On every SetCamera call it copies near, far and the projection matrix from
 * the projection settings, and the view matrix from the look-at settings.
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
    [SceneGraphNode(Name = "LookAtCamera", Category="Controllers", SubCategory="Cameras", SystemName="flt.dx11.sg.lookatcamera")]
    public class CameraLookAtNode : AbstractCameraNode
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

    /// <summary>
    /// This is the orthographic counterpart of the node above, and OrthoSettings in place of
    /// ProjectionSettings is the only difference, so a change to one usually applies to the other
    /// as well.
    /// </summary>
    [SceneGraphNode(Name = "LookAtOrtho", Category="Controllers", SubCategory="Cameras", SystemName="flt.dx11.sg.lookatortho")]
    public class CameraLookAtOrthoNode : AbstractCameraNode
    {
        LookAtAxisSettings lookat = new LookAtAxisSettings();
        OrthoSettings projection = new OrthoSettings();

        protected override void Initialized()
        {
            Container.RegisterProperties<LookAtAxisSettings>(lookat);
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
