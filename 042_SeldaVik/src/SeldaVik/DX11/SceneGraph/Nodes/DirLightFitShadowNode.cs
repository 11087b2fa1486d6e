/*
 * Exposes a directional light to the scene graph. Each Update copies the Light Direction and Light
 * Color parameters into a DirectionalLight. When a light camera builder is connected, it also fits
 * view and projection matrices around the direction and pushes them into the camera interface held
 * in the Camera list. AssignContainer must run before Update, because it creates the light, the
 * parameters, the handlers and that camera interface. A connected shadow override is passed
 * through, and Override is null when none is connected.
 */
using System.Collections.Generic;
using EvveTo;
using EvveTo.PostProcessing.Lights;
using SeldaVik.API;
using SeldaVik.API.DX11;
using SeldaVik.Core.DX11;
using SeldaVik.Core.Graphics.Lights;
using SeldaVik.DX11.Interfaces;
using SeldaVik.Runtime;
using SharpDX;

namespace SeldaVik.DX11.SceneGraph.Nodes {

    [SceneGraphNode(Name = "DirectionalLight", Category = "Resources", SystemName = "flt.dx11.scene.resources.directionallight")]
    public class DirLightFitShadowNode : ISceneGraphNodeInstance, IDirectionalLightObject {
        DirectionalLight light;
        GenericHandler<ILightCameraBuilder> camera;
        GenericHandler<IShadowOverride> over;
        INodeParameter<bool> castShadow;
        INodeParameter<Vector3> lightdir;
        INodeParameter<Color4> lightcolor;

        protected ISceneGraphNodeContainer Container { get; private set; }
        public void AssignContainer(ISceneGraphNodeContainer container) {
            // ci wraps the cs field built at construction; Update later fills cs and calls
            // ci.Update, so the same camera object stays in the list across frames.
            ci = new CameraInterface(cs);
            light = new DirectionalLight();
            Container = container;
            Container.BindInterface<IDirectionalLightObject>(this);
            camera = new GenericHandler<ILightCameraBuilder>(container);
            over = new GenericHandler<IShadowOverride>(container);
            lightdir = Container.CreateParameter("Light Direction", Vector3.Zero);
            lightcolor = Container.CreateParameter("Light Color", Color4.White);
            castShadow = Container.CreateParameter("Cast Shadow", false);
            // Each AssignContainer call adds one more entry, so after a single call the list holds
            // just this camera interface.
            cameras.Add(ci);
            
        }

        #region IDirectionLightObject Members

        public bool CastShadow {
            get { return castShadow.Value; }
        }

        #endregion

        #region IDisposable Members

        public void Dispose() {
        }


        #endregion

        CameraSettings cs = new CameraSettings();
        CameraInterface ci;
        SceneGraphSettings settings;
       
        public void Update(SceneGraphSettings settings) {
            this.settings = settings;

            // The light stores the opposite of the normalized parameter, while Fit gets the
            // unnegated value: a parameter of (0,-2,0) gives Fit (0,-1,0) and Light.Direction
            // (0,1,0).
            Vector3 lightDir = Vector3.Normalize(lightdir.Value);
            light.Direction = -lightDir;
            // Only red, green and blue are kept; the alpha of the colour parameter is dropped.
            light.Color = new Vector3(lightcolor.Value.Red, lightcolor.Value.Green, lightcolor.Value.Blue);

            // Without a connected builder, cs and the camera keep whatever matrices they last
            // received.
            if (camera.HasInterface) {
                Matrix view;
                Matrix proj;
                camera.Interface.Fit(settings, lightDir, out view, out proj);
                cs.View = view;
                cs.Projection = proj;
                ci.Update(cs);
            }


        }




        #region IDirectionLightObject Members

        List<EvveTo.ICameraObject> cameras = new List<EvveTo.ICameraObject>();
        public DirectionalLight Light {
            get { return light; }
        }

        public IShadowOverride Override {
            // Yields null rather than throwing when no shadow override is connected.
            get { return over.HasInterface ? over.Interface : null; }
        }

        public List<EvveTo.ICameraObject> Camera {
            get { return cameras; }
        }

        #endregion
    }
}
