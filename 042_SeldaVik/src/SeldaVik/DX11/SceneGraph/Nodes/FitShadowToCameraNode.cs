/*
 * Builds a shadow light camera fitted to the active camera's view. Fit reads
 * settings.ActiveCamera.ViewProjection on every call, so the shadow volume follows the camera. It
 * passes that matrix with the light direction and inflate value to
 * ShadowMapUtilities.FromViewProjection.
 */
using SeldaVik.API;
using SeldaVik.API.DX11;
using SeldaVik.Core.DX11.Rendering;
using SeldaVik.Core.Graphics.Lights;
using SeldaVik.DX11.Interfaces;
using SharpDX;

namespace SeldaVik.DX11.SceneGraph.Nodes
{
    [SceneGraphNode(Name = "FitCamera", Category = "Transform", SubCategory = "Shadow",
                    SystemName = "flt.dx11.sg.fitshadowtocamera")]
    public class FitShadowToCameraNode : ISceneGraphNodeInstance, ILightCameraBuilder
    {
        private class Properties
        {
            public Properties()
            {
                Inflate = 3;
            }

            public float Inflate { get; set; }
        }

        private Properties p = new Properties();

        #region ISceneGraphNodeInstance Members

        public void AssignContainer(ISceneGraphNodeContainer container)
        {
            container.BindInterface<ILightCameraBuilder>(this);
            container.RegisterProperties(p);
        }

        public void Dispose()
        {

        }

        #endregion

        #region ILightCameraBuilder Members

        public void Fit(SceneGraphSettings settings, Vector3 lightDir, out Matrix lightView, out Matrix lightProj)
        {
            // settings.ActiveCamera must be set when Fit runs.
            ShadowMapUtilities.FromViewProjection(lightDir, settings.ActiveCamera.ViewProjection , p.Inflate ,
                                                 out lightView, out lightProj);
        }

        #endregion
    }
}
