/*
 * Builds a camera from a connected spot light, computed again on every read of Camera. It uses the
 * light's left-handed view matrix and a perspective projection with aspect ratio 1. Depth runs
 * from the Near Plane parameter to the light's attenuation end. With no spot light connected, a
 * default CameraSettings is returned.
 */
using SeldaVik.API;
using SeldaVik.API.DX11;
using SeldaVik.Core;
using SeldaVik.Core.DX11;
using SeldaVik.Core.Graphics.Lights;
using SeldaVik.DX11;
using SeldaVik.DX11.Interfaces;
using SeldaVik.Runtime;
using SharpDX;

namespace SeldaVik.DX11.SceneGraph.Nodes {
    [SceneGraphNode(Name = "SpotCamera", Category = "Resources", SystemName = "flt.dx11.sg.res.spotcamera")]
    public class SpotLightCameraNode : ISceneGraphNodeInstance, ICameraObject {
        INodeParameter<float> nearPlane;
        GenericHandler<ISpotLightObject> spotHandler;
        protected ISceneGraphNodeContainer Container { get; private set; }
        public void AssignContainer(ISceneGraphNodeContainer container) {
            Container = container;
            nearPlane = container.CreateParameter<float>("Near Plane", 0.01f);
            spotHandler = new GenericHandler<ISpotLightObject>(container);
            Container.BindInterface<ICameraObject>(this);
        }
        #region IDisposable Members



        public void Dispose() {
        }
        #endregion

        public CameraSettings Camera {
            get {
                if (spotHandler.HasInterface) {
                    var spot = spotHandler.Interface.Light;
                    var view = spot.ViewLH;
                    // With the default near plane of 0.01 and an attenuation end of 10, depth
                    // spans 0.01 to 10, and Far below is set to 10 to match.
                    var proj = Matrix.PerspectiveFovLH(spot.Fov, 1.0f, nearPlane.Value, spot.AttenuationEnd);
                    return new CameraSettings() { Far = spot.AttenuationEnd, Near = nearPlane.Value, Projection = proj, View = view };
                } else {
                    // Without a spot light, every camera field keeps its default value.
                    return new CameraSettings() { };
                }
            }
        }
    }
}
