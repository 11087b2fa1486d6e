/*
 * Provides a perspective camera placed by a position and pitch, yaw and roll angles. The rotation
 * object and the projection object are registered with the container. SetCamera copies the planes,
 * the projection and the derived view into the camera on each call.
 */
using SeldaVik.Core.DX11.Rendering;
using SharpDX;
using SeldaVik.Core.Graphics;
using SeldaVik.Core.Attributes;
using SeldaVik.API.DX11;
using SeldaVik.API;

namespace SeldaVik.DX11.SceneGraph.Nodes
{
    [SceneGraphNode(Name = "PitchYawPosition", Category = "Camera", SubCategory = "Perspective",
                    SystemName = "flt.dx11.sg.trcamera")]
    public class CameraPitchYawNode : AbstractCameraNode
    {
        protected override void Initialized()
        {
            Container.RegisterProperties(view);
            Container.RegisterProperties(projection);
        }

        PitchYawRoll view = new PitchYawRoll();
        PerspectiveProjection projection = new PerspectiveProjection();

        protected override void SetCamera()
        {
            camera.Near = projection.NearPlane;
            camera.Far = projection.FarPlane;
            camera.Projection = projection.Projection;
            camera.View = view.View;
        }

        private class PitchYawRoll
        {
            public PitchYawRoll()
            {
                // With all angles at zero, the default position (0,0,-2) gives a view that is a
                // translation by (0,0,2), which puts the origin 2 units ahead.
                ViewPosition = new Vector3(0, 0, -2);
            }
            public Vector3 ViewPosition { get; set; }
            /// <summary>
            /// The angles go to SharpDX's RotationYawPitchRoll, which takes radians.
            /// </summary>
            public float Pitch { get; set; }
            public float Yaw { get; set; }
            public float Roll { get; set; }
            [Ignore]
            public Matrix View { get {
                    // Rotation is applied first and translation second, and this camera transform
                    // is inverted to give the view.
                    return Matrix.Invert(Matrix.RotationYawPitchRoll(Yaw, Pitch, Roll) * Matrix.Translation(ViewPosition));
            } }
        }
    }
}
