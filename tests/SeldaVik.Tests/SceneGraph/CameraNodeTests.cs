/*
 * Builds camera and transform nodes in scene-graph containers and checks the matrices they
 * produce. The camera tests either set parameters or keep the defaults, then read position, far
 * plane or view from the camera the instance exposes. The unit-transform test renders against a
 * stub parent with a fixed flat bounding box and inspects the world matrix passed to its
 * DrawGeometry.
 */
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
        // The registry's look-to camera (flt.dx11.sg.looktocamera) in a scene-graph container:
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
                // Position is compared within a tolerance rather than exactly.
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

                // No parameter is set, so this camera uses only its defaults.
                var camera = ((ICameraObject)container.Instance).Camera;
                Assert.True(Vector3.Distance(new Vector3(0, 0, -2), camera.Position) < 1e-4f);
                // The test treats a positive view-space Z for the origin as the origin lying in
                // front of the camera.
                Assert.True(Vector3.TransformCoordinate(Vector3.Zero, camera.View).Z > 0);
            }
        }

        /// <summary>
        /// Stub parent with a box from (2, 0, 0) to (4, 4, 0): 2 wide, 4 tall, no depth, centred at
        /// (3, 2, 0); it keeps the last world matrix it is drawn with.
        /// </summary>
        private sealed class FlatParent : IRenderableObject
        {
            public Matrix World;
            public bool HasBoundingBox => true;
            public BoundingBox BoundingBox => new BoundingBox(new Vector3(2, 0, 0), new Vector3(4, 4, 0));
            public void DrawGeometry(Matrix world) { World = world; }
            public FeralTic.DX11.IDxGeometry CurrentGeometry { get; set; }
            public EffectInstance ShaderInstance => null;
            public void Update(IRenderObject parent, SceneGraphSettings settings) { }
            public void Render(IRenderObject parent, SceneGraphSettings settings) { }
            public void AfterRender(IRenderObject parent, SceneGraphSettings settings) { }
        }

        // The registry's unit transform (flt.dx11.sg.unittransform) draws a flat parent away
        // from the origin centred in the unit box, its flat axis kept.
        [Fact]
        public void UnitTransformCentresAFlatParentInTheUnitBox()
        {
            using (var device = new RenderDevice(SharpDX.Direct3D11.DeviceCreationFlags.BgraSupport, 0))
            {
                var container = new SceneGraphNodeContainer(null, device, new RenderContext(device));
                container.Initialize(new Node(new NodeCreationArgs("UnitTransform", 0, 0)), null, typeof(SeldaVik.Patches.DX11.UnitTransformNode));
                var parent = new FlatParent();
                ((IRenderableControllerObject)container.Instance).Render(parent, null);

                // The expected value matches fitting each axis on its own: with centre (3, 2, 0)
                // and size 2 by 4, the corner (4, 4, 0) goes to ((4 − 3)/2, (4 − 2)/4, 0) = (0.5,
                // 0.5, 0), a corner of the unit box.
                Assert.True(Vector3.Distance(new Vector3(0.5f, 0.5f, 0), Vector3.TransformCoordinate(new Vector3(4, 4, 0), parent.World)) < 1e-4f);
            }
        }
    }
}
