using System.Linq;
using FeralTic.DX11;
using SeldaVik.API;
using SeldaVik.Core.Model.Graph;
using SeldaVik.DX11.Interfaces;
using SeldaVik.DX11.SceneGraph;
using SeldaVik.DX11.SceneGraph.Nodes;
using SharpDX;
using Xunit;

namespace SeldaVik.Tests.SceneGraph
{
    public class CameraNodeTests
    {
        // Job 23: the registry's look-to camera (flt.dx11.sg.looktocamera) in a scene-graph container:
        // its parameters set the view and projection the camera object hands to renderers.
        [Fact]
        public void LookToCameraParametersGiveItsViewAndProjection()
        {
            using (var device = new RenderDevice(SharpDX.Direct3D11.DeviceCreationFlags.BgraSupport, 0))
            {
                var context = new RenderContext(device);
                var node = new Node(new NodeCreationArgs("LookToCamera", 0, 0));
                var container = new SceneGraphNodeContainer(null, device, context);
                container.Initialize(node, null, typeof(CameraLookToNode));

                ((INodeParameter<Vector3>)container.Parameters.Single(p => p.Name == "Position")).Value = new Vector3(1, 2, 3);
                ((INodeParameter<float>)container.Parameters.Single(p => p.Name == "Far Plane")).Value = 50f;

                var camera = ((ICameraObject)container.Instance).Camera;
                Assert.Equal(50f, camera.Far);
                Assert.True(Vector3.Distance(new Vector3(1, 2, 3), camera.Position) < 1e-4f);
            }
        }

        // The pitch/yaw camera (flt.dx11.sg.trcamera) sits at its View Position: the default,
        // two units back along Z, sees the origin in front of it.
        [Fact]
        public void PitchYawCameraSitsAtItsPositionFacingTheOrigin()
        {
            using (var device = new RenderDevice(SharpDX.Direct3D11.DeviceCreationFlags.BgraSupport, 0))
            {
                var context = new RenderContext(device);
                var node = new Node(new NodeCreationArgs("PitchYawPosition", 0, 0));
                var container = new SceneGraphNodeContainer(null, device, context);
                container.Initialize(node, null, typeof(CameraPitchYawNode));

                var camera = ((ICameraObject)container.Instance).Camera;
                Assert.True(Vector3.Distance(new Vector3(0, 0, -2), camera.Position) < 1e-4f);
                Assert.True(Vector3.TransformCoordinate(Vector3.Zero, camera.View).Z > 0);
            }
        }
    }
}
